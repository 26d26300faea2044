namespace ELBELIA.Devices
{
    #region Namespaces

    #region Microsoft

    using System;

    #endregion Microsoft


    #region ELBELIA Devices

    using Scripting;

    #endregion ELBELIA Devices


    #endregion

    /// <summary>
    ///     Defines a device that is managed by device scripts.
    /// </summary>
    /// <remarks>
    ///     Provides a base implementation for all scripted devices in the application.
    /// </remarks>
    public abstract class ScriptedDevice : Device, IScriptedDevice
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ScriptedDevice" /> class.
        /// </summary>
        /// <param name="scriptRunner">
        ///     The script runner to run sourceGroup with.
        /// </param>
        /// <param name="deviceLogger">
        /// The logger for this device.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     Thrown if the scriptRunner parameter is null.
        /// </exception>
        protected ScriptedDevice(IDeviceScriptRunner scriptRunner, IDeviceLogger deviceLogger)
            : base(deviceLogger)
        {
            if (scriptRunner == null)
            {
                throw new ArgumentNullException("scriptRunner");
            }

            ScriptRunner = scriptRunner;
        }

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        ///     The scripting runner associated with this device.
        /// </summary>
        public IDeviceScriptRunner ScriptRunner { get; protected set; }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        ///     Suspends script runtime when disabled.
        /// </summary>
        protected override void DisableDevice()
        {
            if (ScriptRunner != null)
            {
                ScriptRunner.Suspend();
            }
        }

        #endregion Protected Methods
    }
}

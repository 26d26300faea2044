/*
 * Holds what one step of a calibration shows and collects: a message, an optional custom view,
 * data properties and editable settings. Derived states fill these in and decide through
 * CanTransition and Transition when and how the calibration moves to the next step. Only Message
 * and CustomView raise PropertyChanged when set, so views bound to other properties must read them
 * again themselves.
 */
namespace ELBELIA.Devices.Calibration
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;
    using DeviceProperties;

    /// <summary>
    /// Base class for representing a single state in a calibration.
    /// </summary>
    public abstract class CalibrationState : ICalibrationState, INotifyPropertyChanged
    {
        private object _customView;

        private string _message;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationState"/> class.
        /// </summary>
        public CalibrationState()
        {
            // Both collections are created here and have private setters, so derived states can
            // add to them without null checks; only SettingProperties reports added or removed
            // items to bound views.
            DataProperties = new List<IDeviceProperty>();
            SettingProperties = new ObservableCollection<IDeviceSetting>();
        }

        /// <inheritdoc />
        public IList<IDeviceProperty> DataProperties { get; private set; }

        /// <inheritdoc />
        public string Message
        {
            get => _message;

            protected set
            {
                // The field is set before the event is raised, so handlers reading Message see the
                // new text; the event fires even when the value is unchanged.
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        /// <inheritdoc />
        public string TransitionMessage { get; protected set; }

        /// <inheritdoc />
        public ObservableCollection<IDeviceSetting> SettingProperties { get; private set; }

        /// <inheritdoc />
        public string VideoPath { get; protected set; }

        /// <inheritdoc />
        public object CustomView
        {
            get => _customView;

            protected set
            {
                _customView = value;
                OnPropertyChanged(nameof(CustomView));
            }
        }

        /// <inheritdoc />
        public bool CanToggleView { get; protected set; }

        /// <inheritdoc />
        public virtual bool CanExitCalibration => true;

        /// <inheritdoc />
        public virtual bool IsPortraitVideo => false;

        /// <inheritdoc />
        public abstract bool CanTransition { get; }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc />
        public abstract CalibrationStateTransition Transition();

        /// <summary>
        /// Called when a property has changed.
        /// </summary>
        /// <param name="propertyName">The property that changed.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers nothing is raised; when a derived property calls this without an
            // argument, its own name is passed in.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <inheritdoc />
        public virtual void PreviewSettingChanged(IDeviceSetting setting, object value)
        {
        }
    }
}

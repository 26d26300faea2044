namespace ELBELIA.Devices.Calibration
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using DeviceProperties;

    /// <summary>
    /// Represents a single state in a calibration.
    /// </summary>
    public interface ICalibrationState : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the data properties to display to the user.
        /// </summary>
        IList<IDeviceProperty> DataProperties { get; }
        
        /// <summary>
        /// Gets the message to display to the user.
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Gets the message to display for the transition.
        /// </summary>
        string TransitionMessage { get; }

        /// <summary>
        /// Gets the settings to display to the user.
        /// </summary>
        ObservableCollection<IDeviceSetting> SettingProperties { get; }

        /// <summary>
        /// Gets the path of the video to play.
        /// </summary>
        string VideoPath { get; }

        /// <summary>
        /// Gets the custom view.
        /// </summary>
        object CustomView { get; }

        /// <summary>
        /// Gets a value indicating whether the view can be toggled.
        /// </summary>
        bool CanToggleView { get; }

        /// <summary>
        /// Gets a value indicating whether the user can exit calibration from this state.
        /// </summary>
        bool CanExitCalibration { get; }

        /// <summary>
        /// Gets a value indicating whether the video is in portrait mode.
        /// </summary>
        bool IsPortraitVideo { get; }

        /// <summary>
        /// Gets a value indicating whether this state can transition to another.
        /// </summary>
        bool CanTransition { get; }

        /// <summary>
        /// Fires when a property has changed.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Transition this state to one of the allowed transition states.
        /// </summary>
        /// <returns>One of the predefine transition states. <see cref="CalibrationStateTransition"/></returns>
        CalibrationStateTransition Transition();

        /// <summary>
        /// Used to request confirmation for changes in data properties that require validation before confirming the change.
        /// </summary>
        /// <param name="setting">The setting that the calibrator controls the behaviour of.</param>
        /// <param name="value">The value that the setting is changing to.</param>
        void PreviewSettingChanged(IDeviceSetting setting, object value);
    }
}

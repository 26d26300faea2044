using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices.Calibration
{
    public interface ICalibrationState : INotifyPropertyChanged
    {
        bool CanTransition { get; }

        IList<IDeviceProperty> DataProperties { get; }

        string Message { get; }

        ObservableCollection<IDeviceSetting> SettingProperties { get; }

        string TransitionMessage { get; }

        string VideoPath { get; }

        object CustomView { get; }

        CalibrationStateTransition Transition();

        bool CanToggleView { get; }

        bool CanExitCalibration { get; }

        void PreviewSettingChanged(IDeviceSetting setting, object value);
    }
}

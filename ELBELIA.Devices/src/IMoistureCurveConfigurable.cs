/*
 * Manages named moisture curves for a calibration cycle. Curves can be listed, fetched, checked,
 * updated, deleted and activated by name or by curve object, a curve's type can be validated, and
 * the active curve can be refreshed. It also exposes the moisture data source, the probe
 * temperature and voltage properties, and a calibrator.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Calibration;

namespace ELBELIA.Devices
{
    public interface IMoistureCurveConfigurable : ICalibrationCycle
    {
        MoistureCurve ActiveCurve { get; }

        IDataSourceProperty MoistureDataSource { get; }
        /// <summary>
        /// The probe temperature and voltage properties have counterparts on IMoistureCurveProvider
        /// under slightly different names.
        /// </summary>
        IDeviceProperty MoistureProbeTemperatureProperty { get; }
        IDeviceProperty MoistureVoltageProperty { get; }

        void ActivateCurve(String curveName);
        void ActivateCurve(MoistureCurve moistureCurve);
        void DeleteCurve(String curveName);
        IList<String> GetAvailableMoistureCurveNames();
        MoistureCurve GetCurve(String curveName);
        Boolean HasCurve(String curveName);
        Boolean RefreshActiveCurve();
        void UpdateCurve(MoistureCurve moistureCurve);
        Boolean ValidateCurveType(MoistureCurve moistureCurve);

        string MoistureCurveDirectory { get; }
        bool IsLinearCurveDevice { get; }
        string DisplayName { get; }
        ICalibrator Calibrator { get; }
        string SubTitle { get; }
    }
}

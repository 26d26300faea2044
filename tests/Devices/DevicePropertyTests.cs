/*
 * Exercises device properties and settings in three tests: a numeric property registered on a
 * minimal container, settings registered on a module with and without a custom store function, and
 * a sub-sample grain aggregator driven through its interface. Each test builds its own small
 * subclass or aggregator, feeds values in, then checks the values, display text, store calls and
 * totals that come back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using SELVEREN.Common.Units;
using Xunit;

namespace Tests.Devices
{
    public class DevicePropertyTests
    {
        /// <summary>
        /// Minimal container whose only registered property is the int "Level", validated to the
        /// range 0 to 100; the overrides are empty stubs that satisfy the abstract base.
        /// </summary>
        private class Gauge : ComponentContainer
        {
            public Gauge() : base(new DeviceDebugLogger())
            {
                RegisterProperty<int>("Level", new DevicePropertyMetadata("Level"),
                    new DevicePropertyValueMetadata(new NumericPropertyValueValidator(0, 100), DevicePropertyUnits.None));
            }

            public int Level { get; set; }
            public override string DisplayName => "Gauge";
            public override IDescriptionProvider DescriptionProvider => null;
            public override void SaveSettings() { }
            public override void RefreshSettings() { }
        }

        private class Heater : DeviceModule
        {
            /// <summary>
            /// Records, in call order, what each store path saw, so the test can tell the custom
            /// store function apart from the overridden Store.
            /// </summary>
            public readonly List<object> Written = new List<object>();
            public readonly DeviceSetting<int> Target;
            public readonly DeviceSetting<string> Label;

            public Heater()
            {
                // The store function logs "custom" plus the value and then calls base.Store rather
                // than Store, so the override below does not run for Target and each store of
                // Target adds exactly one entry.
                Target = RegisterSetting<int>("Target", "Target temperature", propertyGroup: new DevicePropertyGrouping("Heating"),
                    storeFunc: () => { Written.Add("custom " + Target.Value); return base.Store(Target); }, defaultValue: 40);
                // No store function and no validator are given; the test expects storing Label to
                // go through the Store override and its validator to be a
                // DefaultPropertyValueValidator.
                Label = RegisterSetting<string>("Label", defaultValue: "oven");
            }

            protected override IDeviceCommandResult Store(DeviceProperty setting)
            {
                Written.Add(setting.Value);
                return base.Store(setting);
            }

            public override string ModuleName => "Heater";
            public override string DisplayName => "Heater";
            public override IDescriptionProvider DescriptionProvider => null;
            public override void SaveSettings() { }
            public override void RefreshSettings() { }
        }

        [Fact]
        public void RegisteredNumericPropertyTakesValuesAndUnknownNamesAreReported()
        {
            var gauge = new Gauge();
            var level = gauge.GetProperty("Level");

            level.SetValue(75);
            Assert.Equal(75, level.Value);
            Assert.Equal("75", level.DisplayValue);
            // 150 is above the validator's upper bound, and the test expects the stored value to
            // end up as 100.
            level.TrySetValue(150, true);
            Assert.Equal(100, level.Value);
            // The handler marks the coercion handled and supplies 42, so even the null input below
            // becomes 42.
            level.PreviewCoercion += (s, e) => { e.Handled = true; e.NewValue = 42; };
            level.TrySetValue(null, true);
            Assert.Equal(42, level.Value);

            var error = Assert.Throws<ArgumentException>(() => gauge.GetProperty("Nope"));
            Assert.Contains("The device property 'Nope' is not registered with the container.", error.Message);
        }

        [Fact]
        public void RegisteredSettingsKeepDefaultGroupAndStoreFunctions()
        {
            var heater = new Heater();

            Assert.Equal(40, heater.Target.Value);
            Assert.Equal("Heating", heater.Target.PropertyGroup.CategoryName);
            Assert.Contains(heater.Target, heater.Settings.Single(c => c.CategoryName == "Heating").PropertyGroups.SelectMany(g => g.Properties));
            Assert.Equal("oven", heater.Label.Value);
            Assert.IsType<DefaultPropertyValueValidator>(heater.Label.Validator);

            heater.Target.SetValue(55);
            heater.Label.SetValue("kiln");
            // SetValue alone does not store; IsStored turns true only after StorePropertyValue.
            Assert.False(heater.Target.IsStored);
            Assert.True(heater.Target.StorePropertyValue().CompletedSuccessfully);
            heater.Label.StorePropertyValue();

            Assert.True(heater.Target.IsStored);
            // Expected order is "custom 55" from Target's store function, then "kiln" from the
            // Store override for Label; no bare 55 appears because Target's function bypasses the
            // override.
            Assert.Equal(new object[] { "custom 55", "kiln" }, heater.Written);
        }

        [Fact]
        public void SubSampleAggregatorCollectsCycleDataSetThroughTheCommonInterface()
        {
            var none = new Dictionary<string, IDeviceProperty>();
            var cycleTime = new DeviceProperty("CycleTime", "Cycle time", null, new DefaultPropertyValueValidator(typeof(double)), null, null);
            IGrainMeasurementAggregator aggregator = new SubSampleGrainMeasurementAggregator(
                GrainGageDataUnits.WeightDataSourceUnits, none, GrainGageDataUnits.MoistureDataSourceUnits, none,
                GrainGageDataUnits.TestWeightDataSourceUnits, none, 0, "Weight", cycleTime, cycleTime);

            // Each row holds weight, moisture and test weight for one cycle, numbered from 1.
            var readings = new[] { new[] { 1000.0, 14.5, 75.0 }, new[] { 500.0, 15.5, 77.0 } };
            for (var cycle = 1; cycle <= readings.Length; cycle++)
            {
                var dependencies = new Dictionary<string, object>();
                aggregator.SetWeightData(readings[cycle - 1][0], Observer.Single, cycle, dependencies);
                aggregator.SetMoistureData(readings[cycle - 1][1], Observer.Single, cycle, dependencies);
                aggregator.SetTestWeightData(readings[cycle - 1][2], Observer.Single, cycle, dependencies);
            }

            Assert.True(aggregator.HasWeight(Observer.Single, 2) && aggregator.HasMoisture(Observer.Single, 2) && aggregator.HasTestWeight(Observer.Single, 2));
            Assert.Equal(2, aggregator.GetTotalCycleCount(Observer.Single));
            Assert.Equal(500.0, aggregator.GetWeightData(Observer.Single, 2).Data);
            Assert.Equal(14.5, aggregator.GetMoistureData(Observer.Single, 1).Data);
            // Worked totals: weight 1000 + 500 = 1500, moisture (14.5 + 15.5) / 2 = 15 and test
            // weight (75 + 77) / 2 = 76.
            Assert.Equal(1500.0, aggregator.GetTotalWeight(Observer.Single).Data);
            Assert.Equal(15.0, aggregator.GetAverageMoisture(Observer.Single, 0).Data);
            Assert.Equal(76.0, aggregator.GetAverageTestWeight(Observer.Single, 0).Data);
            Assert.Equal(Unit.Grams, aggregator.GetTotalWeight(Observer.Single).Units.DefaultUnit);
        }
    }
}

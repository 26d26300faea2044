/*
 * Exercises device properties end to end by registering detached properties on a minimal
 * ComponentContainer subclass and writing to them by name. The tests cover validators, formatters,
 * units and aliases. Panel builds the metadata each property needs. Set writes through the
 * container with coercion on or off, then reads back the stored Value, so each assertion sees what
 * the property kept rather than what was offered. xUnit builds a new class instance, and so a new
 * _panel, for every test, which is why different tests can each register "Cycles" or "Mode"
 * without clashing.
 */
using System;
using System.Globalization;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using SELVEREN.Common.Units;
using Xunit;

namespace Tests.Devices
{
    public class PropertyValidationTests
    {
        /// <summary>
        /// Panel wraps RegisterDetachedProperty and RegisterAlias so tests can add properties by
        /// name. Its display and settings overrides return fixed or empty values because none of
        /// these tests reads them.
        /// </summary>
        private class Panel : ComponentContainer
        {
            public Panel() : base(new DeviceDebugLogger()) { }

            /// <summary>
            /// The name serves both as the lookup key for GetProperty and as the metadata name.
            /// Formatter and units may be null, and Raw below shows that a bare bool then displays
            /// as "True".
            /// </summary>
            public DeviceProperty Add<T>(string name, DevicePropertyValueValidator validator, IDevicePropertyValueFormatter formatter = null, DevicePropertyUnits units = null) =>
                RegisterDetachedProperty<T>(name, new DevicePropertyMetadata(name), new DevicePropertyValueMetadata(validator, formatter, units));

            public DeviceProperty Alias<T>(string name, DeviceProperty source, DevicePropertySyncMode mode) =>
                RegisterAlias<T>(name, new DevicePropertyMetadata(name), source, mode);

            public override string DisplayName => "Panel";
            public override IDescriptionProvider DescriptionProvider => null;
            public override void SaveSettings() { }
            public override void RefreshSettings() { }
        }

        private readonly Panel _panel = new Panel();

        /// <summary>
        /// The result of TrySetPropertyValue is ignored on purpose: a rejected write shows up as
        /// the previous value read back. For example, Moisture stays 12.5 after 55.0 is offered
        /// with coercion off.
        /// </summary>
        private object Set(string name, object value, bool coerce = true)
        {
            _panel.TrySetPropertyValue(name, value, coerce, false);
            return _panel.GetProperty(name).Value;
        }

        [Fact]
        public void ValidatorsAcceptValidValuesAndCoerceTheRest()
        {
            _panel.Add<int>("Cycles", new NumericPropertyValueValidator(1, 10));
            _panel.Add<double>("Moisture", new DecimalPropertyValueValidator(5, 40, 1));
            _panel.Add<string>("Field", new TextPropertyValueValidator(1, 8));
            _panel.Add<string>("Plot", new StringPropertyValueValidator(s => s.StartsWith("P"), v => "P" + v) { MaxLength = 4 });
            var file = _panel.Add<string>("Export", new FileNamePropertyValueValidator());
            _panel.Add<CollectionMode>("Mode", new EnumValidator<CollectionMode>());

            // The string "7" is converted to the int 7 and lies inside the range 1 to 10, so it is
            // stored unchanged.
            Assert.Equal(7, Set("Cycles", "7"));
            Assert.Equal(12.5, Set("Moisture", 12.5));
            // With coercion off, 55.0 is outside 5 to 40 and is rejected, leaving 12.5. The next
            // line turns coercion on, which clamps the same value to the upper bound 40.0.
            Assert.Equal(12.5, Set("Moisture", 55.0, false));
            Assert.Equal(40.0, Set("Moisture", 55.0));
            Assert.Equal("North 12", Set("Field", "North 12"));
            // "North 1234" has ten characters, two over the limit of 8, so coercion truncates it
            // to "North 12".
            Assert.Equal("North 12", Set("Field", "North 1234"));
            Assert.Equal("P12", Set("Plot", "P12"));
            // "7" fails the starts-with-P test, so the coercion function prefixes it to give "P7",
            // which also fits MaxLength 4.
            Assert.Equal("P7", Set("Plot", "7"));
            Assert.Equal("harvest 2024", Set("Export", "harvest 2024", false));
            // With coercion off, a name containing '/' is rejected and the earlier name remains.
            // The next three lines call the validator directly to get its messages for a bad
            // character, an empty string, and 201 characters (one over the 200 limit).
            Assert.Equal("harvest 2024", Set("Export", "bad/name", false));
            Assert.Equal("Contains an invalid character", Assert.Throws<PropertyValueValidationException>(() => file.Validator.Validate("bad/name")).Message);
            Assert.Equal("Field required", Assert.Throws<PropertyValueValidationException>(() => file.Validator.Validate("")).Message);
            Assert.Equal("Must contain no more than 200 characters", Assert.Throws<PropertyValueValidationException>(() => file.Validator.Validate(new string('a', 201))).Message);
            Assert.Equal(CollectionMode.Strip, Set("Mode", "Strip"));
            Assert.Equal(CollectionMode.Plot, Set("Mode", CollectionMode.Plot));
            // The enum validator accepts the member name, the enum value itself, or its integer,
            // and 1 maps to Strip.
            Assert.Equal(CollectionMode.Strip, Set("Mode", 1));
        }

        [Fact]
        public void HandlerValueThatStillFailsIsReportedNotCoercedAgain()
        {
            _panel.Add<int>("Cycles", new NumericPropertyValueValidator(1, 10));
            var raised = 0;
            // The handler always answers 99, which is still outside 1 to 10. If coercion kept
            // re-raising the event, the counter would throw after five calls and fail the test.
            _panel.PreviewCoercion += (s, e) => { if (++raised > 5) throw new InvalidOperationException("coercion repeats"); e.Handled = true; e.NewValue = 99; };

            // The handler's out-of-range value is neither stored nor coerced again, so the
            // property keeps its initial 0.
            Assert.Equal(0, Set("Cycles", 50));
        }

        [Fact]
        public void FormattersShowValuesAsTheOperatorReadsThem()
        {
            // Pinning the thread's culture makes decimal separators and date text the same on
            // every machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var yesNo = new YesNoBooleanFormatter();
            var enableDisable = new EnableDisableBooleanFormatter();
            var grams = new DevicePropertyUnits(Unit.Grams, Unit.Kilograms, Unit.Pounds);
            var date = new DateValueFormatter { DateFormat = "yyyy-MM-dd" };
            var modes = new EnumPickListValueFormatter<CollectionMode>(m => m + " mode", m => m != CollectionMode.Plot);
            // shows writes through the property itself and joins the formatted value with its
            // display units, so "1.50kg" is value text followed by unit text.
            var shows = new Func<string, object, string>((name, value) => { var p = _panel.GetProperty(name); p.SetValue(value); return p.DisplayValue + p.DisplayUnits; });
            _panel.Add<bool>("Tare", new DefaultPropertyValueValidator(typeof(bool)), yesNo);
            _panel.Add<bool>("Heater", new DefaultPropertyValueValidator(typeof(bool)), enableDisable);
            _panel.Add<bool>("Raw", new DefaultPropertyValueValidator(typeof(bool)));
            _panel.Add<double>("Weight", new DecimalPropertyValueValidator(0, 50000, 2), new DecimalValueFormatter(4, 2) { ShowTrailingZeroes = true }, grams);
            _panel.Add<DateTime>("Harvested", new DefaultPropertyValueValidator(typeof(DateTime)), date);
            _panel.Add<GrainModel>("Crop", new EnumValidator<GrainModel>(), new EnumValueFormatter(typeof(GrainModel)));
            _panel.Add<CollectionMode>("Mode", new EnumValidator<CollectionMode>(), modes);

            Assert.Equal("Yes", shows("Tare", true));
            Assert.Equal(false, yesNo.GetValueFromString("NO"));
            Assert.Equal("Disabled", shows("Heater", false));
            Assert.Equal(true, enableDisable.GetValueFromString("yes"));
            Assert.Equal("True", shows("Raw", true));
            // Weight is stored in grams, the device unit, and displayed in kilograms, the metric
            // unit. 1500 g becomes 1.5, shown as "1.50" because trailing zeroes are kept.
            Assert.Equal("1.50kg", shows("Weight", 1500.0));
            Assert.Equal("2024-06-01", shows("Harvested", new DateTime(2024, 6, 1)));
            Assert.Equal(new DateTime(2024, 6, 1), date.GetValueFromString("2024-06-01"));
            // The enum formatter shows Canola as "Canola/Rapeseed" rather than as its member name.
            Assert.Equal("Canola/Rapeseed", shows("Crop", GrainModel.Canola));
            Assert.Equal("Strip mode", shows("Mode", CollectionMode.Strip));
            // The pick-list filter drops Plot, so only Strip's text is offered. The same text maps
            // back both to the enum value and to its integer 1.
            Assert.Equal(new[] { "Strip mode" }, modes.PickListValues);
            Assert.Equal(CollectionMode.Strip, modes.GetValueFromString("Strip mode"));
            Assert.Equal(1, modes.GetValueAsInt("Strip mode"));
        }

        [Fact]
        public void AliasFollowsItsSourceAndTwoWayAliasFeedsItBack()
        {
            var level = _panel.Add<int>("Level", new NumericPropertyValueValidator(0, 100));
            var shown = _panel.Alias<int>("ShownLevel", level, DevicePropertySyncMode.OneWay);
            var mirror = _panel.Alias<int>("MirrorLevel", level, DevicePropertySyncMode.TwoWay);

            // The one-way alias copies the source's 40. Writing to that alias afterwards leaves
            // the source unchanged.
            level.SetValue(40);
            Assert.Equal(40, shown.Value);
            shown.SetValue(10);
            Assert.Equal(40, level.Value);
            // Writing the two-way alias updates the source, and the source then pushes 60 on to
            // the one-way alias as well.
            mirror.SetValue(60);
            Assert.Equal(60, level.Value);
            Assert.Equal(60, shown.Value);
        }

        [Fact]
        public void UnitsConvertBetweenDeviceMetricAndEnglish()
        {
            // The three units are the device, metric and English units, in that order, so weights
            // are held in grams.
            var weight = new DevicePropertyUnits(Unit.Grams, Unit.Kilograms, Unit.Pounds);
            var temperature = new DevicePropertyUnits(Unit.Celsius, Unit.Celsius, Unit.Farenheit);

            Assert.Equal(1.5, weight.ConvertToMetric(1500.0), 6);
            // 1500 g is about 3.306934 lb; the last argument compares to six decimal places.
            Assert.Equal(3.306934, weight.ConvertToEnglish(1500.0), 6);
            // The object overload returns a boxed value, so it is cast back to double. 100 °C
            // converts to 212 °F.
            Assert.Equal(212.0, (double)temperature.ConvertToEnglish((object)100.0), 6);
            // ConvertBackToDeviceUnits reverses the metric conversion, turning 1.5 kg back into
            // 1500 g.
            Assert.Equal(1500.0, DevicePropertyFormatter.ConvertBackToDeviceUnits(1.5, weight), 6);
            Assert.Equal("kg", DevicePropertyFormatter.ConvertToDisplayUnitsShort(weight));
            Assert.Null(DevicePropertyFormattingModule.long_units(null));
            // With null units, the formatter alone produces the text, with no unit conversion.
            Assert.Equal("Yes", DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(new YesNoBooleanFormatter(), null, true));
        }
    }
}

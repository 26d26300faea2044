/*
 * Pick-list formatter over a fixed set of strings, copied at construction into an
 * ObservableCollection. Values are shown with ToString and null as empty text, parsing returns the
 * text unchanged, and the integer conversions throw NotImplementedException.
 */
namespace ELBELIA.Devices.DeviceProperties
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class StringPickList : PickListValueFormatter
    {
        public StringPickList(IEnumerable<string> values)
        {
            PickListValues = new ObservableCollection<string>(values.ToList());
        }

        public override IList<string> PickListValues { get; }

        public override string GetValueAsString(object value, Units unit)
        {
            return value?.ToString() ?? string.Empty;
        }

        public override object GetValueFromString(string value)
        {
            return value;
        }

        public override int? GetValueAsInt(object value)
        {
            throw new System.NotImplementedException();
        }

        public override object GetValueFromInt(int value)
        {
            throw new System.NotImplementedException();
        }
    }
}

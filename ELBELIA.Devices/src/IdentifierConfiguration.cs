/*
 * Holds the name and display name for each of three identifier fields, plus the RangeRow and
 * StdPlotId display names. All of them are set once through the constructor and are read-only
 * afterwards. Its eight string parameters are positional and all share one type, so callers must
 * pass them in exactly the declared order.
 */
namespace ELBELIA.Devices
{
    public class IdentifierConfiguration
    {
        public IdentifierConfiguration(string rangeRowDisplayName, string stdPlotIdDisplayName, string id1Name,
            string id1DisplayName, string id2Name, string id2DisplayName, string id3Name, string id3DisplayName)
        {
            RangeRowDisplayName = rangeRowDisplayName;
            StdPlotIdDisplayName = stdPlotIdDisplayName;
            Id1Name = id1Name;
            Id1DisplayName = id1DisplayName;
            Id2Name = id2Name;
            Id2DisplayName = id2DisplayName;
            Id3Name = id3Name;
            Id3DisplayName = id3DisplayName;
        }

        public string Id1DisplayName { get; private set; }
        public string Id1Name { get; private set; }
        public string Id2DisplayName { get; private set; }
        public string Id2Name { get; private set; }
        public string Id3DisplayName { get; private set; }
        public string Id3Name { get; private set; }
        public string RangeRowDisplayName { get; private set; }
        public string StdPlotIdDisplayName { get; private set; }
    }
}

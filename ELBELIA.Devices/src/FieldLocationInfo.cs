/*
 * Immutable field location given by map name, range and row, with optional latitude and longitude.
 */
namespace ELBELIA.Devices
{
    public class FieldLocationInfo
    {
        /// <summary>
        /// This constructor leaves Latitude and Longitude null.
        /// </summary>
        public FieldLocationInfo(string map, int range, int row)
        {
            Map = map;
            Range = range;
            Row = row;
        }

        /// <summary>
        /// Either coordinate may be null on its own, and no range check is applied.
        /// </summary>
        public FieldLocationInfo(string map, int range, int row, double? latitude, double? longitude)
        {
            Map = map;
            Range = range;
            Row = row;
            Latitude = latitude;
            Longitude = longitude;
        }

        public string Map { get; }
        public int Range { get; }
        public int Row { get; }

        public double? Latitude { get; }
        public double? Longitude { get; }
    }
}

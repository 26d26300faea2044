/*
 * Immutable record of where a data item sits: numeric range and row with their display strings, an
 * observer, a sequence number and three identifier strings, all set once by the constructor
 * without validation.
 */
namespace ELBELIA.Devices
{
    public class DataPosition
    {
        /// <summary>
        /// Range comes before row in the parameter list, and the display strings follow in the same
        /// order.
        /// </summary>
        public DataPosition(int range, int row, string displayRange, string displayRow, int observer, int sequenceNumber,
                            string id1, string id2, string id3)
        {
            Row = row;
            Range = range;
            DisplayRange = displayRange;
            DisplayRow = displayRow;
            Observer = observer;
            SequenceNumber = sequenceNumber;
            Id1 = id1;
            Id2 = id2;
            Id3 = id3;
        }

        public string DisplayRange { get; private set; }

        public string DisplayRow { get; private set; }

        public string Id1 { get; private set; }

        public string Id2 { get; private set; }

        public string Id3 { get; private set; }

        public int Observer { get; private set; }

        public int Range { get; private set; }

        public int Row { get; private set; }

        public int SequenceNumber { get; private set; }
    }
}

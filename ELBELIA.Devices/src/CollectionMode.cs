namespace ELBELIA.Devices
{
    /// <summary>
    /// Represents the various collection modes that the plot collector can be in.
    /// </summary>
    public enum CollectionMode
    {
        /// <summary>
        /// Collection modes refer to the plotting of the plot collector, by listing return points in a plot times list.
        /// </summary>
        Plot = 0,

        /// <summary>
        /// Collection modes refer to the strip of the plot collector, by using a single plot times list and plotting the product between strips.
        /// </summary>
        Strip = 1
    }
}

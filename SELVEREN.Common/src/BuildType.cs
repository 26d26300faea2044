namespace SELVEREN.Common
{
    /// <summary>
    /// The build types.
    /// </summary>
    public enum BuildType
    {
        /// <summary>
        /// The development build.
        /// </summary>
        Development = 0,

        /// <summary>
        /// The alpha release.
        /// </summary>
        Alpha = 1,

        /// <summary>
        /// The beta release.
        /// </summary>
        Beta = 2,

        /// <summary>
        /// The final release.
        /// </summary>
        Release = 3
    }
}

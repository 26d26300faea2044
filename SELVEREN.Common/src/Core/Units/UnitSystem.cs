namespace SELVEREN.Common.Core.Units
{
    /// <summary>
    /// Supported unit systems
    /// </summary>
    public enum UnitSystem { Imperial, Metric }
}

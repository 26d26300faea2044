namespace ELBELIA.Utilities {
    /// <summary>
    /// The value type of a <see cref="ELBELIA.Devices.DeviceParameter"/>.
    /// </summary>
    public enum DeviceParameterValueType {
        Text,
        Integer,
        Decimal,
        Boolean
    }

    /// <summary>
    /// The unit of measure of a <see cref="ELBELIA.Devices.DeviceParameter"/>.
    /// </summary>
    public enum DeviceUnitOfMeasure {
        None
    }

    /// <summary>
    /// The comparison used by an interlock condition.
    /// </summary>
    public enum ConditionCompareFunction {
        Equal,
        NotEqual,
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual
    }
}

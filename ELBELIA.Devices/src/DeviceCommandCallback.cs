namespace ELBELIA.Devices
{
    /// <summary>
    /// Represents a callback method for when an command is completed.
    /// </summary>
    /// <param name="deviceCommandResult">The device command results.</param>
    public delegate void DeviceCommandCallback(IDeviceCommandResult deviceCommandResult);
}

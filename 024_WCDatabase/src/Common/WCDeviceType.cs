namespace WCDatabase.Common
{
    /// <summary>
    /// Undefined (0) covers a device that has not been reported.
    /// </summary>
    public enum WCDeviceType
    {
        Undefined = 0,
        PC = 1,
        Mobile = 2
    }
}

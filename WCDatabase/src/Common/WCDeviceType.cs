namespace WCDatabase.Common
{
    /// <summary>
    /// Undefined (0) covers a device that has not been reported.
    /// </summary>
    public enum WCDeviceType
    {
        Undefined = 0,
        PC = 1,
        Mobile = 2,

        // Names the web API (027) uses for the types above.
        Unknown = Undefined,
        WPF = PC,
        WebBrowser = PC,
        CabinetW10Mobile = Mobile
    }
}

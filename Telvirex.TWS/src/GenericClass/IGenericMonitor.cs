namespace Telvirex.TWS.GenericClass
{
    /// <summary>
    /// The monitor as its devices and applications see it (implemented by CGenericMonitor).
    /// </summary>
    public interface IGenericMonitor
    {
        /// <summary>Id of the provider that serves the device, null when none does.</summary>
        string GetMyProvider(IGenericDevice genericDevice, bool bMonitoring);

        TWS_Constants.EError StartMonitor(IGenericDevice genericDevice);

        TWS_Constants.EError StartMonitorOnly(IGenericDevice genericDevice);

        TWS_Constants.EError RestoreSoftphoneMonitor(string szDevice);
    }
}

namespace TWS_Constants
{
    /// <summary>
    /// Kind of a CGenericMonitor; its name prefixes the monitor's settings (e.g. "&lt;type&gt;-CallLog"). A PBX plug-in names its kind.
    /// </summary>
    public enum EMonitorType
    {

    }
}

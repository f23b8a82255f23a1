using System.Collections;

namespace Telvirex.TWS.GenericClass
{
    /// <summary>
    /// Sorted table of the monitor's devices (device number → device). A PBX plug-in builds its
    /// own devices: createDevice makes one and adds it under its number.
    /// </summary>
    public abstract class CGenericDeviceList : SortedList, IGenericDeviceList
    {
        public abstract IGenericDevice createDevice(string szDevice, DorsaLix.CDomain domain, TWS_Constants.EServiceDeviceType deviceType, ref CGenericApplication genericApplication);

        public abstract IGenericDevice createDevice(DorsaLix.CContact user, DorsaLix.CDevice device, DorsaLix.CDomain domain, ref CGenericApplication genericApplication);
    }
}

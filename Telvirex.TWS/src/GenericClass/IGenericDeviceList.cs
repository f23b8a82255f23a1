using System.Collections;

namespace Telvirex.TWS.GenericClass
{
    /// <summary>
    /// The monitor's devices keyed by device number. The monitor also uses it as a SortedList,
    /// so an implementation derives from SortedList (CGenericDeviceList).
    /// </summary>
    public interface IGenericDeviceList : IDictionary
    {
        object GetByIndex(int index);

        IGenericDevice createDevice(string szDevice, DorsaLix.CDomain domain, TWS_Constants.EServiceDeviceType deviceType, ref CGenericApplication genericApplication);

        IGenericDevice createDevice(DorsaLix.CContact user, DorsaLix.CDevice device, DorsaLix.CDomain domain, ref CGenericApplication genericApplication);
    }
}

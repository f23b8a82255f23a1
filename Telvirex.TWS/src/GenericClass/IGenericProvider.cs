namespace Telvirex.TWS.GenericClass
{
    /// <summary>
    /// A PBX link as the monitor starts it (implemented by Telvirex.TWS.Server.CGenericProvider).
    /// </summary>
    public interface IGenericProvider
    {
        string m_Id { get; }

        int m_maxDevices { get; }

        int m_tosValue { get; set; }

        TWS_Constants.EPbxType m_pbxType { get; }

        void Start();
    }
}

namespace Telvirex.TWS.GenericClass
{
    /// <summary>
    /// Class linking Device and Connection. This cross reference is necessary to be able to retrieve the associated Device from the Connection
    /// </summary>
    public class CGenerericDeviceConversationContext
    {
        #region Fields (2) 

        public CGenericDevice m_genericDevice;
        public CGenericConnection m_genericConnexion;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="genericDevice">Device</param>
        /// <param name="genericConnexion">Connection</param>
        public CGenerericDeviceConversationContext(ref CGenericDevice genericDevice, ref CGenericConnection genericConnexion)
        {
            m_genericDevice = genericDevice;
            m_genericConnexion = genericConnexion;
        }

        #endregion Constructors 
    }
}

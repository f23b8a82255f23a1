/*
 * Bundles a monitor and an event provider into one object; the constructor stores both references
 * as given in public fields, which callers can read or replace later.
 */
namespace Telvirex.TWS.GenericClass
{
    public class CGenericApplication
    {
        #region Fields (2) 

        public IGenericMonitor m_genericMonitor;
        public IGenericEventProvider m_genericEventProvider;

        #endregion Fields 

        #region Constructors (1) 

        public CGenericApplication(IGenericMonitor genericMonitor, IGenericEventProvider genericEventProvider)
        {
            m_genericMonitor = genericMonitor;
            m_genericEventProvider = genericEventProvider;
        }

        #endregion Constructors 
    }
}

/*
 * Connections sorted by connection id, stored only when the id is new.
 */
using System.Collections;
using System.Xml.Serialization;
using System.Runtime.Caching;

namespace Telvirex.TWS.GenericClass

{
	public class CGenericonnectionList : SortedList
	{
		public void Add(CGenericConnection c)
		{
			lock (this)
			{
				if (this[c.m_connectionId] == null)
				{
					this.Add(c.m_connectionId, c);
				}
			}
		}
    /// <summary>
    /// Builds a connection from the domain, user guid and id and returns it. It is returned even
    /// when another connection already held that id, in which case this one was not stored.
    /// </summary>
    public CGenericConnection Add(string szDomain, string userGuid, string szConnId)
    {
      CGenericConnection newConnection = new CGenericConnection(szDomain, userGuid, szConnId);

      this.Add(newConnection);

      return newConnection;
    }
	}
}

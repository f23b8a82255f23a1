/*
 * Calls sorted by id; Add stores a call only if its id is not yet present.
 */
using System.Collections;

namespace Telvirex.TWS.GenericClass
{
	public class CGenericCCoList : SortedList
	{
		public void Add(CGenericCCo cco)
		{
			lock (this)
			{
				if (this[cco.m_ccoId] == null)
				{
					this.Add(cco.m_ccoId, cco);
				}
			}
		}
	}
}

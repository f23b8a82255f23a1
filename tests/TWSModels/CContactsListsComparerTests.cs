/*
 * Checks the order CContactsListsComparer gives contact lists. A list built out of order is
 * sorted, and its names are compared with the expected order.
 */
using System.Collections.Generic;
using System.Linq;
using TWS_Models;
using TWS_Models.Comparers;
using Xunit;

namespace TWS.Tests.TWSModels
{
	public class CContactsListsComparerTests
	{
		private static CContactsListBindable list(string guid, string name, bool isTwsDirectory = false, bool isPublic = false)
		{
			CContactsListBindable contactsList = new CContactsListBindable { Guid = guid, Name = name, IsTwsDirectory = isTwsDirectory };
			contactsList.IsPublic = isPublic;
			return contactsList;
		}

		[Fact]
		public void Order_AllThenPrivateThenPublicDirectoriesThenByName()
		{
			// The entries start in no sorted order, so the sort must move each of them. The two
			// directory lists differ only in IsPublic, which decides that the private one comes
			// before the public one.
			List<CContactsListBindable> lists = new List<CContactsListBindable>
			{
				list("g1", "Suppliers"),
				list("g2", "Public TWS", isTwsDirectory: true, isPublic: true),
				list("g3", "Customers"),
				list("0000", "All"),
				list("g4", "My TWS", isTwsDirectory: true)
			};

			lists.Sort(new CContactsListsComparer());

			Assert.Equal(new[] { "All", "My TWS", "Public TWS", "Customers", "Suppliers" }, lists.Select(l => l.Name));
		}
	}
}

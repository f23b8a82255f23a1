/*
 * Renaming a contact list must also raise PropertyChanged for ListName_OwnerName, so anything
 * bound to that property refreshes. The handler records every property name that is raised.
 */
using System.Collections.Generic;
using TWS_Models;
using Xunit;

namespace TWS.Tests.TWSModels
{
	public class CContactsListsManagerTests
	{
		[Fact]
		public void Rename_NotifiesTheNameTheManagerShows()
		{
			CContactsListBindable list = new CContactsListBindable { Guid = "L1", Name = "Old" };
			List<string> changed = new List<string>();
			list.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

			list.Name = "New";

			Assert.Contains("ListName_OwnerName", changed);
		}
	}
}

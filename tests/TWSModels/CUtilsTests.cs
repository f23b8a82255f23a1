/*
 * Checks CUtils helpers: CopyObject between related model and view-model types, CopyCollection
 * over a sequence, and a JSON round trip through JsonSerialize and ParameterDeserialize.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaLix;
using TWS_Constants;
using TWS_Models;
using TWS_Models.Contact;
using TWS_Models.ViewModels.Preferences;
using Xunit;

namespace TWS.Tests.TWSModels
{
	public class CUtilsTests
	{
		[Fact]
		public void CopyObject_IntoViewModelAndBack()
		{
			CContactInfo info = new CContactInfo { Key = "2001_home", Label = "[Mobile]", Value = "0612345678", Type = EContactInfoType.Phone };
			// Key, Label, Value and Type are expected to carry over from the contact entry to the
			// phone view model.
			CPhoneExt phone = CUtils.CopyObject<CPhoneExt, CContactInfo>(info);
			Assert.Equal("2001_home", phone.Key);
			Assert.Equal("[Mobile]", phone.Label);
			Assert.Equal("0612345678", phone.Value);
			Assert.Equal(EContactInfoType.Phone, phone.Type);

			CContactExt person = new CContactExt { Lastname = "Berg", Phones = new List<CContactInfo> { info }, Username = "Berg Anna" };
			int notified = 0;
			((CContact)person).PropertyChanged += (s, e) => notified++;
			CContact copy = CUtils.CopyObject<CContact, CContactExt>(person);

			Assert.Equal(typeof(CContact), copy.GetType());
			Assert.Equal("Berg", copy.Lastname);
			// Assert.Same shows the Phones list is shared by reference, not cloned, so changing it
			// through the copy also changes the original.
			Assert.Same(person.Phones, copy.Phones);
			// The copy does not take over the original's subscribers.
			copy.Lastname = "Lund";
			Assert.Equal(0, notified);
		}

		[Fact]
		public void CopyCollection_CopiesEachElementInOrder()
		{
			CContactExt[] source = { new CContactExt { Lastname = "A" }, new CContactExt { Lastname = "B" } };

			CContactExt[] copies = CUtils.CopyCollection<CContactExt, CContactExt>(source).ToArray();

			Assert.Equal(new[] { "A", "B" }, copies.Select(c => c.Lastname));
			// Each element is a new object, even when the source and target types are the same.
			Assert.NotSame(source[0], copies[0]);
		}

		[Fact]
		public void Json_ParameterRoundTrip()
		{
			string json = CUtils.JsonSerialize(new CPhoneQueueColor { Time = 30, Color = "#FFFF0000", ParameterName = "TimeColorQueueSupervision1" });

			CPhoneQueueColor read = CUtils.ParameterDeserialize<CPhoneQueueColor>(json);
			Assert.Equal(30, read.Time);
			Assert.Equal("#FFFF0000", read.Color);
			Assert.Equal("TimeColorQueueSupervision1", read.ParameterName);
		}
	}
}

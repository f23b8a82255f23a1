/*
 * Tests CContactExt as a plain object. The cases resolve the default phone from the personal
 * default, flag phones, format calendar texts, check the property names raised, and choose which
 * text ContactMessage shows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using DorsaLix;
using TWS_Constants;
using TWS_Models;
using TWS_Models.Contact;
using Xunit;

namespace TWS.Tests.TWSModels
{
	/// <summary>
	/// CContactExt's default phone, its phones' flags, and its calendar and contact texts.
	/// </summary>
	public class CContactExtTests
	{
		/// <summary>
		/// Builds a phone entry; the keys used here start with a number, then an underscore and a
		/// label.
		/// </summary>
		private static CContactInfo phone(string key, string value)
		{
			return new CContactInfo { Key = key, Value = value, Type = EContactInfoType.Phone };
		}

		private static CContactExt contact(string defaultPhone)
		{
			return new CContactExt
			{
				Phones = new List<CContactInfo> { phone("1000_office", "1000"), phone("2001_home", "0612345678") },
				PersonalInfos = new CPersonalInfos { DefaultPhone = defaultPhone }
			};
		}

		[Fact]
		public void DefaultPhone_FollowsThePersonalDefault()
		{
			// A key with its suffix gives the value of the phone with that key, and is replaced by it.
			CContactExt byKey = contact("2001_user_phone");
			// "2001_user_phone" shares its leading 2001 with the key "2001_home", and the home
			// number is returned.
			Assert.Equal("0612345678", byKey.DefaultPhone);
			Assert.Equal("0612345678", byKey.PersonalInfos.DefaultPhone);

			// A default that matches no key is returned unchanged.
			Assert.Equal("0699999999", contact("0699999999").DefaultPhone);
			// None: the first phone.
			Assert.Equal("1000", contact(null).DefaultPhone);
			// No phones and no personal infos give an empty string, not null.
			Assert.Equal(string.Empty, new CContactExt().DefaultPhone);
		}

		[Fact]
		public void PhonesExt_FlagsDefaultAndSupervisablePhones()
		{
			List<CPhoneExt> phones = contact("2001_user_phone").PhonesExt;

			// PhonesExt keeps the order of Phones.
			Assert.Equal(new[] { "1000", "0612345678" }, phones.ConvertAll(p => p.Value));
			Assert.False(phones[0].IsDefault);
			Assert.True(phones[1].IsDefault);
			// Without devices, a number shorter than the numbering plan is an extension.
			Assert.True(phones[0].IsSupervisable);
			Assert.False(phones[1].IsSupervisable);
			Assert.False(phones[0].IsCTI);
		}

		[Fact]
		public void CalendarTexts()
		{
			CSolrirenResources.Ensure();
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// The invariant culture fixes times to the HH:mm form; the previous culture is
			// restored in finally, even when an assertion fails.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				// 15:30 today is an end on the same day, so it is shown as a time only.
				DateTime today = DateTime.Today.AddHours(15.5);
				// An end three days ahead, so the text adds the short date before the time.
				DateTime later = DateTime.Today.AddDays(3).AddHours(9);
				CContactExt person = new CContactExt();

				person.Calendar = new CPresenceInfo { Type = EPresenceType.Calendar, Summary = "Meeting", End = today };
				Assert.Equal("Meeting, until 15:30", person.CalendarText);
				// ContactMessage keeps only the part after the summary, with its leading space.
				Assert.Equal(" until 15:30", person.ContactMessage);
				Assert.True(person.IsCalendarMessage);

				person.Calendar = new CPresenceInfo { Type = EPresenceType.Calendar, Summary = "Trip", End = later };
				Assert.Equal("Trip, up to " + later.ToShortDateString() + " at 09:00", person.CalendarText);

				// A private entry hides its summary, and an end at midnight tomorrow makes it all
				// day.
				person.Calendar = new CPresenceInfo { Type = EPresenceType.Calendar, Summary = "Doctor", IsPrivate = true, End = DateTime.Today.AddDays(1) };
				Assert.Equal("private appointment, all day", person.CalendarText);
				Assert.Equal(" all day", person.ContactMessage);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void Username_AndTheContactsFields_NotifyTheirOwnNames()
		{
			CContactExt person = new CContactExt();
			List<string> changed = new List<string>();
			person.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

			person.Username = "Berg Anna";
			// DefaultPhone and the contact's own fields notify through CContact: the bindings,
			// subscribed to CContactExt's event, hear them too.
			person.DefaultPhone = "";
			person.Firstname = "Anna";

			// The names arrive in the order in which the properties were set.
			Assert.Equal(new[] { "Username", "DefaultPhone", "Firstname" }, changed);
		}

		[Fact]
		public void ContactMessage_Precedence()
		{
			CContactExt person = new CContactExt { Company = "Acme" };
			// With no presence text and no supervision text, the company is shown.
			Assert.Equal("Acme", person.ContactMessage);

			person.PresenceTWS = new CPresenceInfo { Type = EPresenceType.User, Summary = "Back at 2" };
			// A user presence summary takes precedence over the company and does not count as a
			// calendar message.
			Assert.Equal("Back at 2", person.ContactMessage);
			Assert.False(person.IsCalendarMessage);

			person.SupervisionMessage = "Speaking with Per";
			// A supervision message takes precedence over both.
			Assert.Equal("Speaking with Per", person.ContactMessage);
		}
	}
}

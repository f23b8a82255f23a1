/*
 * Runs GetAlerterContent over one template whose text elements are tagged by call direction, by a
 * directory list, or not at all. The tests check which texts survive for an incoming call, an
 * outgoing call and no call. They also cover a missing contact, a missing template and a malformed
 * template.
 */
using System.Collections.Generic;
using DorsaLix;
using Telvirex.TWS.GenericClass;
using TWS_Constants;
using TWS_Models;
using Xunit;

namespace TWS.Tests.TWSModels
{
	/// <summary>
	/// CAlerterInformation.GetAlerterContent keeps the template's elements that suit the call's
	/// direction and the contact's directories.
	/// </summary>
	public class CAlerterInformationTests
	{
		/// <summary>
		/// A minimal call object: the helpers below set only m_connectionDirection.
		/// </summary>
		internal class CCall : ICallBinding
		{
			public CGenericUser genericForwardedUser { get; set; }
			public CGenericUser genericLastRedirectedUser { get; set; }
			public EConnectionState m_currentState { get; set; }
			public string m_deviceNumber { get; set; }
			public CGenericUser[] m_Users { get; set; }
			public EConnectionDirection m_connectionDirection { get; set; }
			public string m_connectionId { get; set; }
			public string m_callLogId { get; set; }
			public string Timer { get; set; }
			public bool IsQueue { get; set; }
			public CCallAction CallActions { get; set; }
		}

		private const string Template =
			"<alerter>" +
			"<text direction=\"in\">IN</text>" +
			"<text direction=\"out\">OUT</text>" +
			"<text direction=\"both\">BOTH</text>" +
			"<text directory=\"vip, Sales\">SALES</text>" +
			"<text directory=\"none\">NONE</text>" +
			"<text>PLAIN</text>" +
			"</alerter>";

		/// <summary>
		/// With no directories, MergedInfos is left unset rather than given an empty list.
		/// </summary>
		private static CContact contact(params string[] directories)
		{
			CContact person = new CContact { Lastname = "Berg" };
			if (directories.Length > 0)
				person.MergedInfos = new CMergedInfos { DirectoriesNames = new List<string>(directories) };
			return person;
		}

		private static string content(CContact person, EConnectionDirection? direction)
		{
			CAlerterInformation alerter = new CAlerterInformation { AlerterTemplate = Template };
			// A null direction passes no call at all, not a call without a direction.
			return alerter.GetAlerterContent(person, direction == null ? null : new CCall { m_connectionDirection = direction.Value });
		}

		[Fact]
		public void IncomingCall_FromContactInDirectory()
		{
			// "Sales Team" is not equal to either entry of "vip, Sales", yet the SALES element is
			// expected to stay.
			string result = content(contact("Sales Team"), EConnectionDirection.ConnectionDirectionIncoming);

			// The angle brackets matter, because IN on its own is also found inside PLAIN.
			Assert.Contains(">IN<", result);
			Assert.DoesNotContain("OUT", result);
			Assert.Contains("BOTH", result);
			Assert.Contains("SALES", result);
			Assert.DoesNotContain("NONE", result);
			Assert.Contains("PLAIN", result);
		}

		[Fact]
		public void OutgoingCall_ToContactInNoDirectory()
		{
			string result = content(contact(), EConnectionDirection.ConnectionDirectionOutgoing);

			Assert.DoesNotContain(">IN<", result);
			Assert.Contains("OUT", result);
			Assert.Contains("BOTH", result);
			Assert.DoesNotContain("SALES", result);
			// A contact with no directories keeps the element tagged none.
			Assert.Contains("NONE", result);
			Assert.Contains("PLAIN", result);
		}

		[Fact]
		public void NoCall_DropsEveryDirectedElement()
		{
			// Without a call, the both element is dropped too, along with every directory-tagged
			// element.
			string result = content(contact("Support"), null);

			Assert.DoesNotContain(">IN<", result);
			Assert.DoesNotContain("OUT", result);
			Assert.DoesNotContain("BOTH", result);
			Assert.DoesNotContain("SALES", result);
			Assert.DoesNotContain("NONE", result);
			Assert.Contains("PLAIN", result);
		}

		[Fact]
		public void NothingToShow_OrBadTemplate()
		{
			// An unset template gives empty output, and so does a null contact with a null call.
			Assert.Equal(string.Empty, new CAlerterInformation().GetAlerterContent(contact(), new CCall()));
			Assert.Equal(string.Empty, new CAlerterInformation { AlerterTemplate = Template }.GetAlerterContent(null, null));
			// An unclosed root element gives the error marker rather than an exception.
			Assert.Equal("[ERROR]", new CAlerterInformation { AlerterTemplate = "<alerter>" }.GetAlerterContent(contact(), null));
		}
	}
}

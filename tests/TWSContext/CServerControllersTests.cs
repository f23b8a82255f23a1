/*
 * Checks the server-side controllers of the static context against the shared store: parameter
 * precedence, dialing-plan normalization, contact resolution, tokens, authorizations,
 * applications, notifications, update subscriptions and the no-answer e-mail. Each test saves the
 * records it needs under fresh guids and calls one controller through CContext.Controllers. The
 * e-mail test runs a one-message SMTP server on a loopback socket and points the user's SmtpServer
 * and SmtpPort parameters at it, so the sent mail can be read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Linq;
using DorsaLix;
using TWS_Constants;
using TWS_Context;
using TWS_Context.Controllers;
using Xunit;

namespace TWS.Tests.TWSContext
{
    [Collection("CContext")]
    public class CServerControllersTests
    {
        public CServerControllersTests()
        {
            CContextSetup.Init();
        }

        #region parameters
        [Fact]
        public void Parameters_UserWinsOverDomainOverGlobal_ElseTheDefault()
        {
            var name = "Param-" + CContextSetup.NewGuid();
            var guidDomain = CContextSetup.NewGuid();
            var guidUser = CContextSetup.NewGuid();
            var guidOtherUser = CContextSetup.NewGuid();
            // The parameter lookup finds a user's domain through the contact record, so both users
            // are stored as contacts of guidDomain.
            CContext.Database.Save(new CContact() { Guid = guidUser, DomainGuid = guidDomain, IsUser = true });
            CContext.Database.Save(new CContact() { Guid = guidOtherUser, DomainGuid = guidDomain, IsUser = true });

            var parameters = CContext.Controllers.Parameters;
            // With no parameter of this name stored yet, the given default 7 comes back.
            Assert.Equal(7, parameters.GetValue<int>(name, 7, guidUser, null));

            CContext.Database.Save(new CParameter() { Name = name, Value = "1" });
            // The name-only overload reads the global value, stored with no owner.
            Assert.Equal(1, parameters.GetValue<int>(name));
            Assert.Equal(1, parameters.GetValue<int>(name, 7, guidUser, null));

            CContext.Database.Save(new CParameter() { Name = name, Value = "2", OwnerGuid = guidDomain });
            CContext.Database.Save(new CParameter() { Name = name, Value = "3", OwnerGuid = guidUser });
            // Precedence traced: the user's own 3 beats the domain's 2. The other user has none
            // and falls back to the domain's 2 through its DomainGuid. The domain guid as owner
            // gives 2, and no owner gives the global 1.
            Assert.Equal(3, parameters.GetValue<int>(name, 7, guidUser, null));
            Assert.Equal(2, parameters.GetValue<int>(name, 7, guidOtherUser, null));
            Assert.Equal(2, parameters.GetValue<int>(name, 7, guidDomain, null));
            Assert.Equal(1, parameters.GetValue<int>(name, 7));
        }

        [Fact]
        public void Parameters_OfAnotherApplicationOrNotConvertible_GiveTheDefault()
        {
            var name = "Param-" + CContextSetup.NewGuid();
            // Stored for the application short name TWS-SRV only.
            CContext.Database.Save(new CParameter() { Name = name, Value = "true", AppShortName = "TWS-SRV" });

            Assert.True(CContext.Controllers.Parameters.GetValue<bool>(name, false, null, "TWS-SRV"));
            // Under another application the parameter is not seen, and the default false comes
            // back.
            Assert.False(CContext.Controllers.Parameters.GetValue<bool>(name, false, null, "TWS-CAL"));
            // Read as int with no application given, the call gives the default 5; the stored
            // "true" is not an int.
            Assert.Equal(5, CContext.Controllers.Parameters.GetValue<int>(name, 5));
        }
        #endregion

        #region dialing plan
        [Fact]
        public void DialingPlan_NormalizesExternalNumbers_AndLeavesInternalOnes()
        {
            var guidDomain = CContextSetup.NewGuid();
            // The traces below use this plan: internal numbers have 4 digits, a leading 0 dials
            // out, and 00 after that starts an international number.
            CContext.Database.Save(new CDialingPlan() { DomainGuid = guidDomain, InternalLength = 4, ExternalPrefix = "0", InternationalPrefix = "00" });
            var dialingPlan = CContext.Controllers.DialingPlan;

            // Expected traces: 1234 has the internal length and stays as is. 00145678901 loses the
            // outside 0, giving 0145678901. 00041223334455 loses the 0, and its 00 then becomes +,
            // giving +41223334455. A number already starting with + is left alone.
            Assert.Equal("1234", dialingPlan.NormalizeNumberFromPbxToCaller(guidDomain, "1234"));
            Assert.Equal("0145678901", dialingPlan.NormalizeNumberFromPbxToCaller(guidDomain, "00145678901"));
            Assert.Equal("+41223334455", dialingPlan.NormalizeNumberFromPbxToCaller(guidDomain, "00041223334455"));
            Assert.Equal("+41223334455", dialingPlan.NormalizeNumberFromPbxToCaller(guidDomain, "+41223334455"));

            // A number starting with the outside 0 counts as external; the 4-digit one does not.
            Assert.False(dialingPlan.IsNumberExternal(guidDomain, "1234"));
            Assert.True(dialingPlan.IsNumberExternal(guidDomain, "0145678901"));
        }

        [Fact]
        public void DialingPlan_OfAnUnknownDomain_LeavesTheNumber()
        {
            var guidDomain = CContextSetup.NewGuid();
            // With no plan saved for the domain, the number comes back unchanged and is not
            // external, despite its leading 00.
            Assert.Equal("00145678901", CContext.Controllers.DialingPlan.NormalizeNumberFromPbxToCaller(guidDomain, "00145678901"));
            Assert.False(CContext.Controllers.DialingPlan.IsNumberExternal(guidDomain, "00145678901"));
        }
        #endregion

        #region contacts
        /// <summary>
        /// Saves a contact of the domain with a fresh Guid and PersonGuid and the given number as
        /// its only phone, and returns it so tests can compare guids.
        /// </summary>
        private static CContact storeContact(string guidDomain, string number)
        {
            var contact = new CContact()
            {
                Guid = CContextSetup.NewGuid(),
                PersonGuid = CContextSetup.NewGuid(),
                DomainGuid = guidDomain,
                Firstname = "Ada",
                Lastname = "Lovelace",
                Company = "Engines",
                Phones = new List<CContactInfo>() { new CContactInfo() { Value = number } }
            };
            CContext.Database.Save(contact);
            return contact;
        }

        [Fact]
        public void Contacts_AKnownNumber_FillsTheContact()
        {
            var guidDomain = CContextSetup.NewGuid();
            var stored = storeContact(guidDomain, "0145678901");

            var speaker = new CContact();
            var cp = speaker;
            // Resolve takes the contact by ref: a non-null one is filled in place with the stored
            // person's fields.
            CContext.Controllers.Contacts.Resolve(ref cp, "0145678901", null, guidDomain);

            Assert.Same(speaker, cp);
            Assert.Equal(stored.PersonGuid, speaker.PersonGuid);
            Assert.Equal("Lovelace", speaker.Lastname);

            CContact none = null;
            // With null passed in, the reference is set to a contact carrying the stored contact's
            // Guid.
            CContext.Controllers.Contacts.Resolve(ref none, "0145678901", null, guidDomain);
            Assert.Equal(stored.Guid, none.Guid);
        }

        [Fact]
        public void Contacts_AnUnknownNumberOrAnotherDomain_LeavesTheContact()
        {
            var guidDomain = CContextSetup.NewGuid();
            storeContact(guidDomain, "0145678901");

            var cp = new CContact();
            CContext.Controllers.Contacts.Resolve(ref cp, "0199999999", null, guidDomain);
            // An unknown number leaves cp unfilled.
            Assert.Null(cp.PersonGuid);

            // The same cp is reused: the known number does not match under another domain either.
            CContext.Controllers.Contacts.Resolve(ref cp, "0145678901", null, CContextSetup.NewGuid());
            Assert.Null(cp.PersonGuid);
        }

        [Fact]
        public void Contacts_GetByPerson_InTheUsersDomain()
        {
            var guidDomain = CContextSetup.NewGuid();
            var guidUser = CContextSetup.NewGuid();
            // The user is stored as a contact of guidDomain; GetByPerson is then expected to
            // search that domain for the person.
            CContext.Database.Save(new CContact() { Guid = guidUser, DomainGuid = guidDomain, IsUser = true });
            var stored = storeContact(guidDomain, "0145678901");

            Assert.Equal(new[] { stored.Guid }, CContext.Controllers.Contacts.GetByPerson(guidUser, stored.PersonGuid).Select(c => c.Guid).ToArray());
            // An unknown user gets an empty result rather than null.
            Assert.Empty(CContext.Controllers.Contacts.GetByPerson(CContextSetup.NewGuid(), stored.PersonGuid));
        }
        #endregion

        #region tokens, authorizations, applications, notifications, updates
        [Fact]
        public void Tokens_GiveTheUserOfAToken()
        {
            var guidUser = CContextSetup.NewGuid();
            var guidToken = CContextSetup.NewGuid();
            CContext.Database.Save(new CContact() { Guid = guidUser, IsUser = true });
            CContext.Database.Save(new CToken() { Guid = guidToken, UserGuid = guidUser });

            Assert.Equal(guidUser, CContext.Controllers.Tokens.GetUserByToken(guidToken, true).Guid);
            // An unknown token gives null, not an exception.
            Assert.Null(CContext.Controllers.Tokens.GetUserByToken(CContextSetup.NewGuid(), true));
        }

        [Fact]
        public void Authorizations_GiveTheGuidsOfTheAskedType()
        {
            var guidUser = CContextSetup.NewGuid();
            var guidGroup = CContextSetup.NewGuid();
            CContext.Database.Save(new CAuthorization() { GuidWho = guidUser, GuidWhat = guidGroup, GuidWhatType = EGuidType.EGT_GROUP });
            CContext.Database.Save(new CAuthorization() { GuidWho = guidUser, GuidWhat = CContextSetup.NewGuid(), GuidWhatType = EGuidType.EGT_VALUE_SOUNDBOARD });

            // Only the group guid comes back; the user's soundboard authorization is filtered out
            // by its type.
            Assert.Equal(new[] { guidGroup }, CContext.Controllers.Authorizations.GetAuthorizedSomethingsGuidsByUser(guidUser, EGuidType.EGT_GROUP, true));
            Assert.Empty(CContext.Controllers.Authorizations.GetAuthorizedSomethingsGuidsByUser(CContextSetup.NewGuid(), EGuidType.EGT_GROUP));
        }

        [Fact]
        public void Admin_GivesTheStoredApplications()
        {
            var guid = CContextSetup.NewGuid();
            CContext.Database.Save(new CApplication() { Guid = guid, ShortName = "TWS-TST" });

            // The test uses Contains rather than an exact list because applications saved by other
            // tests remain in the shared store.
            Assert.Contains(CContext.Controllers.Admin.GetAllApplications(), a => a.Guid == guid);
        }

        [Fact]
        public void Notifications_AreStoredWhenAsked()
        {
            var saved = new CNotification() { NotifGuid = "PBXCALL-" + CContextSetup.NewGuid() };
            var notSaved = new CNotification() { NotifGuid = "PBXCALL-" + CContextSetup.NewGuid() };

            // The second argument decides storing: only the notification sent with true is found
            // afterwards, exactly once.
            CContext.Controllers.Notifications.SendNotification(saved, true);
            CContext.Controllers.Notifications.SendNotification(notSaved, false);

            Assert.Single(CContext.Database.Queryable<CNotification>().Where(n => n.NotifGuid == saved.NotifGuid).ToList());
            Assert.Empty(CContext.Database.Queryable<CNotification>().Where(n => n.NotifGuid == notSaved.NotifGuid).ToList());
        }

        [Fact]
        public void Update_Publish_ReachesTheSubscribersOfThatKind()
        {
            var keys = new List<string>();
            var update = (CUpdateController)CContext.Controllers.Update;
            // keys.Add is the callback and receives the key of each Directory update.
            update.Subscribe(EUpdateWhat.Directory, keys.Add);

            update.Publish(EUpdateWhat.Directory, "dir-1");
            update.Publish(EUpdateWhat.Company, "company-1");

            Assert.Contains("dir-1", keys);
            // An update of another kind never reaches this subscriber.
            Assert.DoesNotContain("company-1", keys);
        }
        #endregion

        #region no-answer e-mail
        /// <summary>
        /// A one-message SMTP server on the loopback; returns what the client sent.
        /// </summary>
        private static string receiveOneMail(TcpListener listener)
        {
            // Accepts one connection and plays the server side of a single SMTP session.
            using (var client = listener.AcceptTcpClient())
            {
                // A 5-second receive timeout makes a stalled client end in an exception instead of
                // hanging the test.
                client.ReceiveTimeout = 5000;
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                // SMTP lines end in CRLF, and AutoFlush sends each reply at once so the client is
                // not left waiting.
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                var received = new StringBuilder();
                writer.WriteLine("220 localhost");
                string line;
                // True between DATA and the lone "." line; message lines are recorded but get no
                // reply until that terminator, which is answered with 250.
                bool data = false;
                while ((line = reader.ReadLine()) != null)
                {
                    received.AppendLine(line);
                    if (data)
                    {
                        if (line == ".") { data = false; writer.WriteLine("250 queued"); }
                        continue;
                    }
                    var command = line.ToUpperInvariant();
                    // DATA gets 354, QUIT gets 221 and ends the loop, and any other command gets
                    // 250.
                    if (command.StartsWith("DATA")) { data = true; writer.WriteLine("354 go on"); }
                    else if (command.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                    else { writer.WriteLine("250 ok"); }
                }
                // Holds every line the client sent, both commands and message.
                return received.ToString();
            }
        }

        [Fact]
        public void Actions_NoAnswerMail_IsSentToTheUser_ThroughTheMailHostOfTheSettings()
        {
            // Port 0 lets the system pick a free port, read back below from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                var guidUser = CContextSetup.NewGuid();
                CContext.Database.Save(new CContact() { Guid = guidUser, IsUser = true, Emails = new List<CContactInfo>() { new CContactInfo() { Value = "user@tws.test" } } });
                // The mail host and port are the user's own parameters, so the parameter lookup
                // routes the mail to the loopback server.
                CContext.Database.Save(new CParameter() { Name = "SmtpServer", Value = IPAddress.Loopback.ToString(), OwnerGuid = guidUser });
                CContext.Database.Save(new CParameter() { Name = "SmtpPort", Value = port.ToString(), OwnerGuid = guidUser });

                string received = null;
                // The server runs on its own thread while the controller sends from this one.
                var server = new Thread(() => received = receiveOneMail(listener));
                server.Start();

                CContext.Controllers.Actions.SendEmailForNoAnswerCall(guidUser, null, "Ada Lovelace", "0145678901", new DateTime(2024, 5, 6, 7, 8, 9));

                Assert.True(server.Join(10000));
                // The recipient appears in angle brackets, as in the SMTP envelope, and the caller
                // appears as a name followed by the number in parentheses.
                Assert.Contains("<user@tws.test>", received);
                Assert.Contains("Ada Lovelace (0145678901)", received);
            }
            finally
            {
                // Stopping the listener in finally frees the port even when an assertion fails.
                listener.Stop();
            }
        }

        [Fact]
        public void Actions_NoAnswerMail_WithoutMailHostOrAddress_IsNotSent()
        {
            var guidUser = CContextSetup.NewGuid();
            CContext.Database.Save(new CContact() { Guid = guidUser, IsUser = true, Emails = new List<CContactInfo>() { new CContactInfo() { Value = "user@tws.test" } } });

            // no SmtpServer for this user and an unknown user: nothing to send, no error
            CContext.Controllers.Actions.SendEmailForNoAnswerCall(guidUser, null, "Ada", "0145678901", DateTime.Now);
            // Passing means neither call throws; nothing else is checked.
            CContext.Controllers.Actions.SendEmailForNoAnswerCall(CContextSetup.NewGuid(), null, "Ada", "0145678901", DateTime.Now);
        }
        #endregion
    }
}

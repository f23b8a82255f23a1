/*
 * Checks how updateSpeakerInfo and updateQueueSpeakerInfo resolve the other party of a call, held
 * in slot 0 of m_Users by CCallSetup.Ringing. The number is matched against the domain's stored
 * contacts, and a party that matches none gets a new person. A red-listed or anonymous number is
 * masked. Each test first adjusts that slot or the connection, then resolves and reads the slot
 * back.
 */
using System.Linq;
using DorsaLix;
using Telvirex.TWS.GenericClass;
using TWS_Constants;
using Xunit;

namespace TWS.Tests.TelvirexTWSGenericClass
{
    /// <summary>
    /// The party of a ringing call resolved against the contacts of the domain (updateSpeakerInfo).
    /// </summary>
    [Collection("CContext")]
    public class CCallerIdentificationTests
    {
        private readonly string _domain = CCallSetup.NewGuid();
        private readonly string _user = CCallSetup.NewGuid();

        public CCallerIdentificationTests()
        {
            CCallSetup.Init();
        }

        [Fact]
        public void KnownNumber_GivesTheStoredContact()
        {
            CContact anna = CCallSetup.StoreContact(_domain, "Anna", "Berg", "0611111111");
            CGenericConnection conn = CCallSetup.Ringing(_domain, _user, EConnectionDirection.ConnectionDirectionIncoming, "0611111111");

            CGenericConnection.updateSpeakerInfo(conn);

            CGenericUser caller = conn.m_Users[0];
            Assert.Equal(anna.PersonGuid, caller.PersonGuid);
            // The shown name is the contact's first name and last name, separated by a space.
            Assert.Equal("Anna Berg", caller.m_UserInfoName);
            Assert.Equal("0611111111", caller.m_publicUserNumber);
            // A resolved party is marked as needing no further update.
            Assert.False(caller.m_needUpdate);
            // the resolved party is also the speaker of the call log
            CSpeaker speaker = Assert.Single(conn.m_speakers);
            Assert.Equal(anna.PersonGuid, speaker.PersonGuid);
            // The resolved party is expected as the single speaker of the call log, with cause
            // PreCallWaiting.
            Assert.Equal(ESpeakerCause.PreCallWaiting, speaker.Cause);
        }

        [Fact]
        public void UnknownNumber_GetsANewPersonNamedAfterThePbxName()
        {
            CGenericConnection conn = CCallSetup.Ringing(_domain, _user, EConnectionDirection.ConnectionDirectionIncoming, "0622222222");
            // With no contact for this number, the PBX name is the only name available.
            conn.m_Users[0].m_PbxName = "RECEPTION";

            CGenericConnection.updateSpeakerInfo(conn);

            CGenericUser caller = conn.m_Users[0];
            // A new person GUID is expected even though no contact was stored.
            Assert.False(string.IsNullOrEmpty(caller.PersonGuid));
            Assert.Equal("RECEPTION", caller.m_UserInfoName);
            Assert.Equal("0622222222", caller.m_publicUserNumber);
            Assert.Equal("0622222222", caller.Phones.Single().Value);
        }

        [Fact]
        public void RedListedNumber_IsHidden()
        {
            CGenericConnection conn = CCallSetup.Ringing(_domain, _user, EConnectionDirection.ConnectionDirectionIncoming, "0633333333");
            conn.m_Users[0].m_IsRedList = true;

            CGenericConnection.updateSpeakerInfo(conn);

            CGenericUser caller = conn.m_Users[0];
            Assert.Equal("*", caller.m_publicUserNumber);
            // Red listing marks the phone with Y and masks its value as well as the public number.
            Assert.Equal("Y", caller.Phones.Single().RedList);
            Assert.Equal("*", caller.Phones.Single().Value);
        }

        [Fact]
        public void QueueCallWhoseFirstPartyLeft_StillResolvesTheRedirectingParty()
        {
            CContact carl = CCallSetup.StoreContact(_domain, "Carl", "Dahl", "0655555555");
            CGenericConnection conn = CCallSetup.Ringing(_domain, _user, EConnectionDirection.ConnectionDirectionIncoming, "0611111111");
            // Setting a queue GUID and a last redirected user, then clearing slot 0, models a
            // queue call whose first party has left.
            conn.m_queueGuid = CCallSetup.NewGuid();
            conn.genericLastRedirectedUser = new CGenericUser(_domain, EConnectionDirection.ConnectionDirectionIncoming, "0655555555");
            conn.setSpeakerNull(0);

            CGenericConnection.updateQueueSpeakerInfo(conn);

            // Carl is found through the redirected user's number, 0655555555, even though slot 0
            // is empty.
            Assert.Equal(carl.PersonGuid, conn.genericLastRedirectedUser.PersonGuid);
            Assert.False(conn.genericLastRedirectedUser.m_needUpdate);
        }

        [Fact]
        public void AnonymousCaller_IsShownAsStars_AndItsOutgoingCallIsNotLogged()
        {
            // A null number stands for an anonymous party.
            CGenericConnection conn = CCallSetup.Ringing(_domain, _user, EConnectionDirection.ConnectionDirectionOutgoing, null);

            CGenericConnection.updateSpeakerInfo(conn);

            CGenericUser caller = conn.m_Users[0];
            Assert.Equal("*", caller.m_publicUserNumber);
            Assert.Equal("****", caller.Lastname);
            Assert.Equal("*", caller.m_UserInfoName);

            CGenericConnection.save(conn, false);
            // The test expects no document to be stored at all for this outgoing anonymous call.
            Assert.Null(CCallSetup.Document(conn));
        }
    }
}

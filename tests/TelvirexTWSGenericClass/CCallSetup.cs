using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorsaLix;
using Telvirex.TWS.GenericClass;
using TWS_Constants;
using TWS_Context;

namespace TWS.Tests.TelvirexTWSGenericClass
{
    /// <summary>
    /// Calls as a PBX plug-in raises them, on the in-process store that the CContext tests use.
    /// </summary>
    internal static class CCallSetup
    {
        private static bool _done = false;

        /// <summary>
        /// As a host sets CContext (the same settings as the CContext tests).
        /// </summary>
        public static void Init()
        {
            lock (typeof(CCallSetup))
            {
                if (_done)
                {
                    return;
                }
                CContext.DatabaseConnectionString = "mongodb://localhost/tws_tests";
                CContext.Factory = new TWS_Context.Controllers.CServerFactory();
                _done = true;
            }
        }

        public static string NewGuid()
        {
            return Guid.NewGuid().ToString();
        }

        public static CContact StoreContact(string domainGuid, string firstname, string lastname, string number)
        {
            CContact contact = new CContact();
            contact.Guid = NewGuid();
            contact.PersonGuid = NewGuid();
            contact.DomainGuid = domainGuid;
            contact.Firstname = firstname;
            contact.Lastname = lastname;
            contact.Phones = new List<CContactInfo>() { new CContactInfo() { Type = EContactInfoType.ContactInfoPhoneWork, Value = number, RawValue = number } };
            CContext.Database.Save(contact);
            return contact;
        }

        public static void StoreParameter(string name, string value, string ownerGuid)
        {
            CContext.Database.Save(new CParameter() { Name = name, Value = value, OwnerGuid = ownerGuid });
        }

        /// <summary>
        /// A connection of the user's device ringing with the given party, added to a connection
        /// list under its connection id as a plug-in does.
        /// </summary>
        public static CGenericConnection Ringing(string domainGuid, string userGuid, EConnectionDirection direction, string number)
        {
            CGenericConnection conn = new CGenericonnectionList().Add(domainGuid, userGuid, "conn-" + NewGuid());
            conn.m_deviceNumber = "201";
            conn.m_connectionDirection = direction;
            conn.setSpeaker(0, domainGuid, direction, number);
            conn.m_currentState = EConnectionState.CallStateAlerting;
            return conn;
        }

        /// <summary>
        /// The call times are stamped with DateTime.Now: each step of a call happens a little later.
        /// </summary>
        public static void Later()
        {
            Thread.Sleep(20);
        }

        public static CDocument Document(CGenericConnection conn)
        {
            return CContext.Database.Queryable<CDocument>().Where(d => d.Guid == conn.m_callLogId).FirstOrDefault();
        }

        public static List<CCallHistory> History(string userGuid)
        {
            return CContext.Database.Queryable<CCallHistory>().Where(h => h.UserGuid == userGuid).ToList();
        }

        /// <summary>
        /// A call the user's device rang for, saved at ringing and at its end, answered or not.
        /// </summary>
        public static CGenericConnection Call(string domainGuid, string userGuid, EConnectionDirection direction, string number, bool answered)
        {
            CGenericConnection conn = Ringing(domainGuid, userGuid, direction, number);
            CGenericConnection.updateSpeakerInfo(conn);
            CGenericConnection.save(conn, false);
            Later();
            if (answered)
            {
                conn.m_currentState = EConnectionState.CallStateEstablished;
                Later();
            }
            conn.m_currentState = EConnectionState.ConnectionCleared;
            CGenericConnection.save(conn, false);
            return conn;
        }
    }
}

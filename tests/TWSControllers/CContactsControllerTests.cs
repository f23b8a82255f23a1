/*
 * Drives the client-side contacts controller against a session whose server replies come from a
 * scripted delegate. It then checks the calls the controller made through the session's recorded
 * arguments and call counts. The session helper loads the user's lists once, so list-load counts
 * in the tests start at one. The editing test checks that EditingContact is a separate copy of the
 * selected contact.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaLix;
using TWS_Constants;
using TWS_ContextPO;
using TWS_Controllers.TWS_ContactsController;
using TWS_Models;
using TWS_Models.Contact;
using TWS_Models.ViewModels.TabControl;
using TWS.Tests.TWSModels;
using Xunit;

namespace TWS.Tests.TWSControllers
{
    /// <summary>
    /// The list manager and the contact editor. (Contacts read from the server become CContactExt
    /// through constructors that need PresentationCore: the sessions here have lists only.)
    /// </summary>
    [Collection("TWS_Controllers")]
    public class CContactsControllerTests
    {
        /// <summary>
        /// Cast to the V4 controller, whose list and editing members the tests use.
        /// </summary>
        private static CContactsControllerV4 contacts
        {
            get { return (CContactsControllerV4)CContextPO.Controllers.ContactsController; }
        }

        /// <summary>
        /// A session whose user has the list L1; a created list is L2.
        /// </summary>
        private static CSession session()
        {
            CSolrirenResources.Ensure();
            CSession session = new CSession();
            // Only these two server calls return data; every other call, including updates and
            // deletes, gets null.
            session.User.Reply = (name, args) =>
                name == "TWS_GetMyContactsLists" ? new[] { new CContactsList { Guid = "L1", Name = "Mine", OwnerGuid = CSession.UserGuid } }
                : name == "TWS_CreateContactsList" ? new CContactsList { Guid = "L2", Name = ((CContactsList)args[1]).Name, OwnerGuid = ((CContactsList)args[1]).OwnerGuid }
                : (object)null;
            // Showing the list view loads the lists, which is the first TWS_GetMyContactsLists
            // call.
            contacts.Command_ShowMyContactsList.Execute(null);
            return session;
        }

        [Fact]
        public void AddPublicList_MakesAListOfTheUserReferringToIt_DeleteList_TakesAListAndItsTabAway_BothReload()
        {
            CSession user = session();
            CContactsListBindable publicList = new CContactsListBindable { Guid = "P1", Name = "Suppliers", OwnerGuid = "U2", PublicIdentifier = "P1", OwnerLastname = "Berg", OwnerFirstname = "Anna" };

            contacts.AddPublicContactsList(publicList);

            // Index 1 holds the list itself; index 0 holds the session token, as the delete
            // arguments show.
            CContactsList created = (CContactsList)user.User.Args("TWS_CreateContactsList")[1];
            Assert.Equal(new[] { "Suppliers", CSession.UserGuid }, new[] { created.Name, created.OwnerGuid });
            // After creating L2, the controller updates it to refer to the public list. The
            // identifier and owner names come from P1, while the name and owner stay the user's.
            CContactsList updated = (CContactsList)user.User.Args("TWS_UpdateContactsList")[1];
            Assert.Equal(new[] { "L2", "Suppliers", CSession.UserGuid, "P1", "Berg", "Anna" },
                new[] { updated.Guid, updated.Name, updated.OwnerGuid, updated.PublicIdentifier, updated.OwnerLastname, updated.OwnerFirstname });
            // Two loads: one from session() and one after adding.
            Assert.Equal(2, user.User.Count("TWS_GetMyContactsLists"));

            CTabControl tab = new CTabControl() { ListGuid = "L1", Type = CEnum.ETabType.contact, CanDeleted = true };
            // A tab for L1 is registered, so deleting the list must also remove the tab from
            // TabsView.
            CContextPO.Controllers.TabsController.TabsView.Add(tab);
            contacts.DeleteContactsList("L1");

            Assert.Equal(new object[] { "token", "L1" }, user.User.Args("TWS_DeleteContactsList"));
            Assert.DoesNotContain(tab, CContextPO.Controllers.TabsController.TabsView);
            // A third load follows the delete.
            Assert.Equal(3, user.User.Count("TWS_GetMyContactsLists"));
        }

        [Fact]
        public void Refresh_TheManagerShowsAndSelectsTheReloadedLists()
        {
            session();
            // The selection holds the instance from before the refresh.
            contacts.MySelectedListInManagerView = contacts.ManagerViewLists.Single();

            contacts.Command_Refresh.Execute(null);

            CContactsListBindable reloaded = contacts.MyLists.Single(l => l.Guid == "L1");
            Assert.Same(reloaded, contacts.ManagerViewLists.Single());
            // After the refresh, both the manager's list and its selection are the newly loaded
            // instance from MyLists, not the stale one.
            Assert.Same(reloaded, contacts.MySelectedListInManagerView);
        }

        [Fact]
        public void EditingContact_HasItsOwnPhones_AndItsStarSetsItsOwnDefaultPhone()
        {
            // A bare session is enough; only the recorded TWS_SetDefaultPhone call is checked.
            CSession user = new CSession();
            CContactExt shown = new CContactExt
            {
                PersonGuid = "P1",
                Phones = new List<CContactInfo> { new CContactInfo { Key = "1000_office", Value = "1000", Type = EContactInfoType.Phone }, new CContactInfo { Key = "2001_home", Value = "0612345678", Type = EContactInfoType.Phone } },
                PersonalInfos = new CPersonalInfos { DefaultPhone = "1000" }
            };
            contacts.SelectedContact = shown;

            CContactExt editing = contacts.EditingContact;
            editing.PhonesExt[0].Value = "1001";
            editing.Command_SetDefaultPhone.Execute(editing.PhonesExt[1]);
            contacts.CancelEditingContact();

            Assert.Equal(new object[] { "token", "P1", "0612345678" }, user.User.Args("TWS_SetDefaultPhone"));
            Assert.Equal("0612345678", editing.PersonalInfos.DefaultPhone);
            // The shown contact keeps its default 1000 and its original phone values after cancel,
            // so the phone edit and the star touched only the copy.
            Assert.Equal("1000", shown.PersonalInfos.DefaultPhone);
            Assert.Equal(new[] { "1000", "0612345678" }, shown.PhonesExt.Select(p => p.Value));
        }
    }
}

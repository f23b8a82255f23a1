/*
 * Exercises the tabs controller on a fresh session. The cases save tabs as a user parameter, react
 * to a newly created list, select tabs through the command, and delete tabs by Id. Tabs are added
 * straight to TabsView, and the effects are read from the fake user service or from the contacts
 * controller.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TWS_ContextPO;
using TWS_Models;
using TWS_Models.ViewModels.TabControl;
using Xunit;

namespace TWS.Tests.TWSControllers
{
    /// <summary>
    /// Joining the shared collection keeps these cases from running alongside others that use the
    /// same controllers.
    /// </summary>
    [Collection("TWS_Controllers")]
    public class CTabsControllerTests
    {
        [Fact]
        public void SaveTabs_StoresEachTabsListSelectionAndFilters_InTheTabsViewParameter()
        {
            CSession session = new CSession();
            CTabControl filtered = new CTabControl() { ListGuid = "L2", Type = CEnum.ETabType.contact };
            // Gives this tab the filter F, which must appear in its saved segment.
            filtered.SetFilters("F");
            CContextPO.Controllers.TabsController.TabsView.Add(new CTabControl() { ListGuid = "0000", Type = CEnum.ETabType.contact, IsSelected = true });
            CContextPO.Controllers.TabsController.TabsView.Add(filtered);
            // A search tab with an empty ListGuid, to show that it still gets a segment.
            CContextPO.Controllers.TabsController.TabsView.Add(new CTabControl() { ListGuid = "", Type = CEnum.ETabType.search });

            CContextPO.Controllers.TabsController.SaveTabs();

            // Last() takes the most recent parameter sent, in case a save sends more than one.
            global::DorsaLix.CMiniParameter saved = session.SavedParameters().Last();
            Assert.Equal("TabsView", saved.Name);
            Assert.Equal("TWS-SMT", saved.Application);
            // There are three segments, each ending in ';', one per tab in order: the selected
            // tab's ListGuid followed by true, the filtered tab's ListGuid and its filter, and for
            // the search tab a bare '_'.
            Assert.Equal("0000true_;L2_F;_;", saved.Value);
        }

        [Fact]
        public void CreatingAList_LetsATabBeAddedForIt()
        {
            CSession session = new CSession();
            // Every other operation gets null, so only the list creation returns a list, with guid
            // L2.
            session.User.Reply = (name, args) => name == "TWS_CreateContactsList" ? new global::DorsaLix.CContactsList { Guid = "L2" } : null;
            List<string> changed = new List<string>();
            ((INotifyPropertyChanged)CContextPO.Controllers.TabsController).PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            CContextPO.Controllers.ContactsController.CreateContactsList("new", 1, false);

            // The tabs controller is expected to announce CanAddTab once the list is created, not
            // only to have it set to true.
            Assert.Contains("CanAddTab", changed);
            Assert.True(CContextPO.Controllers.TabsController.CanAddTab);
        }

        [Fact]
        public void SelectTab_SelectsTheTabAndItsListFilterAtOnce_SoQuickSelectionsApplyInOrder()
        {
            new CSession();
            CTabControl all = new CTabControl() { ListGuid = "0000", Type = CEnum.ETabType.contact, IsVisible = true };
            CTabControl other = new CTabControl() { ListGuid = "L2", Type = CEnum.ETabType.contact, IsVisible = true };
            CContextPO.Controllers.TabsController.TabsView.Add(all);
            CContextPO.Controllers.TabsController.TabsView.Add(other);

            // Twenty selections alternate between the two tabs with no wait between them, starting
            // with other when i is even.
            for (int i = 0; i < 20; i++)
            {
                CTabControl tab = i % 2 == 0 ? other : all;
                CContextPO.Controllers.TabsController.Command_SelectTab.Execute(tab);

                Assert.Same(tab, CContextPO.Controllers.TabsController.SelectedTab);
                // After each command exactly one tab is selected, the one just picked.
                Assert.Equal(new[] { tab }, CContextPO.Controllers.TabsController.TabsView.Where(t => t.IsSelected));
                // The contacts filter has already moved to the tab's list by the time Execute
                // returns.
                Assert.Equal(tab.ListGuid, CContextPO.Controllers.ContactsController.ListGuidFilter);
            }
        }

        [Fact]
        public void DeleteTab_RemovesADeletableTab_ButNotAnOtherOne()
        {
            new CSession();
            CTabControl deletable = new CTabControl() { ListGuid = "L2", Type = CEnum.ETabType.contact, CanDeleted = true };
            CTabControl kept = new CTabControl() { ListGuid = "L3", Type = CEnum.ETabType.contact, CanDeleted = false };
            CContextPO.Controllers.TabsController.TabsView.Add(deletable);
            CContextPO.Controllers.TabsController.TabsView.Add(kept);

            // Deletion goes by Id; the second call targets a tab whose CanDeleted is false.
            CContextPO.Controllers.TabsController.Command_DeleteTab.Execute(deletable.Id);
            CContextPO.Controllers.TabsController.Command_DeleteTab.Execute(kept.Id);

            Assert.Equal(new[] { kept }, CContextPO.Controllers.TabsController.TabsView);
        }
    }
}

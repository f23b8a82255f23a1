/*
 * Contract for the contact manager's tab strip: an observable list of CTabControl with one
 * selected tab, commands the view binds to, and methods to add, update, save and load tabs.
 */
using System.Collections.ObjectModel;
using TWS_Models;
using TWS_Models.Utils;
using TWS_Models.ViewModels.RelationsCalls;
using TWS_Models.ViewModels.TabControl;

namespace TWS_Interface.Controllers
{
    /// <summary>
    /// Tab strip of the contact manager.
    /// </summary>
    public interface ITabsController
    {
        ObservableCollection<CTabControl> TabsView { get; set; }
        CTabControl SelectedTab { get; set; }
        bool CanAddTab { get; set; }

        /// <summary>
        /// Each command is typed by its parameter: a string, a bool?, a CDisplayRelationsCalls or
        /// the CTabControl itself.
        /// </summary>
        DelegateCommand<string> Command_DeleteTab { get; }
        DelegateCommand<bool?> Command_SearchResult { get; }
        DelegateCommand<CDisplayRelationsCalls> Command_RelationsCallsView { get; }
        DelegateCommand<CTabControl> Command_SelectTab { get; }

        void AddTab(CEnum.ETabType type);
        void UpdateTab(CTabControl tab);
        void SaveTabs();
        void LoadTabs();
        void RefreshSelectedTabContacts();
        void RefreshTabsView();
    }
}

/*
 * Contract for the search controller: results are exposed in the observable SearchResult contact
 * list, and feedback goes to the ISearchBarView passed to SetView.
 */
using System.Collections.ObjectModel;
using Telvirex.TWS.GenericClass;
using TWS_Interface.Views.Search;
using TWS_Models.Contact;

namespace TWS_Interface.Controllers
{
    /// <summary>
    /// Directory search from the search bar.
    /// </summary>
    public interface ISearchController
    {
        ObservableCollection<CContactExt> SearchResult { get; }

        void SetView(ISearchBarView view);
        void Search(string text);
        void SetCanTransfert(CGenericUser[] users);
    }
}

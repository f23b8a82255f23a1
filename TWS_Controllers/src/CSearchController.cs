using System;
using System.Collections.ObjectModel;
using DorsaLix;
using Telvirex.TWS.GenericClass;
using TWS_Interface.Controllers;
using TWS_Interface.Views.Search;
using TWS_Logger;
using TWS_Models;
using TWS_Models.Contact;
using TWS_Models.WebManager;

namespace TWS_Controllers
{
    /// <summary>
    /// Searches the directory web service for the text typed in the search bar. The results fill
    /// SearchResult in place, since the search tab keeps that collection.
    /// </summary>
    public class CSearchController : ISearchController
    {
        #region Variables

        private ISearchBarView _view;

        private ObservableCollection<CContactExt> _searchResult = new ObservableCollection<CContactExt>();

        #endregion

        #region Properties

        public ObservableCollection<CContactExt> SearchResult
        {
            get { return _searchResult; }
        }

        #endregion

        public CSearchController()
        {
        }

        #region ISearchController

        public void SetView(ISearchBarView view)
        {
            _view = view;
        }

        /// <summary>
        /// An empty text only clears the results. Otherwise the view is told the number of contacts
        /// found, with isResult true when there is at least one.
        /// </summary>
        public void Search(string text)
        {
            try
            {
                SearchResult.Clear();
                if (string.IsNullOrWhiteSpace(text))
                {
                    return;
                }

                CContact[] contacts = CWebServicesManager.Instance.Directory.Client.TWS_SearchContacts(CDataUtils.Token, text);
                if (contacts != null)
                {
                    foreach (CContact contact in contacts)
                    {
                        if (contact != null)
                        {
                            SearchResult.Add(new CContactExt(contact) { IsSearchContact = true });
                        }
                    }
                }

                if (_view != null)
                {
                    _view.DisplaySearchInfo(SearchResult.Count.ToString(), SearchResult.Count > 0);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// null switches transfer off on every result; otherwise a result can take the call when it
        /// is not the other party of the call.
        /// </summary>
        public void SetCanTransfert(CGenericUser[] users)
        {
            try
            {
                foreach (CContactExt contactExt in SearchResult)
                {
                    contactExt.CanTransfertCall = users != null && CDataUtils.SetCanTransfert(users, contactExt);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        #endregion
    }
}

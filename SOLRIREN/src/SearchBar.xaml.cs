/*
 * Drives the search box of the main screen. Typing starts a 600 ms debounce timer whose tick sends
 * the text to the search controller, and each key also passes the text to the contacts controller.
 * Text made only of dialling characters is called on Enter or the call button, and calls dropped
 * on the bar are diverted or transferred to it. DisplaySearchInfo, the view callback, records
 * whether results exist and swaps the search and clear icons. SearchTextEmpty resets the box,
 * icons and pending search and tells the tabs controller no results are shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TWS_Interface.Views.Search;
using TWS_ContextPO;
using TWS_Logger;
using System.Windows.Threading;
using TWS_Constants;
using TWS_Interface.Views;
using System.Text.RegularExpressions;
using TWS_Interface;
using WPFLocalizeExtension.Engine;

namespace SOLRIREN
{
    public partial class SearchBar : UserControl, ISearchBarView
    {
        /// <summary>
        /// Debounce timer; its Tag carries the text to search, set by timeSpanSearch.
        /// </summary>
        private DispatcherTimer tempoSearch;

        public static SearchBar Instance;

        /// <summary>
        /// Forwards a result flag to the tabs controller: null when DisplaySearchInfo reports
        /// results, false on clearing, or the stored flag on Enter.
        /// </summary>
        private void OnResultEvent(Boolean? isResult)
        {
            CContextPO.Controllers.TabsController.Command_SearchResult.Execute(isResult);
        }

        /// <summary>
        /// Last non-null flag from DisplaySearchInfo; Enter on non-numeric text sends it again.
        /// </summary>
        private Boolean? isResultDisplayed = false;

        public SearchBar()
        {
            try
            {
                InitializeComponent();
                CContextPO.Controllers.Search.SetView(this);

                tempoSearch = new DispatcherTimer();
                // 600 ms after the last keystroke; typing "dup" quickly restarts the timer on each
                // key and only "dup" is searched.
                tempoSearch.Interval = new TimeSpan(0, 0, 0, 0, 600);
                tempoSearch.Tick += new EventHandler(tempoSearch_Tick);

                Instance = this;
            }
            catch { }
        }

        void tempoSearch_Tick(object sender, EventArgs e)
        {
            try
            {
                tempoSearch.Stop();
                CContextPO.Controllers.Search.Search(((DispatcherTimer)sender).Tag.ToString());
                // Empty text still goes to Search, and false is also sent so the result view
                // closes.
                if (String.IsNullOrEmpty(((DispatcherTimer)sender).Tag.ToString()))
                {
                    OnResultEvent(false);
                }
            }
            catch { }
        }

        private void ButtonCall_Click(object sender, RoutedEventArgs e)
        {
            // Dialable text means at least two characters, all digits, spaces or + * # ( ) [ ] .
            // -; "+33 12" passes, "12a" does not.
            if (searchBox.Text.Length > 1 && Regex.IsMatch(searchBox.Text, "^[0-9\\+\\*\\#\\(\\)\\[\\]\\.\\- ]+$"))
            {
                CContextPO.Controllers.CTIController.MakeCallByDefaultDevice(searchBox.Text, CContextPO.Controllers.PreferenceController.IsOverrideRule);
            }
        }

        private void searchBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (searchBox.Text != "")
                {
                    Boolean numero = Regex.IsMatch(searchBox.Text, "^[0-9\\+\\*\\#\\(\\)\\[\\]\\.\\- ]+$");
                    // Enter never starts a search: numeric text dials, and any other text re-sends
                    // the last result flag; the return skips the debounce and the contact filter.
                    if (e.Key == Key.Return)
                    {
                        if (numero)
                        {
                            CContextPO.Controllers.CTIController.MakeCallByDefaultDevice(searchBox.Text, CContextPO.Controllers.PreferenceController.IsOverrideRule);
                        }
                        else
                        {
                            OnResultEvent(isResultDisplayed);
                        }

                        return;
                    }

                    // The contact filter runs on every key while the full search waits for the
                    // debounce.
                    timeSpanSearch(searchBox.Text);
                    if (CContextPO.Controllers.ContactsController != null)
                    {
                        CContextPO.Controllers.ContactsController.SearchContacts(searchBox.Text);
                    }
                }
                else
                {
                    // Key up on an empty box, such as after deleting the last character, does a
                    // full reset.
                    SearchTextEmpty();
                }
            }
            catch (Exception ex) { CLogger.Error("SearchBar - searchBox_KeyUp : " + ex.Message); }
        }

        private void timeSpanSearch(String searchText)
        {
            try
            {
                // Stop before Start restarts the interval from now.
                if (tempoSearch.IsEnabled)
                {
                    tempoSearch.Stop();
                }
                tempoSearch.Tag = searchText;
                tempoSearch.Start();
            }
            catch { }
        }

        private void searchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the box while an info message shows also wipes the previous search text.
            if (!String.IsNullOrEmpty(searchBarInfo.Text))
            {
                SearchTextEmpty();
            }
        }

        public void DisplaySearchInfo(string infoResult, Boolean? isResult)
        {
            // A null flag leaves the stored value unchanged.
            if (isResult != null)
            {
                isResultDisplayed = isResult;
            }

            if (isResult == true)
            {
                OnResultEvent(null);
                consultSearch.Visibility = Visibility.Visible;
            }

            // Info text is shown only while the box holds text, and the search icon turns into the
            // clear button at the same moment.
            if (String.IsNullOrEmpty(searchBox.Text))
            {
                searchBarInfo.Text = "";
            }
            else
            {
                changeSearchImage();
                searchBarInfo.Text = infoResult;
            }

        }

        private void changeSearchImage()
        {
            // Swaps only once: after that the search image is hidden, so later calls do nothing
            // until SearchTextEmpty shows it again.
            if (searchImage.IsVisible == true)
            {
                searchImage.Visibility = Visibility.Hidden;
                deleteSearchText.Visibility = Visibility.Visible;
            }
        }

        private void deleteSearchText_Click(object sender, RoutedEventArgs e)
        {
            SearchTextEmpty();
        }

        public void SearchTextEmpty()
        {
            try
            {
                // A search still waiting on the timer is dropped with the text.
                tempoSearch.Stop();
                searchBarInfo.Text = "";
                searchBox.Text = "";
                searchImage.Visibility = Visibility.Visible;
                deleteSearchText.Visibility = Visibility.Hidden;
                consultSearch.Visibility = Visibility.Hidden;
                // The box is already empty here, so contacts are filtered with empty text.
                CContextPO.Controllers.ContactsController.SearchContacts(searchBox.Text);
                OnResultEvent(false);
            }
            catch (Exception ex) { CLogger.Error("SearchBar - SearchTextEmpty() : " + ex.Message); }
        }

        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Same dialable rule as calling. A held call is diverted from its device to the
                // typed number, any other state gets a single-step transfer, and the box is
                // cleared only when the call data was read.
                if (searchBox.Text.Length > 1 && Regex.IsMatch(searchBox.Text, "^[0-9\\+\\*\\#\\(\\)\\[\\]\\.\\- ]+$"))
                {
                    if (e.Data.GetDataPresent("TWS_Models.CCallEventBinding"))
                    {
                        TWS_Models.ICallBinding data = (TWS_Models.ICallBinding)e.Data.GetData("TWS_Models.CCallEventBinding");
                        if (data != null)
                        {
                            if (data.m_currentState == EConnectionState.CallStateHeld)
                            {
                                CContextPO.Controllers.CTIController.DivertCall(data.m_connectionId, data.m_deviceNumber, searchBox.Text);
                            }
                            else
                            {
                                CContextPO.Controllers.CTIController.SingleStepTransfert(searchBox.Text, data.m_connectionId);
                            }
                            SearchTextEmpty();
                        }
                    }
                    else if (e.Data.GetDataPresent("TWS_Models.CCallQueueEventBinding"))
                    {
                        // Queue calls take the same path under their own data format name.
                        TWS_Models.ICallBinding data = (TWS_Models.ICallBinding)e.Data.GetData("TWS_Models.CCallQueueEventBinding");
                        if (data != null)
                        {
                            if (data.m_currentState == EConnectionState.CallStateHeld)
                            {
                                CContextPO.Controllers.CTIController.DivertCall(data.m_connectionId, data.m_deviceNumber, searchBox.Text);
                            }
                            else
                            {
                                CContextPO.Controllers.CTIController.SingleStepTransfert(searchBox.Text, data.m_connectionId);
                            }
                            SearchTextEmpty();
                        }
                    }
                }
            }
            catch (Exception ex) { CLogger.Error(ex); }
        }
    }
}

/*
 * A WPF control that edits the contact held in the contacts controller's EditingContact. It lets
 * the user manage the contact lists the contact belongs to, its phone and e-mail lines and its
 * default phone, then save or cancel. Each change to ContactsListsGuids is followed by
 * UpdateContactsListsOfEditingContact. The control's height grows or shrinks by 34 per shown line
 * through addLigne and removeLigne. Save and cancel both end in close, which shuts whichever host
 * instances exist and refreshes the controller. Most handlers catch exceptions and log them
 * through CLogger instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using TWS_ContextPO;
using TWS_Logger;
using TWS_Models.Contact;
using TWS_Constants;
using Microsoft.Win32;
using System.Windows.Input;
using WPFLocalizeExtension.Engine;
using DorsaLix;
using TWS_Models;
using System.Windows.Media.TextFormatting;

namespace SOLRIREN.Contacts
{
    /// <summary>
    /// Logique d'interaction pour CreateAndEditContact.xaml
    /// </summary>
    public partial class CreateAndEditContact : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Timer that hides txtContactAlreadyInAllList; it is created once here, started by
        /// showTxtContactAlreadyInLists and stopped on its first tick, so it fires once per
        /// showing.
        /// </summary>
        private DispatcherTimer _dt;
        public CreateAndEditContact()
        {
            try
            {                
                InitializeComponent();

                // The two combo boxes take the controller's two list collections as DataContext
                // once, at construction.
                cbContactsList.DataContext = CContextPO.Controllers.ContactsController.ListWithEditingContact;
                cbxAddContactsLists.DataContext = CContextPO.Controllers.ContactsController.ListWithoutEditingContact;

                _dt = new DispatcherTimer();
                // TimeSpan(days, hours, minutes, seconds), so the notice stays for 2 seconds.
                _dt.Interval = new TimeSpan(0, 0, 0, 2);
                _dt.Tick += new EventHandler(_dt_Tick);                
            }
            catch (Exception exception)
            {
                CLogger.Error(exception);  
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The boxes show the contact being created or edited; the controller sets it once
                // the control is built (ContactsListManager.CreateContact), so it is read here.
                this.DataContext = CContextPO.Controllers.ContactsController.EditingContact;

                // List collections are refreshed before sizing so the rows match the contact's
                // current list memberships.
                CContextPO.Controllers.ContactsController.UpdateContactsListsOfEditingContact();
                // Height is reset to 470 before growing, so reloading does not stack sizes.
                // Example with 2 lists, 1 phone and 0 e-mails: 470 + 68 = 538, then 572, then
                // unchanged, provided the result panel is at least 626 high.
                this.Height = 470;

                this.addLigne(CContextPO.Controllers.ContactsController.EditingContact.PersonalInfos.ContactsListsGuids.Count);
                this.addLigne(CContextPO.Controllers.ContactsController.EditingContact.PhonesExt.Count);
                this.addLigne(CContextPO.Controllers.ContactsController.EditingContact.EmailsExt.Count);
                
                // An empty PersonGuid marks a contact not yet saved, giving the "CreateContact"
                // title; otherwise "EditContact". Both come from the SOLRIREN "resources"
                // dictionary in the current culture.
                if (string.IsNullOrEmpty(CContextPO.Controllers.ContactsController.EditingContact.PersonGuid))
                {
                    this.title.Text = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "CreateContact", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                }
                else
                {
                    this.title.Text = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "EditContact", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                }
            }
            catch (Exception exception)
            {
                CLogger.Error(exception);  
            }
        }


        private void cbxAddContactsLists_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reacting only while the drop-down is open keeps the SelectedIndex = 0 set in
            // buttonAddContactInList_Click from adding the first list on its own.
            if ((e.Source as ComboBox).IsDropDownOpen == true)
            {                
                if ((sender as ComboBox).SelectedItem != null)
                {
                    CContactsListBindable contactListBindable = (sender as ComboBox).SelectedItem as CContactsListBindable;
                    this.addContactInList(contactListBindable);
                }
            }
        }

        /// <summary>
        /// Adds the contact to one list, ignoring a list it already has, then grows by one line
        /// only if the contact can still join another list after the update.
        /// </summary>
        private void addContactInList(CContactsListBindable contactsList)
        {
            try
            {
                this.hideCbxAddcontactInList();

                if (!CContextPO.Controllers.ContactsController.EditingContact.PersonalInfos.ContactsListsGuids.Contains(contactsList.Guid))
                {
                    CContextPO.Controllers.ContactsController.EditingContact.PersonalInfos.ContactsListsGuids.Add(contactsList.Guid);                                        
                }

                CContextPO.Controllers.ContactsController.UpdateContactsListsOfEditingContact();

                if (CContextPO.Controllers.ContactsController.CanAddEditingContactInAList)
                {
                    this.addLigne(1);
                }
            }
            catch (Exception exception)
            {
                CLogger.Error(exception);  
            }
        }

        private void deleteCbxAddContactInList_Click(object sender, RoutedEventArgs e)
        {
            this.hideCbxAddcontactInList();
        }

        private void hideCbxAddcontactInList()
        {
            try
            {
                this.cbxAddContactsLists.Visibility = Visibility.Collapsed;
                this.deleteCbxAddContactInList.Visibility = Visibility.Collapsed;
            }
            catch (Exception exception)
            {
                CLogger.Error(exception);  
            }
        }

        private void buttonDeleteContactInList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Read before the removal, because removing a list changes what
                // CanAddEditingContactInAList returns.
                bool canAddContactInLists = CContextPO.Controllers.ContactsController.CanAddEditingContactInAList;

                if (CContextPO.Controllers.ContactsController.EditingContact.PersonalInfos.ContactsListsGuids.Contains(
                    ((CContactsListBindable)(sender as Button).DataContext).Guid))
                {
                    CContextPO.Controllers.ContactsController.EditingContact.PersonalInfos.ContactsListsGuids.Remove(
                        ((CContactsListBindable)(sender as Button).DataContext).Guid);                     
                }

                CContextPO.Controllers.ContactsController.UpdateContactsListsOfEditingContact();
                
                if (canAddContactInLists)
                {
                    this.removeLigne(1);
                }
            }
            catch (Exception exception)
            {
                CLogger.Error(exception);  
            }
        }

        /// <summary>
        /// Grows by 34 per line, capped at the result panel height minus 54. Example: panel 700
        /// gives cap 646; Height 630 with n = 1 gives min(664, 646) = 646, and further calls do
        /// nothing.
        /// </summary>
        private void addLigne(int n)
        {
            if (this.Height < MainUserControl.Instance.resultPanel.ActualHeight - 54)
            {
                this.Height = Math.Min(this.Height + (34 * n), MainUserControl.Instance.resultPanel.ActualHeight - 54);
            }                              
        }

        private void removeLigne(int n)
        {
            // Shrinks only while the scroll viewer has nothing to scroll; once content overflows,
            // removed rows are absorbed by the scroll area instead of the height.
            if (this.gridScrollViewer.ScrollableHeight < 1)
            {
                this.Height = this.Height - (34 * n);
            }                                           
        }

        private void buttonAddContactInList_Click(object sender, RoutedEventArgs e)
        {
            // When the contact cannot join another list, the timed notice replaces the picker.
            if (CContextPO.Controllers.ContactsController.CanAddEditingContactInAList)
            {
                // A second click while the picker is visible leaves its current selection alone.
                if (this.cbxAddContactsLists.Visibility != Visibility.Visible)
                {
                    this.cbxAddContactsLists.Visibility = Visibility.Visible;
                    this.cbxAddContactsLists.SelectedIndex = 0;

                    this.deleteCbxAddContactInList.Visibility = Visibility.Visible;                    
                }
            }
            else
            {
                this.showTxtContactAlreadyInLists();
            }            
        }

        private void showTxtContactAlreadyInLists()
        {
            try
            {
                this.txtContactAlreadyInAllList.Visibility = Visibility.Visible;

                // Stopping before starting restarts the countdown, so repeated clicks keep the
                // notice up for two seconds after the last one.
                if (this._dt.IsEnabled)
                {
                    this._dt.Stop();
                }

                this._dt.Start();                
            }
            catch (Exception exception)
            {
                CLogger.Error(exception);  
            }
        }

        private void _dt_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopping on the first tick makes the timer one-shot.
                this._dt.Stop();

                this.txtContactAlreadyInAllList.Visibility = Visibility.Collapsed;
            }
            catch (Exception exception)
            {
                CLogger.Error(exception);  
            }
        }

        private void selectDefaultPhoneType(EDirectoryPhoneType eDirectoryPhoneType)
        {
        }

        private void unCheckedAllTogglePhone()
        {
        }

        private void TogglePhone_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleButton = (ToggleButton)sender;

            // The phone passed to Command_SetDefaultPhone carries only the toggle's Content text
            // as its Value.
            CPhoneExt phone = new CPhoneExt();
            phone.Value = toggleButton.Content.ToString();
            CContextPO.Controllers.ContactsController.EditingContact.Command_SetDefaultPhone.Execute(phone);            

            // If the event arrives with the toggle unchecked, it is checked again, so the toggle
            // stays on after the command.
            if (toggleButton.IsChecked.Equals(false))
            {
                toggleButton.IsChecked = true;
            }
            else
            {
                this.unCheckedAllTogglePhone();
            }
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CContactExt contactToSave = CContextPO.Controllers.ContactsController.EditingContact;

                // Saving needs a first name, last name or company, plus at least one phone line;
                // otherwise minInfosToSaveContact is shown and the control stays open. Only the
                // number of phone lines is checked, not their values. Example: company only, with
                // one phone line, saves.
                if (!string.IsNullOrEmpty(contactToSave.Firstname) || !string.IsNullOrEmpty(contactToSave.Lastname) || !string.IsNullOrEmpty(contactToSave.Company))
                {
                    if (contactToSave.PhonesExt != null && contactToSave.PhonesExt.Count > 0)
                    {
                        CContextPO.Controllers.ContactsController.SaveEditingContact();
                        // Closes with isCancel false so the hosts know the edit was kept.
                        this.close(false);
                    }
                    else
                    {
                        this.minInfosToSaveContact.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    this.minInfosToSaveContact.Visibility = Visibility.Visible;
                }
            }
            catch (Exception exception)
            {
                CLogger.Error(exception);  
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // The controller drops the edit before the hosts are closed with isCancel true.
            CContextPO.Controllers.ContactsController.CancelEditingContact();
            this.close(true);
        }

        private void close(bool isCancel)
        {
            // Each host is closed only if its Instance exists; the list manager's modal window is
            // always closed with true, whatever isCancel is.
            if (PopUpContactInfo.Instance != null)
            {
                PopUpContactInfo.Instance.EditContactPopUp.Close(isCancel);
            }

            if (ContactsListManager.Instance != null)
            {
                ContactsListManager.Instance.ModalWindow.Close(true);
            }

            // Refresh runs after closing in both the save and cancel paths.
            CContextPO.Controllers.ContactsController.Command_Refresh.Execute(null);
        }

        /// <summary>
        /// "+" under the phones adds an empty phone line to the edited contact, the other "+" an
        /// empty e-mail line; Save sends the lines shown.
        /// </summary>
        private void ButtonClick_AddLine(object sender, RoutedEventArgs e)
        {
            try
            {
                CContactExt contact = CContextPO.Controllers.ContactsController.EditingContact;
                // Any sender other than ButtonAddPhone adds an e-mail line.
                if (sender == this.ButtonAddPhone)
                {
                    contact.AddPhone(string.Empty, null);
                    // Items.Refresh rebuilds the item views from the collection so the new line
                    // appears.
                    this.itemsPhones.Items.Refresh();
                }
                else
                {
                    contact.EmailsExt.Add(new CContactInfo() { Value = string.Empty });
                    this.itemsEmails.Items.Refresh();
                }
                this.addLigne(1);
            }
            catch (Exception exception)
            {
                CLogger.Error(exception);
            }
        }

        /// <summary>
        /// "-" takes its own line, a phone or an e-mail, out of the edited contact.
        /// </summary>
        private void ButtonClick_RemoveLine(object sender, RoutedEventArgs e)
        {
            try
            {
                CContactExt contact = CContextPO.Controllers.ContactsController.EditingContact;
                // The row button's DataContext is its own line; a CPhoneExt is taken from
                // PhonesExt, any other CContactInfo from EmailsExt.
                CContactInfo line = (CContactInfo)((Button)sender).DataContext;
                if (line is CPhoneExt)
                {
                    contact.PhonesExt.Remove((CPhoneExt)line);
                    this.itemsPhones.Items.Refresh();
                }
                else
                {
                    contact.EmailsExt.Remove(line);
                    this.itemsEmails.Items.Refresh();
                }
                // Shrinks by one line under the same scroll rule as removing a list.
                this.removeLigne(1);
            }
            catch (Exception exception)
            {
                CLogger.Error(exception);
            }
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {            
                // Clicking a list's text is a second way to pick a list, besides selecting it in
                // the open drop-down.
                this.hideCbxAddcontactInList();

                // A row without a DataContext is ignored; the picker is still hidden.
                if ((sender as TextBlock).DataContext != null)
                {
                    CContactsListBindable contactListBindable = (sender as TextBlock).DataContext as CContactsListBindable;
                    this.addContactInList(contactListBindable);
                }
            }
            catch (Exception exception)
            {
                CLogger.Error(exception);  
            }
        }
    }
}

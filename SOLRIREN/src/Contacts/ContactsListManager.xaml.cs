using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TWS_ContextPO;
using TWS_Style;
using TWS_Models;
using DorsaLix;
using TWS_Logger;
using SOLRIREN.ResultSpace;
using TWS_Constants;
using TWS_Models.Contact;

namespace SOLRIREN.Contacts
{
    /// <summary>
    /// Interaction logic for ContactsListManager.xaml
    /// </summary>
    public partial class ContactsListManager : UserControl
    {
        /// <summary>
        /// Instance du ContactsListManager 
        /// </summary>
        public static ContactsListManager Instance;

        public TWS_SharedComponents.CPopUp ModalWindow = new TWS_SharedComponents.CPopUp();

        public CContactsListBindable SelectedContactsList;

        #region Constructor

        /// <summary>
        /// Constructeur du ContactsListManager permettant de gèrer les differents
        /// évènements lors de l'affichage de la partie ContactsList 
        /// </summary>
        public ContactsListManager()
        {
            InitializeComponent();
            // The lists and contacts shown are those of the contacts controller.
            DataContext = CContextPO.Controllers.ContactsController;

            // The panel always opens on the user's own lists, which matches the list box starting
            // at index 1 in the XAML.
            CContextPO.Controllers.ContactsController.Command_ShowMyContactsList.Execute(null);

            // The static Instance points to the most recently built panel. Callers elsewhere reach
            // it through this field.
            Instance = this;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handles the Click event of the CloseContactListManager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CloseContactListManager_Click(object sender, RoutedEventArgs e)
        {
            // The selection is cleared before closing, so a later panel does not act on a stale
            // list.
            CContextPO.Controllers.ContactsController.MySelectedListInManagerView = null;
            MainUserControl.Instance.ModalWindow.Close(true);
        }

        /// <summary>
        /// Handles the Click event of the publicListView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void publicListView_Click(object sender, EventArgs e)
        {
            // The position of myContactsListsName inside stackLists is the view state. At index 1
            // it sits under "My lists", so the own lists are showing. At index 2 it sits under
            // "Public lists", so the public lists are showing. The check makes a second click on
            // the same header do nothing.
            if (stackLists.Children[1] as ListBox == myContactsListsName)
            {
                ListBox lb = myContactsListsName;
                stackLists.Children.Remove(myContactsListsName);
                // The list box is taken out before it is reinserted, because a WPF element can
                // have only one parent. Once it is removed, index 2 is the slot just after the
                // "Public lists" border.
                stackLists.Children.Insert(2, lb);

                CContextPO.Controllers.ContactsController.Command_ShowPublicContactsList.Execute(null);
                // No list is selected after switching views, so deleting a list stays off until
                // SelectionChanged enables it again.
                RemoveContactsList.IsEnabled = false;
            }
        }

        /// <summary>
        /// Handles the Click event of the myListView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void myListView_Click(object sender, EventArgs e)
        {
            if (stackLists.Children[2] as ListBox == myContactsListsName)
            {
                ListBox lb = myContactsListsName;
                stackLists.Children.Remove(myContactsListsName);
                stackLists.Children.Insert(1, lb);

                CContextPO.Controllers.ContactsController.Command_ShowMyContactsList.Execute(null);
                RemoveContactsList.IsEnabled = false;

            }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the myContactsListsName control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void myContactsListsName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if ((CContactsListBindable)((ListBox)sender).SelectedItem != null)
                {
                    SelectedContactsList = (CContactsListBindable)((ListBox)sender).SelectedItem;
                    CContextPO.Controllers.ContactsController.MySelectedListInManagerView = SelectedContactsList;

                    hideAllEditButton((ListBox)sender);

                    // The rename button is shown only when the list's OwnerGuid matches the
                    // current user. The buttons below depend on IsOwner instead, which is a
                    // separate flag.
                    if (SelectedContactsList.OwnerGuid == CDataUtils.UserProfile.User.Guid)
                    {
                        showEditButtonSelected(SelectedContactsList);
                    }

                    // The list box belongs to the public area when it sits at index 2 of
                    // stackLists. Adding contacts is allowed only in that area.
                    activateButton((stackLists.Children[2] == (ListBox)sender), SelectedContactsList.IsOwner);
                }
                else
                {
                    // An empty selection means no list is targeted, so contact creation and
                    // removal are disabled. The list-level buttons keep their state.
                    buttonCreateContact.IsEnabled = false;
                    RemoveContactsButton.IsEnabled = false;
                }

            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Activates the button.
        /// </summary>
        /// <param name="isPublicListArea">if set to <c>true</c> [is public list area].</param>
        /// <param name="isOwner">if set to <c>true</c> [is owner].</param>
        private void activateButton(bool isPublicListArea, bool isOwner)
        {
            AddContactsListButton.IsEnabled = isPublicListArea;
            buttonCreateContact.IsEnabled = isOwner;
            // A user can always delete from their own lists. In the public area, deleting requires
            // ownership.
            RemoveContactsList.IsEnabled = (isPublicListArea == true) ? isOwner : true;
            RemoveContactsButton.IsEnabled = isOwner;
        }

        /// <summary>
        /// Shows the edit button selected.
        /// </summary>
        /// <param name="item">The item.</param>
        private void showEditButtonSelected(CContactsListBindable item)
        {
            try
            {
                // ContainerFromItem returns null when the item has no generated container, for
                // example while it is virtualized or not yet rendered. In that case the button
                // stays hidden.
                ListBoxItem myListBoxItem = (ListBoxItem)(myContactsListsName.ItemContainerGenerator.ContainerFromItem(item));

                if (myListBoxItem != null)
                {
                    ContentPresenter myContentPresenter = CUtils.FindVisualChild<ContentPresenter>(myListBoxItem);
                    Button b = (Button)myContentPresenter.ContentTemplate.FindName("editListNameButton", myContentPresenter);
                    b.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Hides all edit button.
        /// </summary>
        /// <param name="lb">The lb.</param>
        private void hideAllEditButton(ListBox lb)
        {
            foreach (var item in lb.Items)
            {
                // This looks up containers through myContactsListsName rather than lb. Both names
                // refer to the same list box, since it is the only sender wired to this handler.
                ListBoxItem myListBoxItem = (ListBoxItem)(myContactsListsName.ItemContainerGenerator.ContainerFromItem(item));

                if (myListBoxItem != null)
                {
                    ContentPresenter myContentPresenter = CUtils.FindVisualChild<ContentPresenter>(myListBoxItem);
                    Button b = (Button)myContentPresenter.ContentTemplate.FindName("editListNameButton", myContentPresenter);
                    b.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the editListNameButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void editListNameButton_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            if (b.DataContext != null)
            {
                ListBoxItem myListBoxItem = (ListBoxItem)(myContactsListsName.ItemContainerGenerator.ContainerFromItem(b.DataContext));
                ContentPresenter myContentPresenter = CUtils.FindVisualChild<ContentPresenter>(myListBoxItem);
                TextBox tb = (TextBox)myContentPresenter.ContentTemplate.FindName("editListName", myContentPresenter);
                // The LostFocus handler is detached before it is attached, so repeated edits of the
                // same row call RenameList once.
                tb.LostFocus -= new RoutedEventHandler(textBox_LostFocus);
                tb.LostFocus += new RoutedEventHandler(textBox_LostFocus);

                tb.Visibility = Visibility.Visible;
                tb.Focus();
            }
        }

        /// <summary>
        /// Handles the LostFocus event of the textBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void textBox_LostFocus(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            // The editor is collapsed before the rename, so Enter and losing focus both close it.
            tb.Visibility = Visibility.Collapsed;

            if (tb.DataContext is CContactsListBindable)
            {
                // The DataContext is checked as CContactsListBindable and then cast to
                // CContactsList for its Guid. This only works because the bindable type can be
                // cast to CContactsList.
                CContextPO.Controllers.ContactsController.RenameList(((CContactsList)tb.DataContext).Guid, tb.Text);
            }
        }

        /// <summary>
        /// Handles the DataContextChanged event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void Button_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((Button)sender).IsEnabled = ((Button)sender).DataContext != null;
        }

        /// <summary>
        /// Handles the Click event of the AddContactsList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void AddContactsList_Click(object sender, RoutedEventArgs e)
        {
            // A ListBox at index 1 means "My lists" is showing, so the new list is private.
            // Otherwise the public area is showing and a public list is created.
            if (stackLists.Children[1] as ListBox != null)
            {
                CContextPO.Controllers.ContactsController.CreateContactsList("new", 1, false);
            }
            else
            {
                CContextPO.Controllers.ContactsController.CreateContactsList("newPublic", 1, true);

                // After a public list is created, the view moves back to "My lists". The command
                // is not run again, so what appears depends on the controller refreshing the bound
                // list.
                if (stackLists.Children[2] as ListBox == myContactsListsName)
                {
                    ListBox lb = myContactsListsName;
                    stackLists.Children.Remove(myContactsListsName);
                    stackLists.Children.Insert(1, lb);
                }
            }
        }

        /// <summary>
        /// "Add": the selected public list joins the user's lists.
        /// </summary>
        private void AddContactsListButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CContextPO.Controllers.ContactsController.AddPublicContactsList(SelectedContactsList);
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// "Delete list": the selected list leaves the user's lists.
        /// </summary>
        private void RemoveContactsList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CContextPO.Controllers.ContactsController.DeleteContactsList(SelectedContactsList.Guid);
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the Image control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Image_Click(object sender, EventArgs e)
        {
            ResourceImages res = (ResourceImages)Application.Current.FindResource("Images");

            // The public state is read from the image source path, compared with the resource
            // strings. Clicking toggles it: an owned public list becomes private, and a non-public
            // list becomes public. Any other icon is ignored.
            if (((Image)sender).Source.ToString() == res.PublicListOwner)
            {
                CContextPO.Controllers.ContactsController.SetPublicList((CContactsListBindable)((Image)sender).DataContext, false);

            }
            else
                if (((Image)sender).Source.ToString() == res.NoPublicList)
                {
                    CContextPO.Controllers.ContactsController.SetPublicList((CContactsListBindable)((Image)sender).DataContext, true);
                }
        }

        /// <summary>
        /// Handles the Click event of the RemoveContactsButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void RemoveContactsButton_Click(object sender, RoutedEventArgs e)
        {
            if (((Button)sender).DataContext as CContactExt != null)
            {
                // The contact is removed from the list stored as MySelectedListInManagerView, not
                // from a list taken from the button. That field is null after the panel closes.
                CContextPO.Controllers.ContactsController.DeleteContactFromContactList(CContextPO.Controllers.ContactsController.MySelectedListInManagerView.Guid, (CContactExt)((Button)sender).DataContext);
            }
        }

        private void buttonCreateContact_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CreateContact();
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }

        }

        public void CreateContact()
        {
            // Only one contact pop-up can be open at a time. A second click while it is open does
            // nothing.
            if (!ModalWindow.isOpen)
                {
                ModalWindow.Parent = MainUserControl.Instance.resultPanel.LayoutRootContact;
                var contactEditor = new CreateAndEditContact();
                contactEditor.Width = this.Width; ;
                contactEditor.MinHeight = this.Height;
                // SelectedContactsList stays null until a list has been selected. Creating a contact with
                // no selection throws here, and the click handler logs the error.
                CContextPO.Controllers.ContactsController.CreateContact(SelectedContactsList.Guid);

                ModalWindow.Content = contactEditor;
                ModalWindow.Show();
            }

        }

        private void editListName_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Pressing Return commits the rename through the same path as losing focus. Focus
                // does not move, so LostFocus can fire later and rename a second time.
                textBox_LostFocus(sender, e);
            }
        }

        #endregion
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TWS_ContextPO;
using TWS_Logger;
using TWS_SharedComponents;

namespace SOLRIREN.Contacts
{
    /// <summary>
    /// Contact card of the contact selected in the results (ContactsController.SelectedContact),
    /// shown in the console's shared popup.
    /// </summary>
    public partial class PopUpContactInfo : UserControl
    {
        /// <summary>
        /// The card shown last; CreateAndEditContact closes its editing popup through it.
        /// </summary>
        public static PopUpContactInfo Instance;

        /// <summary>
        /// Popup hosting CreateAndEditContact when the contact is edited.
        /// </summary>
        public CPopUp EditContactPopUp = new CPopUp();

        public PopUpContactInfo()
        {
            try
            {
                InitializeComponent();
                // The selected contact, and the saved one once an edit is saved.
                SetBinding(DataContextProperty, new Binding("SelectedContact") { Source = CContextPO.Controllers.ContactsController });
                Instance = this;
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void buttonEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!EditContactPopUp.isOpen)
                {
                    EditContactPopUp.Parent = MainUserControl.Instance.resultPanel.LayoutRootContact;
                    EditContactPopUp.Content = new CreateAndEditContact();
                    EditContactPopUp.Show();
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainUserControl.Instance.ModalWindow.Close(true);
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
    }
}

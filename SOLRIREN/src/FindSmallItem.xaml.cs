/*
 * Shows one contact, taken from DataContext as a CContactExt, as an item of a result list, and
 * turns gestures on it into telephony actions through CContextPO.Controllers. Clicking the name
 * panel opens a contact info popup in the shared modal window. The phone grid either calls the
 * contact's number or intercepts the contact's call in progress. The transfer image transfers the
 * established active call to the contact, and dropping a call binding diverts or transfers that
 * call there. After a transfer or drop, the caller and called identities are saved as a relation
 * call pair, each preferring the person GUID over a phone number.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorsaLix;
using TWS_Constants;
using TWS_Logger;
using System.Windows.Media;
using TWS_ContextPO;
using TWS_Models.Contact;
using SOLRIREN;
using TWS_Models;
using System.Windows.Input;

namespace SOLRIREN
{
    /// <summary>
    /// Logique d'interaction pour FindSmallItem.xaml
    /// </summary>
    public partial class FindSmallItem : UserControl
    {
        /// <summary>
        /// Size of one item including its margins, 270 by 70; both are static, so every instance
        /// shares one value.
        /// </summary>
        public static double itemWidthWithMargin = 270d;
        public static double itemHeightWithMargin = 70d;

        public FindSmallItem()
        {
            System.Console.WriteLine("FindSmallItem");
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs on the finalizer thread when the garbage collector reclaims the control, and only
        /// writes to the console.
        /// </summary>
        ~FindSmallItem()
        {
            System.Console.WriteLine("FindSmallItem Destructeur");
        }

        /// <summary>
        /// The isOpen check keeps a click from replacing the content of a popup already shown.
        /// Sender must be a StackPanel bound to a CContactExt, otherwise the cast throws and is
        /// logged. The contact is stored as SelectedContact before the popup is created and shown.
        /// </summary>
        private void UserNamePanel_MouseLeftButtonUp(object sender, EventArgs e)
        {
            try
            {
                if (!MainUserControl.Instance.ModalWindow.isOpen)
                {
                    // The modal window is shared, so its parent is reset to the contact layout
                    // root on every opening.
                    MainUserControl.Instance.ModalWindow.Parent = MainUserControl.Instance.resultPanel.LayoutRootContact;
                    CContactExt selectedContactExt = (CContactExt)((StackPanel)sender).DataContext;
                    CContextPO.Controllers.ContactsController.SelectedContact = selectedContactExt;

                    MainUserControl.Instance.ModalWindow.Content = new Contacts.PopUpContactInfo();
                    MainUserControl.Instance.ModalWindow.Show();
                }
            }
            catch (System.Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void phoneGrid_Click(object sender, EventArgs e)
        {
            try
            {
                // A transparent connection colour means the contact's line is idle, so a click
                // places a call. Any other colour means the line is in use, so the click picks up
                // that call on the device of its supervision session; with no session found, the
                // click places a call as on an idle line. The brushes are compared by their string
                // form.
                Telvirex.TWS.GenericClass.CGenericConnectionSupervision conSup = null;
                if (((CContactExt)((FrameworkElement)sender).DataContext).ColorConnectionState.ToString() != Brushes.Transparent.ToString())
                {
                    conSup = CContextPO.Controllers.Events.GetConnectionSupervisionByContactExt((CContactExt)((FrameworkElement)sender).DataContext);
                }
                if (conSup == null)
                {
                    // Dials the number shown in DefaultPhoneNumber, passing the user's
                    // override-rule preference.
                    CContextPO.Controllers.CTIController.MakeCallByDefaultDevice(DefaultPhoneNumber.Text, CContextPO.Controllers.PreferenceController.IsOverrideRule);
                }
                else
                {
                    // Picks up the call on the device number of the supervision session found for
                    // this contact.
                    CContextPO.Controllers.CTIController.InterceptCallByDefaultDevice(conSup.m_deviceNumber);
                }

                // Clears the search text after either action; an exception above skips this step.
                SearchBar.Instance.SearchTextEmpty();
            }
            catch (System.Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Places a call on the default device whatever the contact's line state is, with no
        /// interception case.
        /// </summary>
        private void imageDefaultPhone_Click(object sender, EventArgs e)
        {
            CContextPO.Controllers.CTIController.MakeCallByDefaultDevice(DefaultPhoneNumber.Text, CContextPO.Controllers.PreferenceController.IsOverrideRule);
        }

        private void imageTransfert_TouchUp_1(object sender, TouchEventArgs e)
        {
            transfertActiveCall();
        }

        /// <summary>
        /// Transfers only when ActiveCallEvent holds at least one call. The target is the contact's
        /// DefaultPhone, and the call is the one GetEstablishedCallId returns. A person GUID counts
        /// only when its DomainGuid is also set: a user with PersonGuid "p1" and an empty
        /// DomainGuid is recorded by public number instead. If no call is established, the transfer
        /// is still requested but no relation is saved.
        /// </summary>
        private void transfertActiveCall()
        {
            try
            {
                if (CContextPO.Controllers.CallEventController.ActiveCallEvent != null && CContextPO.Controllers.CallEventController.ActiveCallEvent.Count > 0)
                {
                    CContextPO.Controllers.CTIController.SingleStepTransfert(((CContactExt)this.DataContext).DefaultPhone, CContextPO.Controllers.CallEventController.GetEstablishedCallId());

                    if (CContextPO.Controllers.RelationCallsController != null)
                    {
                        // Takes the first established call, the one GetEstablishedCallId passed to
                        // the transfer, as the one whose parties are recorded.
                        ICallBinding establishedCall = CContextPO.Controllers.CallEventController.ActiveCallEvent.FirstOrDefault<ICallBinding>(u => u.m_currentState == EConnectionState.CallStateEstablished);
                        if (establishedCall != null)
                        {
                            // Indexes the first user directly, so an empty user list throws after
                            // the transfer was already sent, and the exception is logged.
                            string caller = establishedCall.m_Users[0].PersonGuid;
                            if (String.IsNullOrEmpty(caller) || String.IsNullOrEmpty(establishedCall.m_Users[0].DomainGuid))
                                caller = establishedCall.m_Users[0].m_publicUserNumber;

                            string called = ((CContactExt)this.DataContext).PersonGuid;
                            if (String.IsNullOrEmpty(called) || String.IsNullOrEmpty(((CContactExt)this.DataContext).DomainGuid))
                                called = ((CContactExt)this.DataContext).DefaultPhone;

                            CContextPO.Controllers.RelationCallsController.SaveOrCreateRelationsCalls(caller, called);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {

                CLogger.Error(ex);
            }
        }

        private void imageTransfert_Click_1(object sender, RoutedEventArgs e)
        {
            transfertActiveCall();
        }

        /// <summary>
        /// Accepts two payload formats, keyed by type name. A held call is diverted from its device
        /// to the contact's number, and any other call is single-step transferred by connection id.
        /// Relation calls are then loaded, and the pair is saved. Here the GUID fallback checks
        /// only PersonGuid: with PersonGuid "p1" and an empty DomainGuid, "p1" is kept, whereas
        /// transfertActiveCall records the phone number.
        /// </summary>
        private void resultItem_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent("TWS_Models.CCallEventBinding"))
                {
                    ICallBinding dropCall = (ICallBinding)e.Data.GetData("TWS_Models.CCallEventBinding");

                    if (dropCall != null)
                    {
                        if (dropCall.m_currentState == EConnectionState.CallStateHeld)
                            CContextPO.Controllers.CTIController.DivertCall(dropCall.m_connectionId, dropCall.m_deviceNumber, DefaultPhoneNumber.Text);
                        else
                            CContextPO.Controllers.CTIController.SingleStepTransfert(DefaultPhoneNumber.Text, dropCall.m_connectionId);
                        loadRelationCallsOnDrop();

                        if (CContextPO.Controllers.RelationCallsController != null)
                        {
                            string caller = string.Empty;
                            // Guards only a null first entry; an empty user list still throws and
                            // is logged.
                            if (dropCall.m_Users[0] != null)
                            {
                                caller = dropCall.m_Users[0].PersonGuid;
                                if (string.IsNullOrEmpty(caller))
                                    caller = dropCall.m_Users[0].m_publicUserNumber;

                                string called = ((CContactExt)this.DataContext).PersonGuid;
                                if (string.IsNullOrEmpty(called))
                                    called = ((CContactExt)this.DataContext).DefaultPhone;

                                CContextPO.Controllers.RelationCallsController.SaveOrCreateRelationsCalls(caller, called);
                            }
                        }
                    }
                    else
                    {
                        CLogger.Info("dropCall == null");
                    }
                }
                else if (e.Data.GetDataPresent("TWS_Models.CCallQueueEventBinding"))
                {
                    ICallBinding dropCallQueue = (ICallBinding)e.Data.GetData("TWS_Models.CCallQueueEventBinding");

                    if (dropCallQueue != null)
                    {
                        if (dropCallQueue.m_currentState == EConnectionState.CallStateHeld)
                            CContextPO.Controllers.CTIController.DivertCall(dropCallQueue.m_connectionId, dropCallQueue.m_deviceNumber, DefaultPhoneNumber.Text);
                        else
                            CContextPO.Controllers.CTIController.SingleStepTransfert(DefaultPhoneNumber.Text, dropCallQueue.m_connectionId);
                        loadRelationCallsOnDrop();

                        if (CContextPO.Controllers.RelationCallsController != null)
                        {
                            string caller = string.Empty;
                            if (dropCallQueue.m_Users[0] != null)
                            {
                                caller = dropCallQueue.m_Users[0].PersonGuid;
                                if (string.IsNullOrEmpty(caller))
                                    caller = dropCallQueue.m_Users[0].m_publicUserNumber;

                                string called = ((CContactExt)this.DataContext).PersonGuid;
                                if (string.IsNullOrEmpty(called))
                                    called = ((CContactExt)this.DataContext).DefaultPhone;

                                CContextPO.Controllers.RelationCallsController.SaveOrCreateRelationsCalls(caller, called);
                            }
                        }
                    }
                    else
                    {
                        CLogger.Info("dropCallQueue == null");
                    }
                }
            }
            catch (System.Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// A call dropped on the contact shows (and activates, when set) the contact's relation
        /// calls, as an outgoing call does for the called contact.
        /// </summary>
        private void loadRelationCallsOnDrop()
        {
            // Does nothing unless the relation controller exists and the display-on-drop
            // preference is set. The contact id is the PersonGuid when both GUIDs are set, else
            // DefaultPhone. The activate-on-drop preference goes along as the second argument.
            if (CContextPO.Controllers.RelationCallsController != null && CContextPO.Controllers.PreferenceController.IsDisplayRCOnDragAndDrop)
            {
                CContactExt contact = (CContactExt)this.DataContext;
                string idContact = contact.PersonGuid;
                if (String.IsNullOrEmpty(idContact) || String.IsNullOrEmpty(contact.DomainGuid))
                    idContact = contact.DefaultPhone;
                CContextPO.Controllers.RelationCallsController.LoadRelationCalls(idContact, CContextPO.Controllers.PreferenceController.IsActivateRCOnDragAndDrop);
            }
        }

        /// <summary>
        /// Left empty, so dragging over the item or leaving it changes nothing.
        /// </summary>
        private void resultItem_DragEnter(object sender, DragEventArgs e)
        {

        }

        private void resultItem_DragLeave(object sender, DragEventArgs e)
        {

        }
    }
}

/*
 * Backs a WPF control that shows one phone number in txtNumber and uses that text as the target of
 * every call action. Dropping a call binding on the control diverts the call there if it is still
 * alerting, and otherwise transfers it in a single step. Clicking the phone dials the number on
 * the default device. The toggle button runs the bound SetDefaultPhone command with
 * SetDefaultPhoneParameter. Call actions go through the shared CTIController reached via
 * CContextPO.Controllers.
 */
#region usings

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TWS_ContextPO;
using TWS_Controllers;
using TWS_Constants;
using TWS_Models;
using TWS_Models.Contact;
using Telvirex.TWS.GenericClass;
using TWS_Logger;

#endregion usings

namespace SOLRIREN.Contacts
{
    /// <summary>
    /// Interaction logic for PhoneItem.xaml
    /// </summary>
    public partial class PhoneItem : UserControl
    {
        /// <summary>
        /// Bindable command that the toggle button runs. It defaults to null, so it must be bound
        /// before the button is clicked.
        /// </summary>
        public static readonly DependencyProperty SetDefaultPhoneProperty =
         DependencyProperty.Register("SetDefaultPhone", typeof(ICommand), typeof(PhoneItem), new PropertyMetadata(null, OnSetDefaultPhoneProperty));
        /// <summary>
        /// Value handed to SetDefaultPhone when it runs. It is typed as CPhoneExt, so bindings must
        /// supply that type.
        /// </summary>
        public static readonly DependencyProperty SetDefaultPhoneParameterProperty =
        DependencyProperty.Register("SetDefaultPhoneParameter", typeof(CPhoneExt), typeof(PhoneItem), new PropertyMetadata(null, OnSetDefaultPhoneParameterProperty));
        public ICommand SetDefaultPhone
        {
            get { return (ICommand)GetValue(SetDefaultPhoneProperty); }
            set { SetValue(SetDefaultPhoneProperty, value); }
        }

        private static void OnSetDefaultPhoneProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public CPhoneExt SetDefaultPhoneParameter
        {
            get { return (CPhoneExt)GetValue(SetDefaultPhoneParameterProperty); }
            set { SetValue(SetDefaultPhoneParameterProperty, value); }
        }

        private static void OnSetDefaultPhoneParameterProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public PhoneItem()
        {
            InitializeComponent();
        }

        private void ToggleButton_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Handles a drop of call data. Both accepted formats are read as ICallBinding and handled
        /// the same way, and data in any other format is ignored.
        /// </summary>
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // The format is checked before GetData, so the cast only runs on data stored under
                // that exact key.
                if (e.Data.GetDataPresent("TWS_Models.CCallEventBinding"))
                {
                    ICallBinding callBinding = (ICallBinding)e.Data.GetData("TWS_Models.CCallEventBinding");
                    if (callBinding != null)
                    {
                        // An alerting call has not been answered yet, so it is diverted from its
                        // device to the typed number. A call in any other state is transferred in
                        // one step instead.
                        if (callBinding.m_currentState == EConnectionState.CallStateAlerting)
                        {
                            CContextPO.Controllers.CTIController.DivertCall(callBinding.m_connectionId, callBinding.m_deviceNumber, txtNumber.Text);
                        }
                        else
                        {
                            CContextPO.Controllers.CTIController.SingleStepTransfert(txtNumber.Text, callBinding.m_connectionId);
                        }
                    }
                }
                else if (e.Data.GetDataPresent("TWS_Models.CCallQueueEventBinding"))
                {
                    // Queue calls follow the same divert-or-transfer rule as direct calls.
                    ICallBinding callBinding = (ICallBinding)e.Data.GetData("TWS_Models.CCallQueueEventBinding");
                    if (callBinding != null)
                    {
                        if (callBinding.m_currentState == EConnectionState.CallStateAlerting)
                        {
                            CContextPO.Controllers.CTIController.DivertCall(callBinding.m_connectionId, callBinding.m_deviceNumber, txtNumber.Text);
                        }
                        else
                        {
                            CContextPO.Controllers.CTIController.SingleStepTransfert(txtNumber.Text, callBinding.m_connectionId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from reading the data, the cast or the controller are logged and
                // swallowed, so a failed drop does not leave this event handler.
                CLogger.Error(ex);
            }
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // The bound parameter is passed unchanged, and the command alone decides what to do
            // with it.
            SetDefaultPhone.Execute(SetDefaultPhoneParameter);
        }

        private void Phone_Click(object sender, MouseButtonEventArgs e)
        {
            // Empty or whitespace-only numbers are skipped, so no call is placed from a blank
            // field.
            if (!String.IsNullOrWhiteSpace(txtNumber.Text))
            {
                // The preference controller's IsOverrideRule flag is passed along with the number
                // in the call request.
                CContextPO.Controllers.CTIController.MakeCallByDefaultDevice(txtNumber.Text, CContextPO.Controllers.PreferenceController.IsOverrideRule);
            }
        }
    }
}

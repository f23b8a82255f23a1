using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TWS_Interface.Views;
using TWS_Logger;

namespace SOLRIREN
{
    /// <summary>
    /// Interaction logic for ActiveCall.xaml
    /// </summary>
    public partial class ActiveCall : System.Windows.Controls.UserControl, ICallEventView
    {
        #region Constructors
        /// <summary>
        /// Constructeur de <see cref="ActiveCall"/>
        /// </summary>
        public ActiveCall()
        {
            // Any exception from loading the XAML or wiring the controllers is logged; the control
            // then comes up without being registered as the view of the controllers.
            try
            {
                this.InitializeComponent();
                // Must run after InitializeComponent, because myCallBinding only exists once the
                // XAML has been loaded.
                initCallController();
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initialiser le Controller des Calls
        /// </summary>
        private void initCallController()
        {
            TWS_ContextPO.CContextPO.Controllers.CTIController.SetView(this);
            TWS_ContextPO.CContextPO.Controllers.CallEventController.SetView(this);

            // The items list binds to ActiveCallEvent as it is when the control is built; if that
            // property is later replaced rather than mutated, the panel keeps showing the earlier
            // object.
            this.myCallBinding.DataContext = TWS_ContextPO.CContextPO.Controllers.CallEventController.ActiveCallEvent;
        }
        #endregion

        #region Events handler methods
        /// <summary>
        /// Evenement appelé lors de la réception des résultats des WS uri toolkit
        /// </summary>
        public void resultToolKitWS(string wsName, string resultWs)
        {
            CLogger.Info(wsName + " : " + resultWs);
        }

        /// <summary>
        /// Event de clic sur le bouton "Hold Call"
        /// </summary>
        private void buttonHoldCall_Click(object sender, RoutedEventArgs e)
        {
            TWS_ContextPO.CContextPO.Controllers.CTIController.HoldCallActive();
        }

        /// <summary>
        /// Event de clic sur le bouton "Retrieve Call"
        /// </summary>
        private void buttonRetrieveCall_Click(object sender, RoutedEventArgs e)
        {
            TWS_ContextPO.CContextPO.Controllers.CTIController.ReconnectCallActive();
        }

        /// <summary>
        /// Event de clic sur le bouton "Alternate Call"
        /// </summary>
        private void buttonAlternateCall_Click(object sender, RoutedEventArgs e)
        {
            TWS_ContextPO.CContextPO.Controllers.CTIController.AlternateCallActive();
        }

        /// <summary>
        /// Event de clic sur le bouton "Transfert Call"
        /// </summary>
        private void buttonTransfertCall_Click(object sender, RoutedEventArgs e)
        {
            CLogger.Info("buttonTransfertCall_Click");
            TWS_ContextPO.CContextPO.Controllers.CTIController.TransferCallActiveByDefaultDevice();
            CLogger.Info("TransferCallActiveByDefaultDevice");
            // Runs after the transfer request so that the transfer is recorded in the related
            // calls even though the outcome of the transfer is not checked here.
            TWS_ContextPO.CContextPO.Controllers.CallEventController.SaveTransfertInRelationCalls();
            CLogger.Info("SaveTransfertInRelationCalls");

        }

        /// <summary>
        /// Event de clic sur le bouton "Conf Call"
        /// </summary>
        private void buttonConfCall_Click(object sender, RoutedEventArgs e)
        {
            TWS_ContextPO.CContextPO.Controllers.CTIController.ConferenceCallActive();
        }

        /// <summary>
        /// Event de clic sur le bouton "HangUp Call"
        /// </summary>
        private void buttonHangUp_Click(object sender, RoutedEventArgs e)
        {
            TWS_ContextPO.CContextPO.Controllers.CTIController.ClearConnectionActive();
        }

        /// <summary>
        /// Event de clic sur le bouton "Bis" (Raccrocher / Prendre appel)
        /// </summary>
        private void buttonBis_Click(object sender, RoutedEventArgs e)
        {
            TWS_ContextPO.CContextPO.Controllers.CTIController.Bis();
        }

        /// <summary>
        /// Activate Button selon située
        /// </summary>
        public void ActiveButton(bool isBis, bool isConf, bool isTransfert, bool isAlternate, bool isRecover, bool isOnHold, bool isHangUp)
        {
            // Each flag maps to exactly one button, and the parameter order differs from the
            // button order in the panel, so callers must pass arguments by position as declared
            // here.
            try
            {
                buttonHangUp.IsEnabled = isHangUp;
                buttonHoldCall.IsEnabled = isOnHold;
                buttonRetrieveCall.IsEnabled = isRecover;
                buttonAlternateCall.IsEnabled = isAlternate;
                buttonTransfertCall.IsEnabled = isTransfert;
                buttonConfCall.IsEnabled = isConf;
                buttonBis.IsEnabled = isBis;
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Evénement appelé lors du "drop" dans l'UserControl
        /// </summary>
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Dragged calls come in under one of two data format names, one for ordinary call
                // lists and one for queue lists; both are read as ICallBinding and handled the
                // same way.
                if (e.Data.GetDataPresent("TWS_Models.CCallEventBinding"))
                {
                    TWS_Models.ICallBinding call = (TWS_Models.ICallBinding)e.Data.GetData("TWS_Models.CCallEventBinding");

                    if (call != null)
                    {
                        // A held call is retrieved; this test and the ringing test below are
                        // independent, but one state cannot be both on hold and ringing, so at
                        // most one action runs.
                        if (call.m_currentState == TWS_Constants.EConnectionState.CallStateHeld)
                        {
                            TWS_ContextPO.CContextPO.Controllers.CTIController.RetrieveCall(call.m_connectionId);
                        }
                        // Only incoming ringing calls are taken; outgoing or already connected
                        // calls dropped here are ignored.
                        if (call.m_connectionDirection == TWS_Constants.EConnectionDirection.ConnectionDirectionIncoming
                            && call.m_currentState == TWS_Constants.EConnectionState.CallStateAlerting)
                        {
                            // A ringing call still waiting in a queue is diverted from that queue
                            // to its device number rather than answered directly.
                            if (call.IsQueue)
                                TWS_ContextPO.CContextPO.Controllers.CTIController.DivertCallFromQueue(call.m_connectionId, call.m_deviceNumber);
                            else
                                TWS_ContextPO.CContextPO.Controllers.CTIController.AnswerCall(call.m_connectionId);
                        }
                    }
                }
                else if (e.Data.GetDataPresent("TWS_Models.CCallQueueEventBinding"))
                {
                    TWS_Models.ICallBinding call = (TWS_Models.ICallBinding)e.Data.GetData("TWS_Models.CCallQueueEventBinding");

                    if (call != null)
                    {
                        if (call.m_currentState == TWS_Constants.EConnectionState.CallStateHeld)
                        {
                            TWS_ContextPO.CContextPO.Controllers.CTIController.RetrieveCall(call.m_connectionId);
                        }
                        if (call.m_connectionDirection == TWS_Constants.EConnectionDirection.ConnectionDirectionIncoming
                            && call.m_currentState == TWS_Constants.EConnectionState.CallStateAlerting)
                        {
                            if (call.IsQueue)
                                TWS_ContextPO.CContextPO.Controllers.CTIController.DivertCallFromQueue(call.m_connectionId, call.m_deviceNumber);
                            else
                                TWS_ContextPO.CContextPO.Controllers.CTIController.AnswerCall(call.m_connectionId);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors from the controller are logged and not rethrown, so a failed drop leaves
                // the panel unchanged without notifying the operator.
                CLogger.Error(ex);
            }
        }
        #endregion
    }
}

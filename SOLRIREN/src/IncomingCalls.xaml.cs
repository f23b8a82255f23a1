using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TWS_ContextPO;
using TWS_Logger;
using TWS_Models;

namespace SOLRIREN
{
    /// <summary>
    /// The incoming (ringing) calls of the call event controller.
    /// </summary>
    public partial class IncomingCalls : UserControl
    {
        private Point _dragStart;

        public IncomingCalls()
        {
            try
            {
                InitializeComponent();
                myIncomingCalls.DataContext = CContextPO.Controllers.CallEventController.IncomingCallEvent;
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// A double click answers the call; a call still waiting in a queue is diverted from that
        /// queue to the user, as a drop on the active call does.
        /// </summary>
        private void call_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _dragStart = e.GetPosition(null);
                ICallBinding call = ((FrameworkElement)sender).DataContext as ICallBinding;
                if (e.ClickCount == 2 && call != null)
                {
                    if (call.IsQueue)
                        CContextPO.Controllers.CTIController.DivertCallFromQueue(call.m_connectionId, call.m_deviceNumber);
                    else
                        CContextPO.Controllers.CTIController.AnswerCall(call.m_connectionId);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void call_MouseMove(object sender, MouseEventArgs e)
        {
            CCallDrag.StartDrag((FrameworkElement)sender, e, _dragStart);
        }
    }
}

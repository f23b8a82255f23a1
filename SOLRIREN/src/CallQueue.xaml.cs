using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TWS_ContextPO;
using TWS_Interface.Views;
using TWS_Logger;
using TWS_Models;
using TWS_Models.PhoneQueues;

namespace SOLRIREN
{
    /// <summary>
    /// One call queue of the user (built by listQueue): the calls waiting in it, from the call
    /// queue controller.
    /// </summary>
    public partial class CallQueue : UserControl, ICallQueueView
    {
        /// <summary>
        /// The controller's queue supervision is started by the first queue shown, so that each
        /// queue event is handled once.
        /// </summary>
        private static bool _isSupervisionStarted = false;

        private Point _dragStart;

        public CallQueue(CPhoneQueueExt queue)
        {
            try
            {
                InitializeComponent();
                queueName.Text = queue.Name;
                // A queue the user chose to hide (ListQueueController's IsDisplay) is not shown.
                if (!queue.IsDisplay)
                    Visibility = Visibility.Collapsed;

                // The controller updates the queue collections on this view's thread.
                CContextPO.Controllers.CallQueueController.SetView(this);
                myQueueCalls.DataContext = CContextPO.Controllers.CallQueueController.GetQueueCollection(queue.Device.Number);

                if (!_isSupervisionStarted)
                {
                    CContextPO.Controllers.CallQueueController.StartCallsQueuesSupervision();
                    _isSupervisionStarted = true;
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// A double click takes the waiting call: it is diverted from the queue to the user.
        /// </summary>
        private void call_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _dragStart = e.GetPosition(null);
                ICallBinding call = ((FrameworkElement)sender).DataContext as ICallBinding;
                if (e.ClickCount == 2 && call != null)
                {
                    CContextPO.Controllers.CTIController.DivertCallFromQueue(call.m_connectionId, call.m_deviceNumber);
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

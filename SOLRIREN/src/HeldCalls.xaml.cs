/*
 * Shows the call event controller's held calls and lets the user act on them. A double click on a
 * call retrieves it, and moving the mouse with the left button held hands the call to CCallDrag.
 * Each press records its position so the following moves can measure the drag distance from it.
 */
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
    /// The held calls of the call event controller.
    /// </summary>
    public partial class HeldCalls : UserControl
    {
        /// <summary>
        /// This is the position of the last left press on a call, taken against the window root
        /// with GetPosition(null).
        /// </summary>
        private Point _dragStart;

        public HeldCalls()
        {
            try
            {
                InitializeComponent();
                // The list binds straight to the controller's held-call collection.
                myHeldCalls.DataContext = CContextPO.Controllers.CallEventController.HoldCallEvent;
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// A double click retrieves the held call.
        /// </summary>
        private void call_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The position is recorded on every press, the first click of a double click
                // included, so that a later move measures its distance from here.
                _dragStart = e.GetPosition(null);
                ICallBinding call = ((FrameworkElement)sender).DataContext as ICallBinding;
                // ClickCount 2 is the second press of a double click; an item whose context is not
                // an ICallBinding is ignored.
                if (e.ClickCount == 2 && call != null)
                {
                    CContextPO.Controllers.CTIController.RetrieveCall(call.m_connectionId);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void call_MouseMove(object sender, MouseEventArgs e)
        {
            // CCallDrag starts a move drag only while the left button is pressed and the pointer
            // has moved past the system minimum drag distance on either axis.
            CCallDrag.StartDrag((FrameworkElement)sender, e, _dragStart);
        }
    }
}

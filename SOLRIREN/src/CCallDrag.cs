using System;
using System.Windows;
using System.Windows.Input;
using TWS_Logger;
using TWS_Models;

namespace SOLRIREN
{
    /// <summary>
    /// Drag source of the call lists. The data format is the call's type name,
    /// "TWS_Models.CCallEventBinding" or "TWS_Models.CCallQueueEventBinding", which the drop
    /// targets (active call, contacts, search bar) read.
    /// </summary>
    public static class CCallDrag
    {
        public static void StartDrag(FrameworkElement source, MouseEventArgs e, Point dragStart)
        {
            try
            {
                if (e.LeftButton != MouseButtonState.Pressed)
                    return;

                Vector move = dragStart - e.GetPosition(null);
                if (Math.Abs(move.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(move.Y) < SystemParameters.MinimumVerticalDragDistance)
                    return;

                ICallBinding call = source.DataContext as ICallBinding;
                if (call != null)
                {
                    DragDrop.DoDragDrop(source, new DataObject(call.GetType().FullName, call), DragDropEffects.Move);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
    }
}

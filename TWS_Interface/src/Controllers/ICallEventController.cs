/*
 * Contract for the controller that keeps the user's calls in three observable ICallBinding lists a
 * view can bind to, and that enables or disables the call buttons through the ICallEventView
 * passed to SetView.
 */
using System.Collections.ObjectModel;
using TWS_Interface.Views;
using TWS_Models;

namespace TWS_Interface.Controllers
{
    /// <summary>
    /// The user's calls sorted into active, incoming and held lists.
    /// </summary>
    public interface ICallEventController
    {
        ObservableCollection<ICallBinding> ActiveCallEvent { get; set; }
        ObservableCollection<ICallBinding> IncomingCallEvent { get; set; }
        ObservableCollection<ICallBinding> HoldCallEvent { get; set; }
        string RetrieveCallConnectionID { get; }

        void SetView(ICallEventView view);
        void ClearCallsCollection();
        void SaveTransfertInRelationCalls();
        string GetEstablishedCallId();
    }
}

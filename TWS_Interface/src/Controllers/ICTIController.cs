/*
 * Defines the contract for call control: one device identifier, two ways to attach a view, and
 * operations that place, hold, retrieve, alternate, transfer, conference, answer, divert,
 * intercept and clear calls.
 */
using TWS_Interface.Views;

namespace TWS_Interface.Controllers
{
    /// <summary>
    /// Call control through the ToolKit web service for the user's default device.
    /// </summary>
    public interface ICTIController
    {
        string SzDevice { get; }

        void SetView(ICallView view);
        void SetView(ICallEventView view);

        /// <summary>
        /// isOverrideRule is a nullable bool, so a caller can pass null to leave it unset.
        /// </summary>
        void MakeCallByDefaultDevice(string callNumber, bool? isOverrideRule);
        void WebStartMonitor(string szApp);
        void HoldCallActive();
        void RetrieveCall(string szCall);
        void ReconnectCallActive();
        void AlternateCallActive();
        void SingleStepTransfertActive(string szTo);
        void SingleStepTransfert(string szTo, string szCall);
        void ConferenceCallActive();
        void InterceptCallByDefaultDevice(string szTo);
        void AnswerCall(string szCall);
        void DivertCallFromQueue(string szCall, string szQueue);
        /// <summary>
        /// Takes two call and device pairs by name, while TransferCallActiveByDefaultDevice takes
        /// no arguments.
        /// </summary>
        void TransferCall(string szCall, string szDevice, string szHeldCall, string szHeldDev);
        void TransferCallActiveByDefaultDevice();
        void ClearConnectionActive();
        void Bis();
        void DivertCall(string szCall, string szDevice, string szTo);
    }
}

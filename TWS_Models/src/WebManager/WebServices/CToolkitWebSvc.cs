/*
 * Declares the WCF contract for the TWS server's call-control operations and a client for it.
 * CWebSvc builds the endpoint from the server, the port and the .svc path, and callers reach the
 * operations through Client. Every operation takes the session token as its first argument.
 */
using System.ServiceModel;
using System.Threading.Tasks;

namespace TWS_Models.WebManager.WebServices
{
	/// <summary>
	/// The TWS server's toolkit (call control) web service, with the operations the console calls.
	/// Each gives 0 or a negative CEnum.EError code.
	/// </summary>
	[ServiceContract(Namespace = "http://telvirex.fr")]
	public interface IToolkitWebSvc
	{
		/// <summary>
		/// Takes no device: the server dials from the user's default device.
		/// </summary>
		[OperationContract]
		int TWS_MakeCallByDefaultDevice(string token, string number);

		[OperationContract]
		int TWS_WebStartMonitor(string token, string application, string device);

		/// <summary>
		/// The only operation here that returns a Task, so the caller can await it instead of
		/// blocking on the reply.
		/// </summary>
		[OperationContract]
		Task<int> TWS_WebResetDeviceMonitorAsync(string token, string device);

		[OperationContract]
		int TWS_HoldCallActive(string token, string device);

		[OperationContract]
		int TWS_RetrieveCall(string token, string call, string device);

		[OperationContract]
		int TWS_ReconnectCallActive(string token, string device);

		[OperationContract]
		int TWS_AlternateCallActive(string token, string device);

		/// <summary>
		/// Takes no call id and acts on the device's active call, unlike TWS_SingleStepTrans below,
		/// which names the call.
		/// </summary>
		[OperationContract]
		int TWS_SingleStepTransActive(string token, string device, string to);

		[OperationContract]
		int TWS_SingleStepTrans(string token, string call, string device, string to);

		[OperationContract]
		int TWS_ConferenceCallActive(string token, string device);

		[OperationContract]
		int TWS_InterceptCallByDefaultDevice(string token, string to);

		[OperationContract]
		int TWS_AnswerCall(string token, string call, string device);

		[OperationContract]
		int TWS_DivertCallFromQueue(string token, string call, string queue, string device);

		/// <summary>
		/// Names both sides of the transfer, each call with its own device.
		/// </summary>
		[OperationContract]
		int TWS_TransferCall(string token, string call, string device, string heldCall, string heldDevice);

		[OperationContract]
		int TWS_TransferCallActiveByDefaultDevice(string token);

		[OperationContract]
		int TWS_ClearConnectionActive(string token, string device);

		[OperationContract]
		int TWS_Bis(string token, string device);

		[OperationContract]
		int TWS_DivertCall(string token, string call, string device, string to);
	}

	public class CToolkitWebSvc : CWebSvc<IToolkitWebSvc>
	{
		public CToolkitWebSvc(WEBSERVICES_CONNECTION_TYPE connectionType, string serverName, int port)
			: base(connectionType, serverName, port, "TWS_ToolkitWebSvc/TWS_ToolkitWebSvc.svc")
		{
		}
	}
}

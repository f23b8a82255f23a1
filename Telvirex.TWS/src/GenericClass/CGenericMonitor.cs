/*
 * Routes CTI requests for one PBX monitor type to per-device objects and runs the background work
 * around them. Settings keyed "<monitor type>-<name>" are read once in the constructor. Init then
 * supplies the domain and event provider, and Start runs each provider's start on its own thread.
 * Requests name a device by number and go to the IGenericDevice held in Devices; most answer
 * ER_DEVICE_NOT_FOUND for an unknown number, while the Web*, Start*Monitor and forward/query
 * methods may create the device first. Three synchronized queues, each paired with an
 * AutoResetEvent, feed workers that save call logs and push speaker refreshes. ReconnectThread,
 * Disconnected and RestartMonitoredDevice use a device's m_LastError to decide what to restart,
 * and Shutdown stops devices, aborts helper threads and shuts every provider down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Net.Sockets;
using System.Net.NetworkInformation;

using System.Data;
using System.Data.Common;

using System.Security.Cryptography;
using System.Text;

using System.IO;

using System.Diagnostics;

using System.Net.Mail;

using System.ServiceModel;
using System.ServiceModel.Channels;


namespace Telvirex.TWS.GenericClass
{
    [ServiceContract]

    /// <summary>
    /// CGenericMonitor : Base generic class to inherit to plug a pbx
    /// </summary>
    public class CGenericMonitor : MarshalByRefObject, IGenericMonitor
    {
		/// <summary>
		/// genericProvider : a table to list all cti&voip providers (list in pbx_providers table )
		/// </summary>
		protected Hashtable genericProvider;
		/// <summary>
		/// m_ProviderLength : cti&voip providers table length
		/// </summary>
		protected int m_ProviderLength;
		/// <summary>
		/// Fixed 2048-byte buffer that the constructor wraps in msIn and bwIn. A MemoryStream built
		/// over a supplied array cannot grow, so writing past byte 2048 through bwIn throws
		/// NotSupportedException.
		/// </summary>
		protected byte[] PduIn;
		protected MemoryStream msIn;
		protected BinaryWriter bwIn;

		/// <summary>
		/// m_domain : always DorsaLix.CDomain() (dominit.seq file , no needing in CTITWS)
		/// </summary>
		public DorsaLix.CDomain m_domain;
		protected bool m_Init = false;

		/// <summary>
		/// Loaded from the "-CallLog" parameter. addConversationInCallLogQueue queues connections
		/// only while this is true.
		/// </summary>
		public bool m_bLogIncomingCall = false;
		public bool m_bLogHistory = false;
		public bool m_bLogLocalInfo = false;
		/// <summary>
		/// Loaded from "-ExternalLog". It only takes part in deciding whether startCallLogThread
		/// creates the worker; it does not make addConversationInCallLogQueue queue anything.
		/// </summary>
		public bool m_bLogToExternalDB = false;

		//Queue to manage incoming call logging
		private Queue m_callLogQueue = Queue.Synchronized(new Queue());
		/// <summary>
		/// Holds CGenerericDeviceConversationContext items added by
		/// addConversationInSpeakerUpdateQueue and drained only by speakerUpdateThread.
		/// Queue.Synchronized wraps each Enqueue and Dequeue in a lock, and the worker's
		/// Count-then-Dequeue pair holds up because that thread is the only consumer of this
		/// private queue.
		/// </summary>
		private Queue m_speakerUpdateQueue = Queue.Synchronized(new Queue());
		/// <summary>
		/// Same shape as the queue above, filled by addQueueConversationInSpeakerUpdateQueue and
		/// drained only by speakerQueueUpdateThread.
		/// </summary>
		private Queue m_speakerQueueUpdateQueue = Queue.Synchronized(new Queue());

		/// <summary>
		/// Starts the call-log worker at most once: a non-null m_thLogIncomingCall returns at once,
		/// and when both logging flags are false no thread is created. IsBackground lets the
		/// process end without waiting for this worker.
		/// </summary>
		public void startCallLogThread()
		{
			if (m_thLogIncomingCall != null) return;
			if (m_bLogIncomingCall || m_bLogToExternalDB)
			{
				m_thLogIncomingCall = new Thread(new ThreadStart(callLogThread));
				m_thLogIncomingCall.IsBackground = true;
				m_thLogIncomingCall.Start();
			}
		}

		/// <summary>
		/// Worker loop for m_callLogQueue. The thread reads its own ThreadState, where Running is 0
		/// and Background is 4, so a live background thread reads exactly Background and the loop
		/// goes on; any added flag such as AbortRequested (128, giving 132) ends it. Each wake-up
		/// drains the whole queue, because an AutoResetEvent does not count signals: three
		/// Enqueue/Set pairs made before WaitOne returns leave one signal but three items.
		/// </summary>
		public void callLogThread()
		{
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->callLogThread->Start()");
			while (m_thLogIncomingCall.ThreadState == System.Threading.ThreadState.Running || m_thLogIncomingCall.ThreadState == System.Threading.ThreadState.Background)
			{
				m_evtCallLogQueue.WaitOne();
				while (m_callLogQueue.Count > 0)
				{
					try
					{
						// The Queue is synchronized: producers enqueue from other threads.
						object element = m_callLogQueue.Dequeue();
						// Elements of any other type are dequeued and dropped without a log line.
						if (element is CGenericConnection)
						{
							CGenericConnection conversation = element as CGenericConnection;
							TWS_Logger.CLogger.Debug("CGenericMonitor({0})->CGenericConversation->Save->Start() - param: connId={1} state={2} isSaved={3}", conversation?.m_deviceNumber ?? "", conversation?.m_connectionId ?? "", conversation?.m_currentState.ToString() ?? "", conversation?.m_IsSaved);
							// The save runs on this worker thread, so a slow save delays the items
							// behind it but not the producer that queued them.
							CGenericConnection.save(conversation, true);
							TWS_Logger.CLogger.Info("CGenericMonitor({0})->CGenericConversation->Save->End()", conversation?.m_deviceNumber ?? "");
						}
					}
					catch (ThreadAbortException)
					{
						// The runtime raises ThreadAbortException again at the end of this catch
						// block, so after the break the thread ends instead of reaching the
						// closing trace.
						TWS_Logger.ClTrace.WriteLine("Log call ThreadAbort");		// normal exit
						break;
					}
					catch (Exception ex)
					{
						// Any other failure is logged and the drain moves on to the next item, so
						// one failing save does not stop the worker.
						TWS_Logger.CLogger.Error(ex);
					}
				}
			}
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->LogIncomingCallThread->End()");
		}

		public void addConversationInCallLogQueue(CGenericConnection genericConnection)
		{
			// Producer side of the call-log worker. The debug line is written even when logging is
			// off.
			TWS_Logger.CLogger.Debug("({0})-> param: connId={1} state={2} m_bLogIncomingCall={3}", genericConnection?.m_deviceNumber ?? "",
					genericConnection?.m_connectionId ?? "", genericConnection?.m_currentState.ToString() ?? "", m_bLogIncomingCall);
			if (!m_bLogIncomingCall)
				return;
			// Enqueue comes before Set so the worker, once woken, finds the item. Items are saved
			// only after startCallLogThread has created the worker.
			m_callLogQueue.Enqueue(genericConnection);
			m_evtCallLogQueue.Set();
		}

		public void startSpeakerUpdateThread()
		{
			// Starts the user-speaker and queue-speaker workers. The two null checks are separate,
			// so a call made after one thread exists still creates the other.
			if (m_thSpeakerUpdate == null)
			{
				m_thSpeakerUpdate = new Thread(new ThreadStart(speakerUpdateThread));
				m_thSpeakerUpdate.IsBackground = true;
				m_thSpeakerUpdate.Start();
			}

			if (m_thQueueSpeakerUpdate == null)
			{
				m_thQueueSpeakerUpdate = new Thread(new ThreadStart(speakerQueueUpdateThread));
				m_thQueueSpeakerUpdate.IsBackground = true;
				m_thQueueSpeakerUpdate.Start();
			}
		}

		public void speakerUpdateThread()
		{
			//	Generic function
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->speakerUpdateThread->Start()");
			// Worker for m_speakerUpdateQueue with the same ThreadState loop and drain-all pattern
			// as callLogThread. Each context is handled while holding its device's lock. Updates
			// for one device object therefore run one at a time and do not overlap
			// speakerQueueUpdateWorkerThread, which locks the same object.
			while (m_thSpeakerUpdate.ThreadState == System.Threading.ThreadState.Running || m_thSpeakerUpdate.ThreadState == System.Threading.ThreadState.Background)
			{
				m_evtSpeakerUpdateQueue.WaitOne();
				while (m_speakerUpdateQueue.Count > 0)
				{
					try
					{
						object element = m_speakerUpdateQueue.Dequeue();
						// Only CGenerericDeviceConversationContext items are processed; anything
						// else is dropped.
						if (element is CGenerericDeviceConversationContext)
						{
							CGenerericDeviceConversationContext cgenericDeviceConversationContext = element as CGenerericDeviceConversationContext;
							CGenericConnection conversation = cgenericDeviceConversationContext.m_genericConnexion;
							lock(cgenericDeviceConversationContext.m_genericDevice)
							{
								// The producer already checked speaker 0 when queuing; this check
								// at dequeue time covers the time in between. With no speaker the
								// item is dropped and no event is sent.
								if (conversation.getGenericSpeaker(0) != null)
								{
									TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->speakerUpdateWorkerThread->Start({0}-{1}-{2})", cgenericDeviceConversationContext.m_genericDevice.m_Device, conversation.getGenericSpeaker(0).m_needUpdate, conversation.getGenericSpeaker(0).m_rawUserNumber);
									CGenericConnection.updateSpeakerInfo(conversation);

									// The reason is set to EER_Intrude only for the length of this
									// refresh event and reset to EventReasonNone right after. An
									// exception from the send leaves it at EER_Intrude.
									conversation.m_eventReason = TWS_Constants.EEventReason.EER_Intrude;
									// The refresh goes to the device's CCo list and is not sent at
									// all when that list is empty.
									CGenericCCo[] genericCCOList = cgenericDeviceConversationContext.m_genericDevice.genericCCos;
									if (genericCCOList.Length > 0)
									{
										cgenericDeviceConversationContext.m_genericDevice.sendGenericEvent(genericCCOList);
									}
									conversation.m_eventReason = TWS_Constants.EEventReason.EventReasonNone;
									TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->speakerUpdateWorkerThread->End({0})", cgenericDeviceConversationContext.m_genericDevice.m_Device);
								}
							}
						}
					}
					catch (ThreadAbortException)
					{
						TWS_Logger.ClTrace.WriteLine("CGenericMonitor->speakerUpdateThread ThreadAbort");		// normal exit
						break;
					}
					catch (Exception ex)
					{
						TWS_Logger.CLogger.Error(ex);
					}
				}
			}
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->speakerUpdateThread->End()");
		}
		public void speakerUpdateWorkerThread(object o)
		{
			//	Generic function
			CGenerericDeviceConversationContext cgenericDeviceConversationContext = o as CGenerericDeviceConversationContext;
			// One-shot form of the speaker refresh. It takes object so it matches a
			// ParameterizedThreadStart or thread-pool callback, and does the same update and
			// EER_Intrude-bracketed send as speakerUpdateThread. It locks on the connection rather
			// than the device, so it does not exclude the queued worker handling the same device.
			// A non-context argument becomes a null reference inside the try and is only logged.
			CGenericConnection conversation = null;
			try
			{
				conversation = cgenericDeviceConversationContext.m_genericConnexion;
				lock(conversation)
				{
					if (conversation.getGenericSpeaker(0) != null)
					{
						TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->speakerUpdateWorkerThread->Start({0}-{1}-{2})", cgenericDeviceConversationContext.m_genericDevice.m_Device, conversation.getGenericSpeaker(0).m_needUpdate, conversation.getGenericSpeaker(0).m_rawUserNumber);
						CGenericConnection.updateSpeakerInfo(conversation);

						conversation.m_eventReason = TWS_Constants.EEventReason.EER_Intrude;
						CGenericCCo[] genericCCOList = cgenericDeviceConversationContext.m_genericDevice.genericCCos;
						if (genericCCOList.Length > 0)
						{
							cgenericDeviceConversationContext.m_genericDevice.sendGenericEvent(genericCCOList);
						}
						conversation.m_eventReason = TWS_Constants.EEventReason.EventReasonNone;
						TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->speakerUpdateWorkerThread->End({0})", cgenericDeviceConversationContext.m_genericDevice.m_Device);
					}
				}
			}
			catch (Exception ex)
			{
				TWS_Logger.CLogger.Error(ex);
			}
		}
		public void addConversationInSpeakerUpdateQueue(ref CGenericDevice genericDevice, ref CGenericConnection genericConnexion)
		{
			// The context is built before speaker 0 is checked, and it is queued only when that
			// speaker exists, so connections without one never reach the worker. The device and
			// connection are passed on by ref to the context's constructor.
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->addConversationInSpeakerUpdateQueue()");
			CGenerericDeviceConversationContext ocgenericDeviceConversationContext = new CGenerericDeviceConversationContext(ref genericDevice, ref genericConnexion);
			if (genericConnexion.getGenericSpeaker(0) != null)
			{
				m_speakerUpdateQueue.Enqueue(ocgenericDeviceConversationContext);
				m_evtSpeakerUpdateQueue.Set();
			}

		}
		public void speakerQueueUpdateThread()
		{
			//	Generic function
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->speakerQueueUpdateThread->Start()");
			// Worker for m_speakerQueueUpdateQueue with the same loop and drain pattern. Unlike
			// the user-speaker worker it takes no device lock and makes no speaker check. Every
			// dequeued context gets updateQueueSpeakerInfo, followed by a queue event from its
			// device.
			while (m_thQueueSpeakerUpdate.ThreadState == System.Threading.ThreadState.Running || m_thQueueSpeakerUpdate.ThreadState == System.Threading.ThreadState.Background)
			{
				m_evtSpeakerQueueUpdateQueue.WaitOne();
				while (m_speakerQueueUpdateQueue.Count > 0)
				{
					try
					{
						object element = m_speakerQueueUpdateQueue.Dequeue();
						if (element is CGenerericDeviceConversationContext)
						{
							CGenerericDeviceConversationContext cgenericDeviceConversationContext = element as CGenerericDeviceConversationContext;
							CGenericConnection conversation = cgenericDeviceConversationContext.m_genericConnexion;

							TWS_Logger.ClTrace.WriteLine("speakerQueueUpdateThread()->CGenericConversation->updateSpeakerInfo->Start()");
							CGenericConnection.updateQueueSpeakerInfo(conversation);
							TWS_Logger.ClTrace.WriteLine("speakerQueueUpdateThread()->CGenericConversation->updateSpeakerInfo->End()");

							// The same temporary EER_Intrude/EventReasonNone bracketing as for user
							// speakers, around the queue event.
							conversation.m_eventReason = TWS_Constants.EEventReason.EER_Intrude;
							cgenericDeviceConversationContext.m_genericDevice.sendGenericQueueEvent();
							conversation.m_eventReason = TWS_Constants.EEventReason.EventReasonNone;
						}
					}
					catch (ThreadAbortException)
					{
						TWS_Logger.ClTrace.WriteLine("CGenericMonitor->speakerQueueUpdateThread ThreadAbort");		// normal exit
						break;
					}
					catch (Exception ex)
					{
						TWS_Logger.CLogger.Error(ex);
					}
				}
			}
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->speakerQueueUpdateThread->End()");
		}

		public void speakerQueueUpdateWorkerThread(object o)
		{
			// One-shot form of the queue-speaker refresh for ParameterizedThreadStart or
			// thread-pool use. It runs the same steps as speakerQueueUpdateThread, but under the
			// device's lock, so it cannot overlap speakerUpdateThread on the same device object.
			// Errors, including a non-context argument, are only logged.
			try
			{
				//	Generic function
				CGenerericDeviceConversationContext cgenericDeviceConversationContext = o as CGenerericDeviceConversationContext;
				lock(cgenericDeviceConversationContext.m_genericDevice)
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->speakerQueueUpdateThread->Start({0})", cgenericDeviceConversationContext.m_genericDevice.m_Device);
					CGenericConnection conversation = cgenericDeviceConversationContext.m_genericConnexion;

					TWS_Logger.ClTrace.WriteLine("speakerQueueUpdateThread()->CGenericConversation->updateSpeakerInfo->Start()");
					CGenericConnection.updateQueueSpeakerInfo(conversation);
					TWS_Logger.ClTrace.WriteLine("speakerQueueUpdateThread()->CGenericConversation->updateSpeakerInfo->End()");

					conversation.m_eventReason = TWS_Constants.EEventReason.EER_Intrude;
					cgenericDeviceConversationContext.m_genericDevice.sendGenericQueueEvent();
					conversation.m_eventReason = TWS_Constants.EEventReason.EventReasonNone;
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->speakerQueueUpdateThread->End({0})", cgenericDeviceConversationContext.m_genericDevice.m_Device);
				}
			}
			catch (Exception ex)
			{
				TWS_Logger.CLogger.Error(ex);
			}
		}
		public void addQueueConversationInSpeakerUpdateQueue(ref CGenericDevice genericDevice, ref CGenericConnection genericConnexion)
		{
			// Always queues the context, with no speaker check unlike
			// addConversationInSpeakerUpdateQueue, and then wakes the queue-speaker worker.
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->addQueueConversationInSpeakerUpdateQueue()");
			CGenerericDeviceConversationContext ocgenericDeviceConversationContext = new CGenerericDeviceConversationContext(ref genericDevice, ref genericConnexion);
			m_speakerQueueUpdateQueue.Enqueue(ocgenericDeviceConversationContext);
			m_evtSpeakerQueueUpdateQueue.Set();
		}

		/// <summary>
		/// m_Trace : level of log in file
		/// </summary>
		protected int m_Trace;
		/// <summary>
		/// bPduTrace : trace warn messages
		/// </summary>
		protected bool bPduTrace;
		/// <summary>
		/// bRawPduTrace : trace pdu message in console mode
		/// </summary>
		protected bool bRawPduTrace;

		/// <summary>
		/// Server lifecycle state. The constructor and Start set ESS_STARTING; within this class
		/// ESS_RUNNING is set only at the end of RestartMonitoredDevice, and Shutdown moves the
		/// state to ESS_STOPPING then ESS_STOPPED. StopMonitor(string), ResetMonitor(string) and
		/// WebResetDeviceMonitor refuse work unless it is ESS_RUNNING. Both watch-dog loops run
		/// until it is ESS_STOPPED.
		/// </summary>
		protected TWS_Constants.EServerStatus m_Status;
		
		protected bool m_AutoStart = false;
		/// <summary>
		/// Serial file names come from "&lt;type&gt;-SerialFile" and "&lt;type&gt;SIP-SerialFile";
		/// the second key has no dash before SIP. For a monitor type named X the defaults are
		/// "X.ser" and "XSIP.ser".
		/// </summary>
		protected string m_SerFileName;
        protected string m_SerSIPFileName;
        /// <summary>
        /// Alert text encoding, taken from the "-AlertCodepage" parameter with code page 1252 as
        /// the default. An unknown code page makes Encoding.GetEncoding throw, which stops the
        /// constructor's setup at that point.
        /// </summary>
        protected Encoding m_alerteEnc;

		protected bool m_doReverveOnSupervisor = false;

		protected bool m_bDelayedInfo = false;
		protected bool m_bDelayedAlertSupervisor = false;
		protected bool m_bCallGuidGenerator = false;
		protected bool m_bRedListEnabled;

		/// <summary>
		/// Type-of-service value from "-TCPTOS", default 0. It is copied into each provider's
		/// m_tosValue just before that provider is started.
		/// </summary>
		protected int m_tosValue = 0;
		protected bool m_restoreMonitoredDevice;

		/// <summary>
		/// True only when the constructor ran its whole parameter and object setup without an
		/// exception.
		/// </summary>
		protected bool bInit;
		public bool bEnabledSupervisor = false;

		protected int iRawPduCounter = 0;

		public delegate void RestartEvent(string cpNumber);
		public RestartEvent m_RestartEvent;

		public delegate void DisconnectedEvent(string guid);
		/// <summary>
		/// Invoked by Disconnected with the disconnected provider's guid, after the affected
		/// devices have been marked; a null delegate is skipped.
		/// </summary>
		public DisconnectedEvent m_DisconnectedEvent;

		#region ThreadManagement
		/// <summary>
		/// Call-log worker. A non-null value stops startCallLogThread from creating a second one;
		/// Shutdown aborts it and waits up to 5 s for it.
		/// </summary>
		protected Thread	m_thLogIncomingCall;

		protected Thread	m_thSpeakerUpdate = null;

		protected Thread	m_thQueueSpeakerUpdate = null;

		/// <summary>
		/// Reconnect worker created by StartReconnectThread. Shutdown aborts it, waits up to 5 s
		/// and sets the field back to null.
		/// </summary>
		protected Thread	m_thReconnect = null;
		protected bool	m_RestoreMonitor = false;
		protected string  m_pduDeviceToTrace = null;

		protected UdpClient WebClientUDPSender;

		protected Queue	m_nextDeviceToReconnect;

		/// <summary>
		/// All these events are created unsignaled in the constructor. Being AutoResetEvents, each
		/// Set releases a single WaitOne and then resets.
		/// </summary>
		protected AutoResetEvent m_evtMonitorStarted;
		protected AutoResetEvent m_evtCallLogQueue;
		protected AutoResetEvent m_evtSpeakerUpdateQueue;
		protected AutoResetEvent m_evtSpeakerQueueUpdateQueue;
		/// <summary>
		/// Start and StartOneProvider wait on this for up to 10 s after starting an AIRSPAN
		/// provider; a timeout is not treated as an error.
		/// </summary>
		protected AutoResetEvent m_evtProviderStarted;
		protected AutoResetEvent m_evtSendAlert;
		/// <summary>
		/// After a device restart, ReconnectThread and RestartMonitoredDevice wait on this for up
		/// to 2 s. RestartMonitoredDevice resets it before each device so a leftover signal cannot
		/// cut the next wait short.
		/// </summary>
		protected AutoResetEvent m_evtServiceCx;
		protected Thread	m_thAudit = null;
		/// <summary>
		/// Audit interval in milliseconds (5000 = 5 s). Shutdown aborts m_thAudit and waits up to 5
		/// s for it.
		/// </summary>
		protected int	m_AuditTimer = 5000;
		protected int	auditLost = 0;


		/// <summary>
		/// Device table keyed by device number. This class uses it as a dictionary (indexer,
		/// Contains, Remove, DictionaryEntry enumeration), by position (Count, GetByIndex) and
		/// through SyncRoot. ReconnectThread and WatchDogCallThread also cast it to SortedList, so
		/// the runtime object must be one for those two to work.
		/// </summary>
		protected IGenericDeviceList Devices;
		/// <summary>
		/// Event provider stored by Init. It is handed to every CGenericApplication built for a new
		/// device and used by SendMessageEvent, so the methods that create devices need Init to
		/// have run first.
		/// </summary>
		protected CGenericEventProvider m_genericEventProvider;
		#endregion

		protected TWS_Constants.EMonitorType m_monitorType;
		/// <summary>
		/// When true, the web start methods reset a device's connections before deciding whether to
		/// start it.
		/// </summary>
		protected bool m_autoResetConnection;
		/// <summary>
		/// From "-AutoResetMonitor". StartMonitor passes it to device.StartMonitor, and in the web
		/// start methods it forces a start even for a device that already exists.
		/// </summary>
		protected bool m_bAutoResetMonitor = false;
		/// <summary>
		/// Copied onto each device by the two-argument WebStartCTIMonitor and by
		/// WebStartCTIMonitorUserOneDevice. m_bAutoClearedOnDisconnect is copied only by the
		/// latter.
		/// </summary>
		protected bool m_bAutoAnswserPickupCall = false;
		protected bool m_bAutoClearedOnDisconnect = false;

		protected CWebSupervisorClientList m_WebSupervisorClients = new CWebSupervisorClientList();

		public DorsaLix.CApplication[] m_applicationsList = null;

		/// <summary>
		/// Number of the last device that a web start method passed to StartMonitor. It is set
		/// before the start, so it holds even when that start fails.
		/// </summary>
		public string currentStartMonitor = null;

		public TWS_Constants.EMonitorType MonitorType
		{
			get { return m_monitorType; }
			set { }
		}

		/// <summary>
		/// Device numbers waiting for virtual SIP registration. StartVirtualSipRegisterThread
		/// creates the list and WebRegisterVirtualSip adds to it. An entry is removed when its
		/// device is started through WebStartCTIMonitorUserOneDevice or unregistered through
		/// WebUnRegisterVirtualSip.
		/// </summary>
		protected List<string> virtualSipDevice;
		protected Thread	m_thVirtualSipDeviceRegister = null;

        public CGenericMonitor(TWS_Constants.EMonitorType monitorType)
		{
			if(m_Init != true)
			{
				// Reads every setting for the given monitor type and builds the buffers, queues
				// and events. Init must be called afterwards to set the real domain and event
				// provider.
				TWS_Logger.ClTrace.WriteLine("CGenericMonitor->CGenericMonitor()");
				m_Status = TWS_Constants.EServerStatus.ESS_STARTING;

				m_monitorType = monitorType;
				try
				{ 
				// The lease comes from the MarshalByRefObject lifetime service. Its settings are
				// only traced; nothing here changes them.
				System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)InitializeLifetimeService();
				TWS_Logger.ClTrace.WriteLine("Lease InitialLeaseTime: {0}",lease.InitialLeaseTime);
				TWS_Logger.ClTrace.WriteLine("Lease RenewOnCallTime: {0}",lease.RenewOnCallTime);
				TWS_Logger.ClTrace.WriteLine("Lease SponsorshipTimeout: {0}",lease.SponsorshipTimeout);

					TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->CGenericMonitor()->TODO");
                    // Each key is the monitor type's enum name, a dash and the setting name. For a
                    // type named X the PDU trace flag is read from "X-StartPduTrace", with default
                    // false.
                    bPduTrace = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>(m_monitorType.ToString() + "-StartPduTrace", false);
                    bRawPduTrace = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>(m_monitorType.ToString() + "-StartRawPduTrace", false);
                    m_AutoStart = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>(m_monitorType.ToString() + "-AutoStartDevice", false);
                    m_SerFileName = TWS_Context.CContext.Controllers.Parameters.GetValue<string>(m_monitorType.ToString() + "-SerialFile", m_monitorType.ToString() + ".ser");
                    m_SerSIPFileName = TWS_Context.CContext.Controllers.Parameters.GetValue<string>(m_monitorType.ToString() + "SIP-SerialFile", m_monitorType.ToString() + "SIP.ser");
                    m_alerteEnc = Encoding.GetEncoding(TWS_Context.CContext.Controllers.Parameters.GetValue<int>(m_monitorType.ToString() + "-AlertCodepage", 1252));

                    m_doReverveOnSupervisor = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>(m_monitorType.ToString() + "-ReverseNameSupervisor", true);
                    m_bDelayedInfo = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>(m_monitorType.ToString() + "-DelayedInfo", false);
                    m_bDelayedAlertSupervisor = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>(m_monitorType.ToString() + "-DelayedAlertSupervisor", false);
                    m_bCallGuidGenerator = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>(m_monitorType.ToString() + "-CallGuidGenerator", false);

                    // Call and history logging default to on and external logging to off, so with
                    // no parameters set, addConversationInCallLogQueue queues connections.
                    m_bLogIncomingCall = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>(m_monitorType.ToString() + "-CallLog", true);
                    m_bLogHistory = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>(m_monitorType.ToString() + "-HistoryLog", true);
                    m_bLogToExternalDB = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>(m_monitorType.ToString() + "-ExternalLog", false);

                    m_bRedListEnabled = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>(m_monitorType.ToString() + "-RedListEnabled", true);

                    m_tosValue = TWS_Context.CContext.Controllers.Parameters.GetValue<int>(m_monitorType.ToString() + "-TCPTOS", 0);

                    m_bAutoResetMonitor = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>(m_monitorType.ToString() + "-AutoResetMonitor", false);
                    m_bAutoAnswserPickupCall = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>(m_monitorType.ToString() + "-AutoAnswserPickupCall", false);
                    m_bAutoClearedOnDisconnect = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>(m_monitorType.ToString() + "-AutoClearedOnDisconnect", false);

                    m_applicationsList = TWS_Context.CContext.Controllers.Admin.GetAllApplications();
                    // Placeholder domain. Init(provider, domain) replaces it with the caller's
                    // domain, and Init(provider) replaces it with another new CDomain.
                    m_domain = new DorsaLix.CDomain();

					this.PduIn = new byte[2048];
					this.msIn = new MemoryStream(PduIn);
					this.bwIn = new BinaryWriter(msIn);

					m_nextDeviceToReconnect = new Queue();

					// The events start unsignaled, so each worker blocks at its first WaitOne
					// until a producer calls Set.
					m_evtMonitorStarted = new AutoResetEvent(false);
					m_evtCallLogQueue = new AutoResetEvent(false);
					m_evtSpeakerUpdateQueue = new AutoResetEvent(false);
					m_evtSpeakerQueueUpdateQueue = new AutoResetEvent(false);
					m_evtSendAlert = new AutoResetEvent(false);
					m_evtServiceCx = new AutoResetEvent(false);
					m_evtProviderStarted = new AutoResetEvent(false);

					bInit = true;
				}
				catch (Exception ex)
				{
					// A failure is logged and every later field keeps its default (null or false),
					// with bInit still false. The object is still returned to the caller.
					TWS_Logger.CLogger.Error(ex);
				}
			}
		}

		protected void writeException(Exception ex, string source, string device)
		{
			// Writes each failure twice, both tagged with the domain name and device: a short line
			// with the message goes to the trace, and a full entry with source and stack trace
			// goes to the event log as Error.
			TWS_Logger.ClTrace.WriteLine("CGenricMonitor({0}-{1})->" + source + "->Exception: {2}",m_domain.Name, device, ex.Message);
			TWS_Logger.ClTraceEvt.WriteEvt("CGenricMonitor({0}-{1})->" + source + "->Exception:: {2}\n{3}\n{4}", EventLogEntryType.Error,
				m_domain.Name, device, ex.Message,ex.Source, ex.StackTrace);
		}

		/// <summary>Initialize CGenericMonitor
		/// </summary>
		public  virtual void Init(CGenericEventProvider genericEventProvider)
		{
			// Sets a fresh domain and stores the event provider; unlike the two-argument overload
			// it returns nothing.
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor->Init()");
			m_domain	=	new DorsaLix.CDomain();
			m_genericEventProvider = genericEventProvider;
		}
		public  virtual int	Init(CGenericEventProvider genericEventProvider, DorsaLix.CDomain domain)
		{
			// Stores the caller's domain and event provider and always returns 0. domain must be
			// non-null, since its Guid and Name are traced right away.
			m_domain		=	domain;
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor->Init()({0} - {1})",m_domain.Guid,m_domain.Name);	
			m_genericEventProvider = genericEventProvider;
			return 0;
		}

		/// <summary>
		/// Start monitor 
		/// </summary>
		/// <param name="RestoreMonitor">if true, monitoring will restart (devices) after it was stop </param>
		/// <returns></returns>
		public  virtual bool Start(bool RestoreMonitor, string pbxLinkGuid = "")
		{
			// Returns false only when the provider table is missing. Otherwise the result is true,
			// including when a provider failed or an exception stopped the loop, because failures
			// here are only logged through writeException.
			if(genericProvider == null)	return false;

			TWS_Logger.ClTrace.WriteLine("CGenericMonitor->Start(restore: {0})", RestoreMonitor);
			// Provider starting

			m_RestoreMonitor = RestoreMonitor;

			m_Status = TWS_Constants.EServerStatus.ESS_STARTING;
			try
			{
				// An empty pbxLinkGuid starts every provider; otherwise only the one whose m_Id
				// equals it exactly, case included. With providers "A" and "B", Start(false)
				// starts both, Start(false, "B") starts only "B", and Start(false, "b") starts
				// none.
				foreach (IGenericProvider igenericProvider in genericProvider.Values)
				{
					if (string.IsNullOrEmpty(pbxLinkGuid) || igenericProvider.m_Id == pbxLinkGuid)
					{
						// Providers whose m_maxDevices is 0 are not started.
						if (igenericProvider.m_maxDevices != 0)
						{
							igenericProvider.m_tosValue = m_tosValue;
							// Each provider's Start runs on its own background thread and the loop
							// waits at most 5 s for it, so providers start one after another. A
							// provider whose start hangs keeps running on its thread while the
							// loop moves on. Three providers that each take longer than 5 s hold
							// the loop for about 15 s.
							Thread thStartProvider = new Thread(new ThreadStart(igenericProvider.Start))
							{
								IsBackground = true
							};
							thStartProvider.Start();
							thStartProvider.Join(5000);

							// AIRSPAN providers add a wait of up to 10 s for m_evtProviderStarted,
							// so one slow AIRSPAN provider can hold the loop for about 15 s.
							if (igenericProvider.m_pbxType == TWS_Constants.EPbxType.AIRSPAN)
							{
								TWS_Logger.ClTrace.WriteLine("CGenericMonitor->Start()->Waitfor->m_evtProviderStarted");
								m_evtProviderStarted.WaitOne(10000, false);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// An exception thrown on this thread ends the loop, so later providers in the
				// table are not started. Exceptions inside a provider's own Start happen on its
				// thread and never reach this catch.
				writeException(e, "Start()", "");
			}
			return true;
		}

		public virtual bool StartOneProvider(IGenericProvider provider)
		{
			// Runs the same start sequence as Start for one provider. The table only has to be
			// non-null; membership of the provider in it is not checked. A provider with
			// m_maxDevices 0 counts as success without being started.
			if (genericProvider == null)
				return false;

			TWS_Logger.ClTrace.WriteLine("CGenericMonitor->StartOneProvider({0})", provider.m_Id);
			if (provider.m_maxDevices == 0)
				return true;
			provider.m_tosValue = m_tosValue;
			Thread thStartProvider = new Thread(new ThreadStart(provider.Start)) { IsBackground = true };
			thStartProvider.Start();
			thStartProvider.Join(5000);

			if (provider.m_pbxType == TWS_Constants.EPbxType.AIRSPAN)
			{
				TWS_Logger.ClTrace.WriteLine("CGenericMonitor->Start()->Waitfor->m_evtProviderStarted");
				m_evtProviderStarted.WaitOne(10000, false);
			}
			return true;
		}

		/// <summary>
		/// Shutdown : the CGenericMonitor
		/// </summary>
		public void Shutdown()
		{
			// Orderly stop in this order: notify non-user devices under the device table lock,
			// then abort the audit and reconnect threads. In the finally it aborts the call-log
			// thread and shuts every provider down while m_Status goes from ESS_STOPPING to
			// ESS_STOPPED. Each abort is followed by a wait of at most 5 s.
			TWS_Logger.ClTrace.WriteLine("CMonitor->Shutdown()");
			try
			{
				lock (this.Devices.SyncRoot)
				{
					foreach (DictionaryEntry de in Devices)
					{
						// User devices are skipped; every other device is sent MESE_Service_Stop
						// and has it recorded as its last error.
						if (((CGenericDevice)de.Value).m_DeviceType != TWS_Constants.EServiceDeviceType.EST_USER)
						{
							// INTERACTION devices already marked MESE_Service_Down have their
							// monitoring stopped before the stop event is sent.
							if (((CGenericDevice)de.Value).m_LastError == TWS_Constants.EServerError.MESE_Service_Down 
								&& ((CGenericDevice)de.Value).m_pbxType == TWS_Constants.EPbxType.INTERACTION)
							{
								// Process Interaction virtual device (CG...) misc stop/star during startup
								((CGenericDevice)de.Value).StopMonitor();
							}
							((CGenericDevice)de.Value).WebClientSendServerErrorEvent(TWS_Constants.EServerError.MESE_Service_Stop);
							((CGenericDevice)de.Value).m_LastError = TWS_Constants.EServerError.MESE_Service_Stop;
						}
					}
				}
				if (m_thAudit != null)
				{
					m_thAudit.Abort();
					m_thAudit.Join(5000);
					m_thAudit = null;
				}

				if (m_thReconnect != null)
				{
					m_thReconnect.Abort();
					m_thReconnect.Join(5000);
					// Clearing the field lets StartReconnectThread create a new worker later.
					m_thReconnect = null;
				}
			}
			catch (Exception ex)
			{
				TWS_Logger.CLogger.Error(ex);
			}
			finally
			{
				// The finally runs even when the device loop threw, so providers are shut down in
				// every case.
				if (m_thLogIncomingCall != null)
				{
					m_thLogIncomingCall.Abort();
					m_thLogIncomingCall.Join(5000);
				}

				// Provider shutdown (their child objects will alos be shutdown )
				m_Status = TWS_Constants.EServerStatus.ESS_STOPPING;
				// Every value in the provider table must be a
				// Telvirex.TWS.Server.CGenericProvider. A value of another type throws
				// InvalidCastException out of Shutdown and leaves m_Status at ESS_STOPPING.
				foreach (Object provider in genericProvider.Values)
				{
					((Telvirex.TWS.Server.CGenericProvider)provider).Shutdown();
				}
				// ESS_STOPPED is the state that ends both watch-dog loops.
				m_Status = TWS_Constants.EServerStatus.ESS_STOPPED;
			}
		}

		public bool isMyProvider(string Id)
		{
			// True when the id is a key of the provider table. The Hashtable compares keys with
			// their own Equals, so string ids match case-sensitively.
			if (genericProvider.ContainsKey(Id))
			{
				return true;
			}
			return false;
		}

		public TWS_Constants.EError SetNextActionCall(string szCall, string szDevice, string szAction)
		{
			// Pattern shared by the call-control methods that follow: find the device by number
			// with GetDevice, pass the request on and return the device's result. An unknown
			// number gives ER_DEVICE_NOT_FOUND, and no device is created on this path.
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->SetNextActionCall({0}-{1}-{2})",szCall,szDevice,szAction);
			IGenericDevice device = GetDevice(szDevice);
			if(device != null)
				return device.SetNextActionCall(szCall,szAction);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError SetNextActionCallActive(string szDevice, string szAction)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->SetNextActionCall({0}-{1})",szDevice,szAction);
			IGenericDevice device = GetDevice(szDevice);
			if(device != null)
				return device.SetNextActionCallActive(szAction);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public string GetNextActionCall(string szCall, string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->GetNextActionCall({0}-{1})",szCall,szDevice);
			IGenericDevice device = GetDevice(szDevice);
			if(device != null)
				return device.GetNextActionCall(szCall);
			return null;
		}
		public string GetNextActionCallActive(string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor->GetNextActionCall({0})",szDevice);
			IGenericDevice device = GetDevice(szDevice);
			if(device != null)
				return device.GetNextActionCallActive();
			return null;
		}

		/// <summary>
		/// Start monitoring one device
		/// </summary>
		/// <param name="device">IGenericDevice</param>
		/// <returns>EError</returns>
		public TWS_Constants.EError StartMonitor(IGenericDevice genericDevice)
		{
			// Starts monitoring one device after a chain of guards. A null device or the number
			// "0000" gives ER_DEVICE_NOT_FOUND. An AVAYA queue is not monitored: it is marked
			// SE_ServicesDown, its connections are reset and ER_None is returned. If GetMyProvider
			// finds no provider the result is ER_DEVICE_CANT_MONITOR. Otherwise connections are
			// reset, non-SIP devices send their current last error to web clients, and the device
			// starts with m_bAutoResetMonitor. Exceptions give ER_Failure.
			try
			{
				if (genericDevice != null && genericDevice.m_Device != "0000")
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->StartMonitor({1})", m_domain.Name, genericDevice.m_Device);
					if (genericDevice.m_pbxType == TWS_Constants.EPbxType.AVAYA && genericDevice.m_DeviceType == TWS_Constants.EServiceDeviceType.EST_QUEUE)
					{
						genericDevice.m_LastError = TWS_Constants.EServerError.SE_ServicesDown;
						genericDevice.ResetConnections();
						return TWS_Constants.EError.ER_None;
					}

					// The call goes through IGenericMonitor, so whichever GetMyProvider the
					// runtime object maps to that interface, including a subclass override,
					// decides whether the device can be monitored.
					if ((this as IGenericMonitor).GetMyProvider(genericDevice, true) == null)
						return TWS_Constants.EError.ER_DEVICE_CANT_MONITOR;

					genericDevice.ResetConnections();

					/*
					 * For audit, send actual event to web client
					 */
					if (genericDevice.m_ProtocolType != TWS_Constants.EProtocol.SIP)
						genericDevice.WebClientSendServerErrorEvent(genericDevice.m_LastError);

					genericDevice.StartMonitor(m_bAutoResetMonitor);
				}
				else
					return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
			}
			catch (Exception ex)
			{
				writeException(ex, "StartMonitor()", genericDevice.m_Device);
				return TWS_Constants.EError.ER_Failure;
			}
			return TWS_Constants.EError.ER_None;
		}

		public TWS_Constants.EError StartMonitorOnly(IGenericDevice genericDevice)
		{
			// Same guards and steps as StartMonitor(IGenericDevice), ending with
			// device.StartMonitorOnly(true) instead of StartMonitor.
			try
			{
				if (genericDevice != null && genericDevice.m_Device != "0000")
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->StartMonitorOnly({1})", m_domain.Name, genericDevice.m_Device);
					if (genericDevice.m_pbxType == TWS_Constants.EPbxType.AVAYA && genericDevice.m_DeviceType == TWS_Constants.EServiceDeviceType.EST_QUEUE)
					{
						genericDevice.m_LastError = TWS_Constants.EServerError.SE_ServicesDown;
						genericDevice.ResetConnections();
						return TWS_Constants.EError.ER_None;
					}

					if ((this as IGenericMonitor).GetMyProvider(genericDevice, true) == null)
						return TWS_Constants.EError.ER_DEVICE_CANT_MONITOR;

					genericDevice.ResetConnections();

					/*
					 * For audit, send actual event to web client
					 */
					if (genericDevice.m_ProtocolType != TWS_Constants.EProtocol.SIP)
						genericDevice.WebClientSendServerErrorEvent(genericDevice.m_LastError);

					genericDevice.StartMonitorOnly(true);
				}
				else
					return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
			}
			catch (Exception ex)
			{
				writeException(ex, "StartMonitorOnly()", genericDevice.m_Device);
				return TWS_Constants.EError.ER_Failure;
			}
			return TWS_Constants.EError.ER_None;
		}

		public TWS_Constants.EError StartAdminMonitor(IGenericDevice genericDevice, string pbxLinkGuid = "")
		{
			// Admin variant of StartMonitor with two extra gates and a fixed StartMonitor(true).
			// When pbxLinkGuid is given, the device's provider id must equal it ignoring case:
			// provider "AB12" passes for "ab12" and fails for "cd34" with ER_DEVICE_CANT_MONITOR.
			try
			{
				if (genericDevice != null && genericDevice.m_Device != "0000")
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->StartAdminMonitor({1})", m_domain.Name, genericDevice.m_Device);
					if (genericDevice.m_pbxType == TWS_Constants.EPbxType.AVAYA && genericDevice.m_DeviceType == TWS_Constants.EServiceDeviceType.EST_QUEUE)
					{
						genericDevice.m_LastError = TWS_Constants.EServerError.SE_ServicesDown;
						genericDevice.ResetConnections();
						return TWS_Constants.EError.ER_None;
					}

					string providerName = (this as IGenericMonitor).GetMyProvider(genericDevice, true);
					if (string.IsNullOrEmpty(providerName) || (!string.IsNullOrEmpty(pbxLinkGuid) && providerName.ToLower() != pbxLinkGuid.ToLower()))
						return TWS_Constants.EError.ER_DEVICE_CANT_MONITOR;

					genericDevice.ResetConnections();

					// && binds tighter than ||, so this reads: user disabled, or (provider
					// protocol NONE and ALCATEL4400 and SIP device). Either case returns ER_None
					// after the connections were reset, without starting monitoring. The as casts
					// need a CGenericDevice with a provider; otherwise the null access ends in the
					// catch with ER_Failure.
					if (!((genericDevice as CGenericDevice).m_UserEnabled)||
						((genericDevice as CGenericDevice).m_provider).m_ProtocolType==TWS_Constants.EProtocol.NONE&&
						genericDevice.m_pbxType == TWS_Constants.EPbxType.ALCATEL4400 && genericDevice.m_ProtocolType == TWS_Constants.EProtocol.SIP)
					{
						TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->StartAdminMonitor({0}) user not enabled or this not a CSTA device, this is a SIP OneNumber on Aastra PBX", genericDevice.m_Device);
						return TWS_Constants.EError.ER_None;
					}

					/*
					 * For audit, send actual event to web client
					 */
					if (genericDevice.m_ProtocolType != TWS_Constants.EProtocol.SIP)
						genericDevice.WebClientSendServerErrorEvent(genericDevice.m_LastError);

					genericDevice.StartMonitor(true);
				}
				else
					return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
			}
			catch (Exception ex)
			{
				writeException(ex, "StartMonitor()", genericDevice.m_Device);
				return TWS_Constants.EError.ER_Failure;
			}
			return TWS_Constants.EError.ER_None;
		}


		public TWS_Constants.EError StartAdminVoipMonitor(IGenericDevice genericDevice)
		{
			try
			{
				// VoIP admin start: only the "0000" and provider guards apply, with no AVAYA-queue
				// or user-enabled gate, followed by StartMonitor(true).
				if (genericDevice != null && genericDevice.m_Device != "0000")
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->StartAdminVoipMonitor({1})", m_domain.Name, genericDevice.m_Device);

					if ((this as IGenericMonitor).GetMyProvider(genericDevice, true) == null)
						return TWS_Constants.EError.ER_DEVICE_CANT_MONITOR;
					
					genericDevice.ResetConnections();

					if (genericDevice.m_ProtocolType != TWS_Constants.EProtocol.SIP)
						genericDevice.WebClientSendServerErrorEvent(genericDevice.m_LastError);

					genericDevice.StartMonitor(true);
				}
				else
					return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
			}
			catch (Exception ex)
			{
				writeException(ex, "StartMonitor()", genericDevice.m_Device);
				return TWS_Constants.EError.ER_Failure;
			}
			return TWS_Constants.EError.ER_None;
		}

		/// <summary>
		/// Stop monitoring one device
		/// </summary>
		/// <param name="device">IGenericDevice</param>
		/// <returns>EError</returns>
		public TWS_Constants.EError StopMonitor(IGenericDevice genericDevice)
		{

			try
			{
				// Stops monitoring but, unlike StopMonitor(string), leaves the device in Devices
				// and does not look at m_Status.
				if (genericDevice != null)
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->StopMonitor({1}", m_domain.Name, genericDevice.m_Device);

					genericDevice.StopMonitor();
				}
				else
					return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
			}
			catch (Exception ex)
			{
				writeException(ex, "StopMonitor()", genericDevice.m_Device);
				return TWS_Constants.EError.ER_Failure;
			}
			return TWS_Constants.EError.ER_None;
		}
		public TWS_Constants.EError ResetMonitor(IGenericDevice genericDevice)
		{

			try
			{
				// Asks the device to reset its monitoring, with no m_Status gate, unlike
				// ResetMonitor(string).
				if (genericDevice != null)
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->ResetMonitor({1}", m_domain.Name, genericDevice.m_Device);
					genericDevice.ResetMonitor();
				}
				else
					return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
			}
			catch (Exception ex)
			{
				writeException(ex, "ResetMonitor()", genericDevice.m_Device);
				return TWS_Constants.EError.ER_Failure;
			}
			return TWS_Constants.EError.ER_None;
		}

		public TWS_Constants.EError WebStartCTIMonitor(string szApp, string szDevice, string szIpClient, int iPort, int iAlertType)
		{
			// Older web start. Under the instance lock it finds the device or creates it as
			// EST_GROUP. It starts the device only when it was created here or m_bAutoResetMonitor
			// is set, then sends the current last error. szIpClient and iPort are only traced, and
			// every path that ends without an exception returns ER_FUNCTION_DEPRECATED.
			bool bStart = false;
			lock (this)
			{
				try
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebStartCTIMonitor({1}-{2}-{3}-{4})", m_domain.Name, szApp, szDevice, szIpClient, iPort);
					IGenericDevice device = (IGenericDevice)Devices[szDevice];

					if (device == null)
					{
						CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
						device = Devices.createDevice(szDevice, m_domain, TWS_Constants.EServiceDeviceType.EST_GROUP, ref genericApplication);
						bStart = true;
					}
					else
					{
						device.getMyProperties();
					}

					if (m_autoResetConnection)
						device.ResetConnections();

					if (bStart || m_bAutoResetMonitor)
					{
						(this as IGenericMonitor).StartMonitor(device);
					}

					device.WebClientSendServerErrorEvent(device.m_LastError);

					// An existing device whose last error is SE_ServicesDown also resends the
					// generic event for its CCo list.
					if (!bStart && device.m_LastError == TWS_Constants.EServerError.SE_ServicesDown)
					{
						(device as CGenericDevice).sendGenericEvent((device as CGenericDevice).genericCCos);
					}
					// The voicemail count is pushed only for the "TWS-CAL" application and only
					// when m_VMTWSFIRST is false. A count of 1 is sent as
					// "<numberMsg>*</numberMsg>" and a count of 4 as "<numberMsg>4</numberMsg>"; a
					// count of 0 sends nothing.
					if (!device.m_VMTWSFIRST && device.m_vmNumberOfMessage > 0 && szApp == "TWS-CAL")
					{
						if (device.m_vmNumberOfMessage == 1)
							device.m_genericApplication.m_genericEventProvider.sendGenericEvent(new CGenericEvent(TWS_Constants.EEventType.EtNUMBER_MESSAGE_CHANGE, device.m_UserGuid, device.m_DeviceGuid, device.m_Device, "<numberMsg>*</numberMsg>"), true);
						else
							device.m_genericApplication.m_genericEventProvider.sendGenericEvent(new CGenericEvent(TWS_Constants.EEventType.EtNUMBER_MESSAGE_CHANGE, device.m_UserGuid, device.m_DeviceGuid, device.m_Device, "<numberMsg>" + device.m_vmNumberOfMessage.ToString() + "</numberMsg>"), true);
					}

					return TWS_Constants.EError.ER_FUNCTION_DEPRECATED;
				}
				catch (Exception ex)
				{
					writeException(ex, "WebStartCTIMonitor()", szDevice);
					return TWS_Constants.EError.ER_Failure;
				}
			}
		}
		public TWS_Constants.EError WebStartCTIMonitor(string szApp, string szDevice)
		{
			// Two-argument web start, run under the instance lock after the device is found or
			// created. A disabled user returns ER_REQUEST_CANT_BE_DONE, and a device created just
			// before stays in Devices. Otherwise the device is started when it is new, when
			// m_bAutoResetMonitor is set, when it is SIP or LCS, or when its last error is
			// anything but SE_ServicesDown. Only an existing non-SIP, non-LCS device that is down
			// skips the start and gets its error and starting events resent instead.
			bool bStart = false;
			lock (this)
			{
				try
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebStartCTIMonitor({1}-{2})", m_domain.Name, szApp, szDevice);
					IGenericDevice device = (IGenericDevice)Devices[szDevice];

					if (device == null)
					{
						CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
						device = Devices.createDevice(szDevice, m_domain, TWS_Constants.EServiceDeviceType.EST_GROUP, ref genericApplication);
						bStart = true;
					}
					else
					{
						device.getMyProperties();
					}

					if (m_autoResetConnection)
						device.ResetConnections();
					CGenericDevice cDevice = (device as CGenericDevice);
					//For MSR user , they need to have MSRUser element in authorization.
					if (!cDevice.m_UserEnabled)
					{
						TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->WebStartCTIMonitorUserOneDevice()-> user null or user not enabled");
						return TWS_Constants.EError.ER_REQUEST_CANT_BE_DONE;
					}

					if (bStart || m_bAutoResetMonitor || device.m_ProtocolType == TWS_Constants.EProtocol.SIP || device.m_DeviceType == TWS_Constants.EServiceDeviceType.EST_LCS || device.m_LastError != TWS_Constants.EServerError.SE_ServicesDown)
					{
						currentStartMonitor = device.m_Device;
						(this as IGenericMonitor).StartMonitor(device);
					}
					else
					{
						cDevice.WebClientSendServerErrorEvent(cDevice.m_LastError);
						if (device.m_LastError == TWS_Constants.EServerError.SE_ServicesDown)
							cDevice.sendGenericEventWhenStarting(cDevice.genericCCos);
					}
					cDevice.m_autoAnswserPickupCall = m_bAutoAnswserPickupCall;
					// Checked after the start decision: a device still on MESE_LineError is reset
					// and started again, so a device whose start above left that error gets a
					// second attempt in the same call.
					if (device.m_LastError == TWS_Constants.EServerError.MESE_LineError)
					{
						device.ResetConnections();
						(this as IGenericMonitor).StartMonitor(device);
					}
					if (!device.m_VMTWSFIRST && device.m_vmNumberOfMessage > 0 && szApp == "TWS-CAL")
					{
						if (device.m_vmNumberOfMessage == 1)
							device.m_genericApplication.m_genericEventProvider.sendGenericEvent(new CGenericEvent(TWS_Constants.EEventType.EtNUMBER_MESSAGE_CHANGE, device.m_UserGuid, device.m_DeviceGuid, device.m_Device, "<numberMsg>*</numberMsg>"), true);
						else
							device.m_genericApplication.m_genericEventProvider.sendGenericEvent(new CGenericEvent(TWS_Constants.EEventType.EtNUMBER_MESSAGE_CHANGE, device.m_UserGuid, device.m_DeviceGuid, device.m_Device, "<numberMsg>" + device.m_vmNumberOfMessage.ToString() + "</numberMsg>"), true);
					}

					return TWS_Constants.EError.ER_None;
				}
				catch (Exception ex)
				{
					writeException(ex, "WebStartCTIMonitor()", szDevice);
					return TWS_Constants.EError.ER_Failure;
				}
			}
		}

		public TWS_Constants.EError WebStartCTIMonitorUserOneDevice(DorsaLix.CContact user, DorsaLix.CDevice device)
		{
			// Per-device start for a user, usually reached from the token method. The user must be
			// non-null and, when it is a user with UserInfos, enabled; a null UserInfos does not
			// block. A device listed in virtualSipDevice is taken off the list, and its virtual
			// SIP registration is undone once the device object exists. The start rules match the
			// two-argument WebStartCTIMonitor, and a failure returns ER_Failure for this device
			// only.
			TWS_Constants.EError eReturn = TWS_Constants.EError.ER_None;
			//For MSR user , they need to have MSRUser element in authorization.
			if (user == null || (user.IsUser && user.UserInfos != null && user.UserInfos.Enabled == false))
			{
				TWS_Logger.ClTrace.WriteLine("CGenericMonitor()" + "->" + "WebStartCTIMonitorUserOneDevice()-> user null or user not enabled");
				return TWS_Constants.EError.ER_REQUEST_CANT_BE_DONE;
			}
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()" + "->" + "WebStartCTIMonitorUserOneDevice()->Enter {0}", user.UserInfos?.Username);

			try
			{
				bool bStart = false;
				bool bVirtualSipSet = false;

				TWS_Logger.ClTrace.WriteLine("WebStartCTIMonitorUserOneDevice()->virtualSipDevice.Contains()-> {0}", user.UserInfos?.Username);

				// The number leaves the list here, so a later call for the same number does not
				// undo the registration a second time.
				if (virtualSipDevice != null && virtualSipDevice.Contains(device.Number))
				{
					virtualSipDevice.Remove(device.Number);
					bVirtualSipSet = true;
				}

				IGenericDevice iDevice = (IGenericDevice)Devices[device.Number];
				CGenericDevice cDevice = null;

				if (iDevice == null)
				{
					TWS_Logger.ClTrace.WriteLine("WebStartCTIMonitorUserOneDevice()->Devices.createDevice()-> {0}", user.UserInfos?.Username);
					CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
					// A new device is built from the user and device records, not from the number
					// alone as in the string-based creators.
					iDevice = Devices.createDevice(user, device, m_domain, ref genericApplication);
					bStart = true;
				}
				else
				{
					TWS_Logger.ClTrace.WriteLine("WebStartCTIMonitorUserOneDevice()->iDevice.getMyProperties()-> {0}", user.UserInfos?.Username);
					iDevice.getMyProperties();
				}
				TWS_Logger.ClTrace.WriteLine("WebStartCTIMonitorUserOneDevice()->iDevice.ResetConnections()-> {0}", user.UserInfos?.Username);

				if (m_autoResetConnection)
				{
					iDevice.ResetConnections();
				}
				cDevice = (iDevice as CGenericDevice);

				// Setting virtualsipdevice
				if (bVirtualSipSet && cDevice != null)
				{
					cDevice.UnsetVirtualSipRegister();
				}

				if (bStart || m_bAutoResetMonitor || iDevice.m_ProtocolType == TWS_Constants.EProtocol.SIP ||
					iDevice.m_DeviceType ==  TWS_Constants.EServiceDeviceType.EST_LCS ||
					iDevice.m_LastError != TWS_Constants.EServerError.SE_ServicesDown) // Restart always for LCS
				{
					TWS_Logger.ClTrace.WriteLine("WebStartCTIMonitorUserOneDevice()->StartMonitor()-> {0}", user.UserInfos?.Username);
					currentStartMonitor = iDevice.m_Device;
					(this as IGenericMonitor).StartMonitor(iDevice);
				} else
				{
					TWS_Logger.ClTrace.WriteLine("WebStartCTIMonitorUserOneDevice()->WebClientSendServerErrorEvent()-> {0}", user.UserInfos?.Username);
					cDevice.WebClientSendServerErrorEvent(cDevice.m_LastError);
					if (iDevice.m_LastError == TWS_Constants.EServerError.SE_ServicesDown)
					{
						cDevice.sendGenericEventWhenStarting(cDevice.genericCCos);

						// While services are down, each group queue the user is authorized for
						// gets a queue event addressed to this user, as long as the queue's device
						// is in Devices. Every returned guid must match a CPhoneQueue row; a
						// missing row leaves queue null, and the null access ends in the catch
						// with ER_Failure.
						string[] queueList = TWS_Context.CContext.Controllers.Authorizations.GetAuthorizedSomethingsGuidsByUser(cDevice.m_UserGuid, TWS_Constants.EGuidType.EGT_GROUP, true);
						if (queueList != null && queueList.Length > 0)
						{
							foreach (string queueGuid in queueList)
							{
								var queue = TWS_Context.CContext.Database.Queryable<DorsaLix.CPhoneQueue>().Where(obj => obj.Guid == queueGuid).FirstOrDefault();
								object queueDevice = Devices[queue.Device.Number];
								if (queueDevice != null)
								{
									(queueDevice as CGenericDevice).sendGenericQueueEvent(cDevice.m_UserGuid);
								}
							}
						}
					}
				}
				// Both auto flags are copied on every call, to existing devices as well as new
				// ones.
				cDevice.m_autoAnswserPickupCall = m_bAutoAnswserPickupCall;
				cDevice.m_autoClearedOnDisconnect = m_bAutoClearedOnDisconnect;

				if (iDevice.m_LastError == TWS_Constants.EServerError.MESE_LineError)
				{
					iDevice.ResetConnections();
					(this as IGenericMonitor).StartMonitor(iDevice);
				}
				// Same voicemail push as the web start, but without the "TWS-CAL" application
				// check.
				if (!iDevice.m_VMTWSFIRST && iDevice.m_vmNumberOfMessage > 0)
				{
					if (iDevice.m_vmNumberOfMessage == 1)
						iDevice.m_genericApplication.m_genericEventProvider.sendGenericEvent(new CGenericEvent(TWS_Constants.EEventType.EtNUMBER_MESSAGE_CHANGE, iDevice.m_UserGuid, iDevice.m_DeviceGuid, iDevice.m_Device, "<numberMsg>*</numberMsg>"), true);
					else
						iDevice.m_genericApplication.m_genericEventProvider.sendGenericEvent(new CGenericEvent(TWS_Constants.EEventType.EtNUMBER_MESSAGE_CHANGE, iDevice.m_UserGuid, iDevice.m_DeviceGuid, iDevice.m_Device, "<numberMsg>" + iDevice.m_vmNumberOfMessage.ToString() + "</numberMsg>"), true);
				}
			}
			catch (Exception ex)
			{
				writeException(ex, "WebStartCTIMonitorUserOneDevice()", device.Number);
				return TWS_Constants.EError.ER_Failure;
			}
			TWS_Logger.ClTrace.WriteLine("WebStartCTIMonitorUserOneDevice()->Exit()-> {0}", user.UserInfos?.Username);
			return eReturn;
		}

		public TWS_Constants.EError WebStartCTIMonitorByToken(string tokenGuid, string szApp)
		{
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebStartCTIMonitorByToken->Monitor.TryEnter({1}-{2})", m_domain.Name, szApp, tokenGuid);
			// Waits at most 500 ms for the monitor lock and continues even without it. The lock is
			// released only when it was taken.
			bool bExit = Monitor.TryEnter(this, 500);
			try
			{
				// Starts every device of the token's user one by one. Per-device results are not
				// collected, so the method returns ER_None even when some devices failed, and also
				// when the token maps to no user. Device-level failures are caught inside
				// WebStartCTIMonitorUserOneDevice, so this catch covers the token lookup and the
				// device enumeration.
				TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebStartCTIMonitorByToken({1}-{2})", m_domain.Name, szApp, tokenGuid);

				DorsaLix.CContact user = TWS_Context.CContext.Controllers.Tokens.GetUserByToken(tokenGuid, true);
				if (user != null)
				{
					foreach (DorsaLix.CDevice userdevice in user.Devices )
					{
						WebStartCTIMonitorUserOneDevice(user, userdevice);
					}
				}
			}
			catch (Exception ex)
			{
				writeException(ex, "WebStartCTIMonitorByToken()", tokenGuid);
				// Monitor.Exit runs only when TryEnter succeeded, because exiting a monitor this
				// thread does not hold throws SynchronizationLockException.
				if (bExit)
					Monitor.Exit(this);
				return TWS_Constants.EError.ER_Failure;
			}
			if (bExit)
				Monitor.Exit(this);
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebStartCTIMonitorByToken->Monitor.Exit({1}-{2})", m_domain.Name, szApp, tokenGuid);
			return TWS_Constants.EError.ER_None;
		}

		public TWS_Constants.EError WebStopVTIMonitor(string szApp, string szDevice, string szIpClient, int iPort)
		{
			lock (this)
			{
				try
				{
					// Removes one web client registration (application, address, port) from the
					// device; the device's monitoring keeps running.
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebStopMonitor: {1}-{2}-{3}-{4}", m_domain.Name, szApp, szDevice, szIpClient, iPort);
					IGenericDevice device = (IGenericDevice)Devices[szDevice];
					if (device != null)
					{
						device.m_WebClients.Delete(szApp, szIpClient, iPort);
					}
					else
						return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
				}
				catch (Exception ex)
				{
					writeException(ex, "WebStopVTIMonitor()", szDevice);
					return TWS_Constants.EError.ER_Failure;
				}
			}
			return TWS_Constants.EError.ER_None;
		}

		public TWS_Constants.EError WebStopCTIMonitor(string szApp, string szDevice)
		{
			lock (this)
			{
				try
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebStopMonitor: {1}-{2}", m_domain.Name, szApp, szDevice);
					IGenericDevice device = (IGenericDevice)Devices[szDevice];
					if (device == null)
						return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
				}
				catch (Exception ex)
				{
					writeException(ex, "WebStopVTIMonitor()", szDevice);
					return TWS_Constants.EError.ER_Failure;
				}
			}
			return TWS_Constants.EError.ER_None;
		}

		public TWS_Constants.EError WebStopCTIMonitorUserOneDevice(DorsaLix.CContact user, DorsaLix.CDevice device)
		{
			// Stops one of the user's devices through StopMonitor(string), which needs ESS_RUNNING
			// and removes the device from Devices. There is no enabled check here, only the
			// null-user check.
			TWS_Constants.EError eReturn = TWS_Constants.EError.ER_None;
			if (user == null)
			{
				TWS_Logger.ClTrace.WriteLine("CGenericMonitor()" + "->" + "WebStopCTIMonitorUserOneDevice()-> user null");
				return TWS_Constants.EError.ER_REQUEST_CANT_BE_DONE;
			}
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()" + "->" + "WebStopCTIMonitorUserOneDevice()->Enter {0}", user.UserInfos?.Username);

			try
			{
				eReturn = StopMonitor(device.Number);
			}
			catch (Exception ex)
			{
				writeException(ex, "WebStopCTIMonitorUserOneDevice()", device.Number);
				eReturn = TWS_Constants.EError.ER_Failure;
			}
			TWS_Logger.ClTrace.WriteLine("WebStopCTIMonitorUserOneDevice()->Exit()-> {0}", user.UserInfos?.Username);
			return eReturn;
		}

		public TWS_Constants.EError WebStopCTIMonitorByToken(string tokenGuid, string szApp)
		{
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebStopCTIMonitorByToken->Monitor.TryEnter({1}-{2})", m_domain.Name, szApp, tokenGuid);
			// Same 500 ms TryEnter pattern as WebStartCTIMonitorByToken. Each device of the
			// token's user goes through WebStopCTIMonitorUserOneDevice, and the per-device results
			// are ignored.
			bool bExit = Monitor.TryEnter(this, 500);
			try
			{
				TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebStopCTIMonitorByToken({1}-{2})", m_domain.Name, szApp, tokenGuid);

				DorsaLix.CContact user = TWS_Context.CContext.Controllers.Tokens.GetUserByToken(tokenGuid, true);

				if (user != null)
				{
					foreach (DorsaLix.CDevice userdevice in user.Devices)
					{
						WebStopCTIMonitorUserOneDevice(user, userdevice);
					}
				}
			}
			catch (Exception ex)
			{
				writeException(ex, "WebStartUserCTIMonitor()", tokenGuid);
				if (bExit)
					Monitor.Exit(this);
				return TWS_Constants.EError.ER_Failure;
			}

			if (bExit)
				Monitor.Exit(this);

			TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebStopCTIMonitorByToken->Monitor.Exit({1}-{2})", m_domain.Name, szApp, tokenGuid);
			return TWS_Constants.EError.ER_None;
		}

		public TWS_Constants.EError WebResetDeviceMonitor(string szDevice)
		{
			lock (this)
			{
				try
				{
					// Resets one device under the instance lock and refuses with
					// ER_SERVICE_NOT_OPERATIONNAL unless m_Status is ESS_RUNNING.
					TWS_Logger.ClTrace.WriteLine("CGenericmonitor({0}->WebResetDeviceMonitor: {1}", m_domain.Name, szDevice);
					if (m_Status != TWS_Constants.EServerStatus.ESS_RUNNING)
						return TWS_Constants.EError.ER_SERVICE_NOT_OPERATIONNAL;
					IGenericDevice device = (IGenericDevice)Devices[szDevice];
					if (device != null)
					{
						device.ResetMonitor();
					}
					else
						return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
				}
				catch (Exception ex)
				{
					writeException(ex, "WebResetDeviceMonitor()", szDevice);
					return TWS_Constants.EError.ER_Failure;
				}
			}
			return TWS_Constants.EError.ER_None;
		}

		public TWS_Constants.EError WebResetCTIMonitorUserOneDevice(DorsaLix.CContact user, DorsaLix.CDevice device)
		{
			// Same shape as WebStopCTIMonitorUserOneDevice, but it resets through
			// ResetMonitor(string), so the device stays in Devices.
			TWS_Constants.EError eReturn = TWS_Constants.EError.ER_None;
			if (user == null)
			{
				TWS_Logger.ClTrace.WriteLine("CGenericMonitor()" + "->" + "WebResetCTIMonitorUserOneDevice()-> user null");
				return TWS_Constants.EError.ER_REQUEST_CANT_BE_DONE;
			}
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()" + "->" + "WebResetCTIMonitorUserOneDevice()->Enter {0}", user.UserInfos?.Username);

			try
			{
				eReturn = ResetMonitor(device.Number);
			}
			catch (Exception ex)
			{
				writeException(ex, "WebResetCTIMonitorUserOneDevice()", device.Number);
				eReturn = TWS_Constants.EError.ER_Failure;
			}
			TWS_Logger.ClTrace.WriteLine("WebResetCTIMonitorUserOneDevice()->Exit()-> {0}", user.UserInfos?.Username);
			return eReturn;
		}

		public TWS_Constants.EError WebResetCTIMonitorByToken(string tokenGuid, string szApp)
		{
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebResetCTIMonitorByToken->Monitor.TryEnter({1}-{2})", m_domain.Name, szApp, tokenGuid);

			// Same lock handling and per-device iteration as the other token methods, with the
			// per-device results ignored.
			bool bExit = Monitor.TryEnter(this, 500);
			try
			{
				TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebResetCTIMonitorByToken({1}-{2})", m_domain.Name, szApp, tokenGuid);

				DorsaLix.CContact user = TWS_Context.CContext.Controllers.Tokens.GetUserByToken(tokenGuid, true);
				if (user != null)
				{
					foreach (DorsaLix.CDevice userdevice in user.Devices)
					{
						WebResetCTIMonitorUserOneDevice(user, userdevice);
					}
				}
			}
			catch (Exception ex)
			{
				writeException(ex, "WebResetCTIMonitorByToken()", tokenGuid);
				if (bExit)
					Monitor.Exit(this);
				return TWS_Constants.EError.ER_Failure;
			}
			if (bExit)
				Monitor.Exit(this);
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebResetCTIMonitorByToken->Monitor.Exit({1}-{2})", m_domain.Name, szApp, tokenGuid);
			return TWS_Constants.EError.ER_None;
		}

		public TWS_Constants.EError StopMonitor(string genericDevice)
		{
			// Stops the device and removes it from Devices. It is refused unless m_Status is
			// ESS_RUNNING, so during a RestartMonitoredDevice pass, which holds ESS_STARTING, it
			// returns ER_SERVICE_NOT_OPERATIONNAL.
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->StopMonitor({0}", genericDevice);
			try
			{
				if (m_Status != TWS_Constants.EServerStatus.ESS_RUNNING)
					return TWS_Constants.EError.ER_SERVICE_NOT_OPERATIONNAL;
				IGenericDevice device = (IGenericDevice)Devices[genericDevice];
				if (device != null)
				{
					device.StopMonitor();
					Devices.Remove(device.m_Device);
				}
				else
					return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
			}
			catch (Exception ex)
			{
				writeException(ex, "StopMonitor()", genericDevice);
				return TWS_Constants.EError.ER_Failure;
			}
			return TWS_Constants.EError.ER_None;
		}
		public TWS_Constants.EError ResetMonitor(string genericDevice)
		{
			// Like StopMonitor(string) but resets the device and keeps it, behind the same
			// ESS_RUNNING gate.
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->ResetMonitor({0}", genericDevice);
			try
			{
				if (m_Status != TWS_Constants.EServerStatus.ESS_RUNNING)
					return TWS_Constants.EError.ER_SERVICE_NOT_OPERATIONNAL;
				IGenericDevice device = (IGenericDevice)Devices[genericDevice];
				if (device != null)
				{
					device.ResetMonitor();
				}
				else
					return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;

			}
			catch (Exception ex)
			{
				writeException(ex, "ResetMonitor()", genericDevice);
				return TWS_Constants.EError.ER_Failure;
			}
			return TWS_Constants.EError.ER_None;
		}


		public IGenericDevice CreateLCSDevice(string szDevice, ref bool bStart)
		{
			// Finds an LCS device or creates it as EST_GROUP, without starting it. bStart tells
			// the caller whether the device was created here and so still needs a start. After an
			// exception bStart is false and the returned device is whatever the lookup produced,
			// possibly null.
			IGenericDevice device = null;
			lock (this)
			{
				try
				{
					bStart = false;
					device = (IGenericDevice)Devices[szDevice];
					if (device == null)
					{
						CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
						device = Devices.createDevice(szDevice, m_domain, TWS_Constants.EServiceDeviceType.EST_GROUP, ref genericApplication);
						bStart = true;
					}
					else
					{
						device.getMyProperties();
					}
				}
				catch (Exception ex)
				{
					writeException(ex, "CreateLCSDevice()", szDevice);
					bStart = false;
				}
			}
			return device;

		}

		/*
		 * WebRegisterVirtualSip
		 * This function is for ToipoDesk (TWS-TOPO) application to register SIP on Startup if user has a linux device .
		 * This device is called virtualSip
		 */
		public TWS_Constants.EError WebRegisterVirtualSip(string szApp, string szDevice)
		{
			lock (this)
			{
				try
				{
					// Only a device already in Devices and not yet listed is prepared. The 500 ms
					// sleep runs while holding the instance lock, so other locked web calls wait
					// with it. virtualSipDevice must have been created by
					// StartVirtualSipRegisterThread before this is called.
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebRegisterVirtualSip({1}-{2})", m_domain.Name, szApp, szDevice);
					CGenericDevice device = (CGenericDevice)Devices[szDevice];
					if (device != null && !virtualSipDevice.Contains(szDevice))
					{
						device.PrepareVirtualSipDevice(device);
						System.Threading.Thread.Sleep(500); // this wait is for wait that all operation are pending with stg
						virtualSipDevice.Add(szDevice);
					}
				}
				catch (Exception ex)
				{
					writeException(ex, "WebRegisterVirtualSip()", szDevice);
					return TWS_Constants.EError.ER_Failure;
				}
			}
			return TWS_Constants.EError.ER_None;
		}
		public TWS_Constants.EError WebUnRegisterVirtualSip(string szApp, string szDevice)
		{
			lock (this)
			{
				try
				{
					// The number leaves the list even when the device is no longer in Devices; the
					// device's own unregister runs only when it is there.
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebUnRegisterVirtualSip({1}-{2})", m_domain.Name, szApp, szDevice);
					if (virtualSipDevice != null && virtualSipDevice.Contains(szDevice))
					{
						virtualSipDevice.Remove(szDevice);
					}

					IGenericDevice iDevice = (IGenericDevice)Devices[szDevice];
					if (iDevice != null)
					{
						(iDevice as CGenericDevice).UnRegisterVirtualSip();
					}

				}
				catch (Exception ex)
				{
					writeException(ex, "WebUnRegisterVirtualSip()", szDevice);
					return TWS_Constants.EError.ER_Failure;
				}
			}
			return TWS_Constants.EError.ER_None;
		}

		public void StartVirtualSipRegisterThread()
		{
			// Runs once: later calls return while m_thVirtualSipDeviceRegister is set. The list is
			// created here if missing, before the thread reads it.
			if (m_thVirtualSipDeviceRegister != null)
				return;

			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->StartVirtualSipRegisterThread()");
			if (virtualSipDevice == null)
				virtualSipDevice = new List<string>();

			try
			{
				m_thVirtualSipDeviceRegister = new Thread(new ThreadStart(VirtualSipRegisterThread));
				m_thVirtualSipDeviceRegister.IsBackground = true;
				m_thVirtualSipDeviceRegister.Start();
			}
			catch (Exception ex)
			{
				TWS_Logger.CLogger.Error(ex);
			}
		}
		public void VirtualSipRegisterThread()
		{
			// One pass only: after a 60 s delay each listed device is registered once, with a 1 s
			// pause between devices, so 30 listed devices finish about 90 s after the start.
			// Numbers added after the copy is taken are not handled by this pass.
			TWS_Logger.CLogger.Info("Start {0} devices", virtualSipDevice.Count);

			/*
			 * WAIT 60 SEC to start Virtual SIp Register
			 */
			System.Threading.Thread.Sleep(60000);

			// The loop runs over a copy, so Add and Remove calls from other methods cannot
			// invalidate its enumerator during the slow pass.
			List<string> virtualSipDeviceCopy = virtualSipDevice.GetRange(0, virtualSipDevice.Count);
			foreach (string deviceNumber in virtualSipDeviceCopy)
			{
				CGenericDevice device = (Devices[deviceNumber] as CGenericDevice);
				if(device != null)
				{
					device.SetVirtualSipRegister();

					System.Threading.Thread.Sleep(1000); // For don't fire up persistant web events
				}
			}
		}

		public void StartWatchDogCallThread()
		{
			// Both flags are domain-scoped parameters read with the domain guid and "TWS-SRV".
			// Each enabled flag starts its own background thread, and the threads are not stored,
			// so a second call starts another pair.
			bool bWatchDogCall = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>("WatchDogCallStart", false, m_domain.Guid, "TWS-SRV");

			bool bWatchDogFakeCall = TWS_Context.CContext.Controllers.Parameters.GetValue<bool>("WatchDogCallStartFakeCall", false, m_domain.Guid, "TWS-SRV");

			if (bWatchDogCall)
			{
				Thread thCall = new Thread(new ThreadStart(WatchDogCallThread))
				{
					IsBackground = true
				};
				thCall.Start();
			}
			if (bWatchDogFakeCall)
			{
				Thread thCall = new Thread(new ThreadStart(WatchDogCallFakeConnectionThread))
				{
					IsBackground = true
				};
				thCall.Start();
			}
		}

		/*
		 * WatchDogCallFakeConnectionThread
		 * This function creates fake connections on a device 
		 * 
		 * This function is used when you want to simulate internal call to PBX
		 */
		public void WatchDogCallFakeConnectionThread()
		{
			// Repeatedly creates a fake call on the configured called device from the calling
			// device. Each pause is random between 10000 and 19999 ms, since Random.Next excludes
			// its upper bound. Only calls actually created are counted: with
			// WatchDogCallStartFakeNumber 5 the loop ends after the fifth, while 0 keeps it going
			// until m_Status is ESS_STOPPED.
			Random rand = new Random();

			string callingDevice = TWS_Context.CContext.Controllers.Parameters.GetValue<string>("WatchDogCallingDevice", string.Empty, m_domain.Guid, "TWS-SRV");

			string calledDevice = TWS_Context.CContext.Controllers.Parameters.GetValue<string>("WatchDogCallDevice", string.Empty, m_domain.Guid, "TWS-SRV");

			int numberToFake = TWS_Context.CContext.Controllers.Parameters.GetValue<int>("WatchDogCallStartFakeNumber",0,m_domain.Guid, "TWS-SRV");
			int count = 0;

			while (m_Status != TWS_Constants.EServerStatus.ESS_STOPPED)
			{
				Thread.Sleep(rand.Next(10000, 20000));

				// Holding the Devices lock keeps the Contains check and the indexer looking at the
				// same table state.
				lock (Devices)
				{
					if(Devices.Contains(calledDevice))
					{
						(Devices[calledDevice] as CGenericDevice).createFakeCall(callingDevice);
						count++;
					}
				}

				if(numberToFake > 0 && count >= numberToFake)
				{
					break;
				}
			}
		}
		/*
		 * WatchDogCallThread
		 * This function creates fake connections on all devices by launching it
		 */
		public void WatchDogCallThread()
		{
			// Runs WatchDogCall on every flagged device once per period. totalDevices starts at 1,
			// and integer division sets the pause: 4 flagged devices give 60/5*1000 = 12000 ms, 7
			// give 60/8 = 7 then 7000 ms, and 60 or more give 0 ms. The flagged count is taken
			// once at the start, so later changes do not alter the period.
			Random rand = new Random();
			int totalDevices = 1;
			// Enumerating Devices.Values as CGenericDevice requires every value to be one.
			foreach (CGenericDevice device in Devices.Values)
			{
				if (device.m_WatchDogCall)
				{
					totalDevices++;
				}
			}
			int sleepingTime = 60 / totalDevices * 1000;
			while (m_Status != TWS_Constants.EServerStatus.ESS_STOPPED)
			{
				Thread.Sleep(sleepingTime);
				// Each pass works on a copy of the table, so devices can be added or removed
				// during it. The copy needs Devices to be a SortedList: otherwise as yields null,
				// the SortedList constructor throws, and the thread ends.
				SortedList devicesCopy = new SortedList(Devices as SortedList);
				foreach (CGenericDevice device in devicesCopy.Values)
				{
					if (device.m_WatchDogCall)
					{
						device.WatchDogCall();
						// Each call is followed by a random pause of 500 to 999 ms.
						Thread.Sleep(rand.Next(500, 1000));
					}
				}
			}
		}

		/// <summary>
		/// Disconnected : stop monitoring when a provider has been disconnected (ex: aastra)
		/// </summary>
		/// <param name="guid">provider guid</param>
		public void Disconnected(string guid)
		{
			// Handles a lost provider link. Under the table's SyncRoot, each non-user device whose
			// m_cpNumber equals guid is sent MESE_LineError, has its connections reset and is
			// marked MESE_LineError, the mark that ReconnectThread looks for. The
			// m_DisconnectedEvent callback runs after the lock is released.
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->Disconnected({0})", guid);

			lock (Devices.SyncRoot)
			{
				try
				{
					foreach (DictionaryEntry de in Devices)
					{
						if (((IGenericDevice)de.Value).m_cpNumber == guid && ((CGenericDevice)de.Value).m_DeviceType != TWS_Constants.EServiceDeviceType.EST_USER)
						{
							((IGenericDevice)de.Value).WebClientSendServerErrorEvent(TWS_Constants.EServerError.MESE_LineError);
							((IGenericDevice)de.Value).ResetConnections();
							((IGenericDevice)de.Value).m_LastError = TWS_Constants.EServerError.MESE_LineError;
						}
					}
				}
				catch (Exception ex)
				{
					writeException(ex, "Disconnected()", "");
				}
			}
			if (m_DisconnectedEvent != null)
				m_DisconnectedEvent(guid);
		}
		public void StartReconnectThread()
		{
			// Starts the reconnect worker once; later calls return while m_thReconnect is set.
			if (m_thReconnect != null) return;
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->StartReconnectThread()");
			try
			{
				m_thReconnect = new Thread(new ThreadStart(ReconnectThread));
				m_thReconnect.IsBackground = true;
				m_thReconnect.Start();

			}
			catch (Exception ex)
			{
				TWS_Logger.CLogger.Error(ex);
			}
		}
		public void ReconnectThread()
		{
			// The first pass comes 60 s after the start, and each later pass 60 s after the
			// previous one ends.
			Thread.Sleep(60000);

			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->ReconnectThread->Start()");
			// Same self-ThreadState check as the queue workers: the loop ends once the thread's
			// state carries any flag beyond Background.
			while (m_thReconnect.ThreadState == System.Threading.ThreadState.Running || m_thReconnect.ThreadState == System.Threading.ThreadState.Background)
			{
				try
				{
					// Passes made while m_Status is not ESS_RUNNING do nothing; ESS_STOPPING seen
					// mid-pass returns and ends the thread.
					if (m_Status == TWS_Constants.EServerStatus.ESS_RUNNING)
					{
						lock (Devices.SyncRoot)
						{
							for (int i = 0; i < Devices.Count; i++)
							{
								if (m_Status == TWS_Constants.EServerStatus.ESS_STOPPING)
								{
									return;
								}
								// Index access needs Devices to be a SortedList. SyncRoot is held
								// for the whole pass, so Shutdown and Disconnected, which lock it
								// too, wait until the pass ends.
								IGenericDevice device = (IGenericDevice)((SortedList)Devices).GetByIndex(i);
								// Devices in the middle of an Avaya logon or logout are left
								// alone.
								if (device.m_currentAction == TWS_Constants.EDeviceAction.EDA_AVAYA_LOGON || device.m_currentAction == TWS_Constants.EDeviceAction.EDA_AVAYA_LOGOUT)
									continue;

								// Only devices marked MESE_LineError or ChannelError are
								// restarted; all others are untouched.
								if (device.m_LastError == TWS_Constants.EServerError.MESE_LineError || device.m_LastError == TWS_Constants.EServerError.ChannelError)
								{
									if (device.m_cpNumber != null)
									{
										if (device.m_DeviceType == TWS_Constants.EServiceDeviceType.EST_SOFTPHONE)
											(this as IGenericMonitor).RestoreSoftphoneMonitor(device.m_Device);
										else if (device.m_DeviceType != TWS_Constants.EServiceDeviceType.EST_USER)
										{
											// AVAYA queues are never monitored, the same rule as
											// in StartMonitor, so they are only marked
											// SE_ServicesDown.
											if (device.m_DeviceType == TWS_Constants.EServiceDeviceType.EST_QUEUE && device.m_pbxType == TWS_Constants.EPbxType.AVAYA)
												device.m_LastError = TWS_Constants.EServerError.SE_ServicesDown;
											else
											{
												StartMonitor(device);
												// Each restart waits up to 2 s for m_evtServiceCx,
												// plus 500 ms for INTERACTION or MIXED devices.
												// Three INTERACTION devices on a line error add up
												// to 7.5 s of waiting while SyncRoot is held.
												m_evtServiceCx.WaitOne(2000, false);
												if (device.m_pbxType == TWS_Constants.EPbxType.INTERACTION || device.m_pbxType == TWS_Constants.EPbxType.MIXED)
													Thread.Sleep(500); // this wait is for wait that all operation are pending with stg
											}
										}
									}
									else
									{
										if (device.m_DeviceType == TWS_Constants.EServiceDeviceType.EST_SOFTPHONE)
											(this as IGenericMonitor).RestoreSoftphoneMonitor(device.m_Device);
										else
										{
											// When the device has no provider number, user devices
											// are skipped rather than restarted.
											if (device.m_DeviceType == TWS_Constants.EServiceDeviceType.EST_USER)
												continue;
											StartMonitor(device);
										}
										// m_cpNumber was null when this branch was entered, so the
										// wait runs only if it has become non-null by now.
										if (device.m_cpNumber != null)
										{
											m_evtServiceCx.WaitOne(2000, false);
											if (device.m_pbxType == TWS_Constants.EPbxType.INTERACTION || device.m_pbxType == TWS_Constants.EPbxType.MIXED)
												Thread.Sleep(500); // this wait is for wait that all operation are pending with stg
										}
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// An exception ends the current pass; the loop sleeps 60 s and tries again.
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->ReconnectThread: Exception: {0}", ex.Message);
				}
				Thread.Sleep(60000);
			}
		}
		public void RestartMonitoredDevice(string cpNumber)
		{
			// Restarts the devices of one provider, or of all providers when cpNumber is null.
			// m_Status is set to ESS_STARTING before each device and to ESS_RUNNING after the
			// pass, so the string-based stop and reset calls are refused in between. If
			// ESS_STOPPING is seen, the method returns without setting ESS_RUNNING.
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->RestartMonitoredDevice({0})", cpNumber);

			try
			{
				lock (Devices.SyncRoot)
				{
					try
					{
						foreach (DictionaryEntry de in Devices)
						{
							if (m_Status == TWS_Constants.EServerStatus.ESS_STOPPING)
								return;
							m_Status = TWS_Constants.EServerStatus.ESS_STARTING;
							try
							{
								IGenericDevice device = (IGenericDevice)de.Value;
								TWS_Constants.EError eRet;
								// Reset before each device so a signal left over from an earlier
								// device cannot end this device's wait early.
								m_evtServiceCx.Reset();

								//RestoreSoftphoneMonitor, only for reconnect on provider starting because webmanager was launch before pbx
								if (cpNumber == null || (((CGenericDevice)de.Value).m_provider != null && cpNumber == ((CGenericDevice)de.Value).m_provider.m_Id))
								{
									// Non-softphones go through StartAdminMonitor with no link
									// filter; softphones go through RestoreSoftphoneMonitor.
									if (device.m_DeviceType != TWS_Constants.EServiceDeviceType.EST_SOFTPHONE)
										eRet = StartAdminMonitor((IGenericDevice)de.Value);
									else
										eRet = (this as IGenericMonitor).RestoreSoftphoneMonitor(device.m_Device);
									
									// The wait happens only after a successful start.
									if (eRet == TWS_Constants.EError.ER_None)
									{
										m_evtServiceCx.WaitOne(2000, false);
										if (device.m_pbxType == TWS_Constants.EPbxType.INTERACTION || device.m_pbxType == TWS_Constants.EPbxType.MIXED)
											Thread.Sleep(500); // this wait is for wait that all operation are pending with stg
									}
								}
							}
							catch (Exception ex)
							{
								// A per-device failure is logged and the loop goes on with the
								// next device.
								TWS_Logger.CLogger.Error(ex);
								TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->RestartMonitoredDevice1");
							}
						}
					}
					catch (Exception ex)
					{
						writeException(ex, "RestartMonitoredDevice()", "");
					}
					// Set after the loop even when it ended through the outer catch, so a failed
					// pass still leaves the monitor in ESS_RUNNING.
					m_Status = TWS_Constants.EServerStatus.ESS_RUNNING;
				}
			}
			catch (Exception ex)
			{
				TWS_Logger.CLogger.Error(ex);
				TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->RestartMonitoredDevice2");
			}
		}

		public void SendMailOnProviderConnected(string id)
		{
			IGenericProvider provider = (IGenericProvider)genericProvider[id];
			if (provider == null)
			{
				return;
			}

		}
		public void SendMailOnProviderDisconnected(string id)
		{
			IGenericProvider provider = (IGenericProvider)genericProvider[id];
			if (provider == null)
			{
				return;
			}

		}


		/// <summary>
		/// StopDeviceMonitor : When user device match with linux/windows ID terminal, device can authentified to Topodesk 
		/// But to avoid ghost device, CGenericMonitor will received webservice from connector stopping device from monitoring
		/// </summary>
		/// <param name="szDeviceGuid"></param>
		/// <returns></returns>
		public TWS_Constants.EError StopDeviceMonitor(string szDeviceGuid)
		{
			// Stops and removes every device whose m_DeviceGuid matches. The loop runs from the
			// last index down, so each Remove shifts only entries already visited: with 5 entries,
			// removing index 3 moves index 4 to 3, which is behind the loop. The result is that of
			// the last stop, or ER_None when nothing matched.
			TWS_Constants.EError eRes = TWS_Constants.EError.ER_None;
			try
			{
				TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->StopDeviceMonitor({0})", szDeviceGuid);

				lock (Devices)
				{
					for (int i = Devices.Count - 1; i >= 0; i--)
					{
						IGenericDevice device = (IGenericDevice)Devices.GetByIndex(i);
						if (device.m_DeviceGuid == szDeviceGuid)
						{
							eRes = StopMonitor(device);
							Devices.Remove(device.m_Device);
						}
					}
				}
			}
			catch (Exception ex)
			{
				writeException(ex, "StopDeviceMonitor()", string.Empty);
				return TWS_Constants.EError.ER_Failure;
			}

			return eRes;
		}

		/*
		 * StopUserMonitor
		 * 
		 * This fucntion is for remove all device touch from subscribtion from user device
		 * 
		 * This function is managed entierly by pbx parameters.
		 * If update is true, function check if num device is present in PBX device
		 * else if update is false, delete devices come in input of UI form linked to CS connection guid or not
		 */
		public TWS_Constants.EError StopUserMonitor(string szUserGuid, bool update=false)
		{
			// When update is true, a device is kept only if the user still lists its number and
			// has some device on an unlinked or matching PBX link; each device is checked on its
			// own.
			TWS_Constants.EError eRes = TWS_Constants.EError.ER_None;
			try
			{
				// Worked case for update: a Devices entry of user U with number 100 and m_cpNumber
				// "B". If U's records list 100 on link "A" and 200 with no link, the device is
				// kept, since 100 is listed and 200 passes the link test. If U lists only 200 on
				// link "A", 100 is stopped. The contact is read from the database once per
				// matching device.
				TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->StopUserMonitor({0})", szUserGuid);

				lock (Devices)
				{
					for (int i = Devices.Count - 1; i >= 0; i--)
					{
						IGenericDevice iDevice = (IGenericDevice)Devices.GetByIndex(i);
						if (iDevice.m_UserGuid == szUserGuid)
						{
							// Without update, every device of the user is stopped and removed.
							bool bStop = !update;
							if (update)
							{
								DorsaLix.CContact contact = (TWS_Context.CContext.Database.Queryable<DorsaLix.CContact>().Where(c => c.Guid == szUserGuid)).FirstOrDefault();
								if (contact == null || contact.Devices == null || contact.Devices.Count == 0 || !contact.Devices.Any(d => d.Number == iDevice.m_Device) 
									|| !contact.Devices.Any(d => string.IsNullOrEmpty(d.PbxLinkGuid) || d.PbxLinkGuid.ToLower() == iDevice.m_cpNumber.ToLower()))
								{
									bStop = true;
								}

							}
							if (bStop)
							{
								eRes = StopMonitor(iDevice);
								Devices.Remove(iDevice.m_Device);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				writeException(ex, "StopUserMonitor()", string.Empty);
				return TWS_Constants.EError.ER_Failure;
			}

			return eRes;
		}

		/*
		 * StartSupervisorMonitor
		 * 
		 * This function is for starting the monitoring of devices linked to supervisor group
		 */
		public TWS_Constants.EError StartSupervisorMonitor(string szDevice, string intercomGuid,TWS_Constants.EServiceDeviceType deviceType)
		{
			// Finds the device or creates it with the given type, and records the intercom guid as
			// supervisorGuid on new and existing devices alike. Monitoring is started only for a
			// device created here.
			bool bStart = false;
			lock (this)
			{
				try
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->StartSupervisorMonitor({0})", szDevice);
					IGenericDevice device = (IGenericDevice)Devices[szDevice];

					if (device == null)
					{
						CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
						device = Devices.createDevice(szDevice, m_domain, deviceType, ref genericApplication);
						bStart = true;
					}
					else
					{
						device.getMyProperties();
					}

					device.supervisorGuid = intercomGuid;
					if (bStart)
					{
						(this as IGenericMonitor).StartMonitor(device);
					}
				}
				catch (Exception ex)
				{
					writeException(ex, "StartSupervisorMonitor()", szDevice);
					return TWS_Constants.EError.ER_Failure;
				}
			}
			return TWS_Constants.EError.ER_None;
		}

		/*
		 * StopSupervisorMonitor
		 * 
		 * This function is for stopping the monitoring on intercom groups
		 */
		public TWS_Constants.EError StopSupervisorMonitor(string szIntercomGuid)
		{
			// Stops and removes every device whose supervisorGuid matches, scanning from the last
			// index so removals skip nothing. The result is that of the last stop.
			TWS_Constants.EError eRes = TWS_Constants.EError.ER_None;
			try
			{
				TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->StopSupervisorMonitor({0})", szIntercomGuid);

				lock (Devices)
				{
					for (int i = Devices.Count - 1; i >= 0; i--)
					{
						IGenericDevice device = (IGenericDevice)Devices.GetByIndex(i);
						if (device.supervisorGuid == szIntercomGuid)
						{
							eRes = StopMonitor(device);
							Devices.Remove(device.m_Device);
						}
					}
				}
			}
			catch (Exception ex)
			{
				writeException(ex, "StopSupervisorMonitor()", string.Empty);
				return TWS_Constants.EError.ER_Failure;
			}
			return eRes;
		}
		public TWS_Constants.EError StartSIPMonitorForMSR(string szApp, string szDevice)
		{
			// Finds the device or creates it as EST_PHONEINCALLBACK; only a device created here is
			// started, and then with StartMonitorOnly.
			bool bStart = false;
			lock (this)
			{
				try
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->StartSIPMonitorForMSR({0})", szDevice);
					IGenericDevice device = (IGenericDevice)Devices[szDevice];

					if (device == null)
					{
						CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
						device = Devices.createDevice(szDevice, m_domain, TWS_Constants.EServiceDeviceType.EST_PHONEINCALLBACK, ref genericApplication);
						bStart = true;
					}
					else
					{
						device.getMyProperties();
					}

					if (bStart)
					{
						(this as IGenericMonitor).StartMonitorOnly(device);
					}
				}
				catch (Exception ex)
				{
					writeException(ex, "StartSIPMonitorForMSR()", szDevice);
					return TWS_Constants.EError.ER_Failure;
				}
			}
			return TWS_Constants.EError.ER_None;
		}
		public TWS_Constants.EError WebStartSupervisorMonitor(string szApp, string szDevice, string szAlertIp, int iAlertPort, int iAlertType)
		{
			lock (this)
			{
				try
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebStartSupervisorMonitor({1}-{2}-{3})", m_domain.Name, szDevice, szAlertIp, iAlertPort);
				}
				catch (Exception ex)
				{
					writeException(ex, "WebStartSupervisorMonitor()", szDevice);
					return TWS_Constants.EError.ER_Failure;
				}
			}
			return TWS_Constants.EError.ER_None;
		}
		public TWS_Constants.EError WebStopSupervisorMonitor(string szApp, string szDevice, string szIpClient, int iPort)
		{
			lock (this)
			{
				try
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->WebStopSupervisorMonitor({1}-{2}-{3})",m_domain.Name, szDevice, szIpClient, iPort);
					foreach (DictionaryEntry de in Devices)
					{
					}
				}
				catch (Exception ex)
				{
					writeException(ex, "WebStartSupervisorMonitor()", szDevice);
					return TWS_Constants.EError.ER_Failure;
				}
			}
			return TWS_Constants.EError.ER_None;
		}
		public TWS_Constants.EError StartQueueMonitor(string szDevice, string queueGuid,TWS_Constants.EServiceDeviceType deviceType)
		{
			// Handles three device types; any other type returns ER_None without work. Each branch
			// finds or creates the device and stores queueGuid; a device with no user takes
			// queueGuid as its user guid. A device created here is then started.
			bool bStart = false;
			lock (this)
			{
				try
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->StartQueueMonitor()", szDevice);
					if (deviceType == TWS_Constants.EServiceDeviceType.EST_QUEUE)
					{
						IGenericDevice device = (IGenericDevice)Devices[szDevice];
						if (device == null)
						{
							CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
							device = Devices.createDevice(szDevice, m_domain, TWS_Constants.EServiceDeviceType.EST_QUEUE, ref genericApplication);
							bStart = true;
						}
						else
						{
							// An existing device is switched to EST_QUEUE before its properties
							// are reloaded.
							device.m_DeviceType = TWS_Constants.EServiceDeviceType.EST_QUEUE;
							device.getMyProperties();
						}

						device.queueGuid = queueGuid;
						if (device.m_UserGuid == null)
						{
							device.m_UserGuid = queueGuid;
						}
						// AVAYA queues are never monitored, matching StartMonitor; they are only
						// marked SE_ServicesDown, even when just created.
						if (device.m_pbxType != TWS_Constants.EPbxType.AVAYA)
						{
							if (bStart)
							{
								(this as IGenericMonitor).StartMonitor(device);
							}
						}
						else
						{
							device.m_LastError = TWS_Constants.EServerError.SE_ServicesDown;
						}
					}
					else if (deviceType == TWS_Constants.EServiceDeviceType.EST_PHONEINCALLBACK)
					{
						IGenericDevice device = (IGenericDevice)Devices[szDevice];
						if (device == null)
						{
							CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
							device = Devices.createDevice(szDevice, m_domain, TWS_Constants.EServiceDeviceType.EST_PHONEINCALLBACK, ref genericApplication);
							bStart = true;
						}
						else
						{
							device.getMyProperties();
						}

						device.queueGuid = queueGuid;
						if (device.m_UserGuid == null)
						{
							device.m_UserGuid = queueGuid;
						}
						if (bStart)
						{
							(this as IGenericMonitor).StartMonitor(device);
						}
					}
					else if (deviceType == TWS_Constants.EServiceDeviceType.EST_HELPDESK)
					{
						IGenericDevice device = (IGenericDevice)Devices[szDevice];
						if (device == null)
						{
							CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
							device = Devices.createDevice(szDevice, m_domain, TWS_Constants.EServiceDeviceType.EST_HELPDESK, ref genericApplication);
							bStart = true;
						}
						else
						{
							device.getMyProperties();
						}

						device.queueGuid = queueGuid;
						if (device.m_UserGuid == null)
						{
							device.m_UserGuid = queueGuid;
						}
						if (bStart)
						{
							(this as IGenericMonitor).StartMonitor(device);
						}
					}
				}
				catch (Exception ex)
				{
					writeException(ex, "StartQueueMonitor()", szDevice);
					return TWS_Constants.EError.ER_Failure;
				}
			}
			return TWS_Constants.EError.ER_None;
		}

		public TWS_Constants.EError StopQueueMonitor(string szQueueGuid)
		{
			// Removes every device of the queue from Devices. AVAYA ones are removed without a
			// stop, since they were never started. The result is that of the last non-AVAYA stop.
			TWS_Constants.EError eRes = TWS_Constants.EError.ER_None;
			try
			{
				TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->StopQueueMonitor({0})", szQueueGuid);

				lock (Devices)
				{
					for (int i = Devices.Count - 1; i >= 0; i--)
					{
						IGenericDevice device = (IGenericDevice)Devices.GetByIndex(i);
						if (device.queueGuid == szQueueGuid)
						{
							if (device.m_pbxType != TWS_Constants.EPbxType.AVAYA)
								eRes = StopMonitor(device);
							Devices.Remove(device.m_Device);
						}
					}
				}
			}
			catch (Exception ex)
			{
				writeException(ex, "StopSupervisorMonitor()", string.Empty);
				return TWS_Constants.EError.ER_Failure;
			}
			return eRes;
		}
		public TWS_Constants.EError StartCallbackDeviceMonitor(string szDevice, string callbackDeviceGuid,TWS_Constants.EServiceDeviceType deviceType)
		{
			// Only EST_PHONEINCALLBACK is handled; other types return ER_None. A device created
			// here is started, and an existing one only has its properties reloaded.
			bool bStart = false;
			lock (this)
			{
				try
				{
					TWS_Logger.ClTrace.WriteLine("CGenericMonitor({0})->StartCallbackDeviceMonitor()", szDevice);

					if (deviceType == TWS_Constants.EServiceDeviceType.EST_PHONEINCALLBACK)
					{
						IGenericDevice device = (IGenericDevice)Devices[szDevice];
						if (device == null)
						{
							CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
							device = Devices.createDevice(szDevice, m_domain, TWS_Constants.EServiceDeviceType.EST_PHONEINCALLBACK, ref genericApplication);
							bStart = true;
						}
						else
						{

							device.getMyProperties();
						}

						if (bStart)
						{
							(this as IGenericMonitor).StartMonitor(device);
						}
					}
				}
				catch (Exception ex)
				{
					writeException(ex, "StartCallbackDeviceMonitor()", szDevice);
					return TWS_Constants.EError.ER_Failure;
				}
			}
			return TWS_Constants.EError.ER_None;
		}

		/*
		 * SomethingsCacheUPDATE : This function is for remove cache of Something group linked to user.
		 */
		public void SomethingsCacheUPDATE()
		{
			// Reloads each device's intercom group list from its user's EGT_VALUE_SOUNDBOARD
			// authorizations, skipping devices without a user guid. It then calls
			// AutoStartDevicesForIntercomGroup, a virtual no-op in this class. Every value must be
			// a CGenericDevice for the cast to hold.
			TWS_Logger.ClTrace.WriteLine("CGenericMonitor()->SomethingsCacheUPDATE()");

			lock (Devices)
			{
				for (int i = Devices.Count - 1; i >= 0; i--)
				{
					CGenericDevice cDevice = (CGenericDevice)Devices.GetByIndex(i);
					if (cDevice != null && cDevice.m_UserGuid != null)
					{
						cDevice.m_intercomGroups = TWS_Context.CContext.Controllers.Authorizations.GetAuthorizedSomethingsGuidsByUser(cDevice.m_UserGuid, TWS_Constants.EGuidType.EGT_VALUE_SOUNDBOARD);
					}
				}
			}

			AutoStartDevicesForIntercomGroup();
		}

		public IGenericDevice GetDevice(string szDevice)
		{
			// Plain lookup by number; callers treat a null result as an unknown device.
			return (IGenericDevice)Devices[szDevice];
		}

		/// <summary>
		/// Id of the provider that serves the device: the device's own provider when it is one of
		/// this monitor's, else null. A plug-in that assigns providers overrides it.
		/// </summary>
		public virtual string GetMyProvider(IGenericDevice genericDevice, bool bMonitoring)
		{
			// A device whose provider id is "P1" returns "P1" only while "P1" is a key of
			// genericProvider. A device of another type or with no provider returns null, which
			// StartMonitor reports as ER_DEVICE_CANT_MONITOR.
			CGenericDevice device = genericDevice as CGenericDevice;
			if (device == null || device.m_provider == null || genericProvider == null || !genericProvider.ContainsKey(device.m_provider.m_Id))
				return null;
			return device.m_provider.m_Id;
		}

		/// <summary>
		/// Starts the monitoring of a softphone again (after its provider came back).
		/// </summary>
		public virtual TWS_Constants.EError RestoreSoftphoneMonitor(string szDevice)
		{
			// Goes through StartMonitor, so the "0000", AVAYA-queue and provider checks all apply.
			IGenericDevice device = GetDevice(szDevice);
			if (device == null)
				return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
			return StartMonitor(device);
		}

		public TWS_Constants.EError AlternateCall(string szActiveCall, string szActiveDev, string szHeldCall, string szHeldDev)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->AlternateCall({0}-{1})",szActiveCall,szActiveDev);
			IGenericDevice device = this.GetDevice(szActiveDev);
			if(device != null)
				return device.AlternateCall(szActiveCall,szHeldCall);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError AlternateCallActive(string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->AlternateCallActive({0})",szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.AlternateCallActive();
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError RejectOfferingCall(string szCall, string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->RejectOfferingCall({0}-{1})",szCall,szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.RejectOfferingCall(szCall);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError AcceptOfferingCall(string szCall, string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->AcceptOfferingCall({0}-{1})",szCall,szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.AcceptOfferingCall(szCall);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError AcceptOfferingCallWithForwardInfo(string szCall, string szDevice, string szForwardNumber, int delay)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->AcceptOfferingCallWithForwardInfo({0}-{1}-{2})", szCall, szDevice, szForwardNumber);
			IGenericDevice device = this.GetDevice(szDevice);
			if (device != null)
				return device.AcceptOfferingCallWithForwardInfo(szCall,szForwardNumber, delay);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError AnswerCall(string szCall, string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->AnswerCall({0}-{1})",szCall,szDevice);
			// A null call id is rejected before the device is looked up.
			if(szCall == null)
				return TWS_Constants.EError.ER_PARAMETER_MISSING;
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.AnswerCall(szCall);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError AnswerCallQueued(string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->AnswerCallQueued({0})",szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.AnswerCallQueued();
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError AutoAnswerCallFrom(string szDevice, string szFrom)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->AutoAnswerCallFrom({0}-{1})", szDevice, szFrom);
			IGenericDevice device = this.GetDevice(szDevice);
			if (device != null)
				return device.AutoAnswerCallFrom(szFrom);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError ClearConnectionActive(string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->ClearActiveConnection({0})",szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.ClearConnectionActive();
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError ClearConnection(string szCall, string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->ClearConnection({0}-{1})",szCall,szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.ClearConnection(szCall);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError ConferenceClearConnection(string szCall, string szDevice, string szOtherDevice)
		{

			TWS_Logger.ClTrace.WriteLine("CMonitor()->ConferenceClearConnection({0}-{1}-{2})",szCall,szDevice, szOtherDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.ConferenceClearConnection(szCall,szOtherDevice);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError ConferenceCall(string szActiveCall, string szActiveDev, string szHeldCall, string szHeldDev)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor->ConferenceCall({0}-{1})",szActiveCall,szActiveDev);
			IGenericDevice device = this.GetDevice(szActiveDev);
			if(device != null)
				return device.ConferenceCall(szActiveCall,szHeldCall);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError ConferenceCallActive(string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor->ConferenceCallActive({0})",szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.ConferenceCallActive();
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		//Start Consultation call
		public TWS_Constants.EError ConsultationCall(string szCall, string szDevice, string szTo)
		{
			// The destination is stored as the last called number before the request, so
			// GetBisNumber and Bis see it even when the consultation fails.
			TWS_Logger.ClTrace.WriteLine("CMonitor->ConsultationCall({0}->{1})", szDevice, szTo);
			IGenericDevice device = this.GetDevice(szDevice);
			if (device != null)
			{
				device.m_lastCalledNumber = szTo;
				return device.ConsultationCall(szCall,szTo);
			}
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError ConsultationCallActive(string szDevice, string szTo)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor->ConsultationCallActive({0})",szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.ConsultationCallActive(szTo);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError DivertCall(string szCall, string szDevice, string szTo)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor->DivertCall({0}->{1})", szDevice, szTo);
			IGenericDevice device = this.GetDevice(szDevice);
			if (device != null)
			{
				return device.DivertCall(szCall, szTo);
			}
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		/*
		 * DivertCallFromQueue : This function have some differences @ DivertCall ( )
		 * 
		 * This function is dedicate call queue administration accelerator of call routing
		 * The use of this implementation can not work with SingleStepTransfer.
		 * This is explained by
		 *	- TWS_Constants.EPbxType.AVAYA  do not accept to transfer physical device by auto answer ( id not ringing or busy ) 
		 *				so we need to make a conf then clear to the requested destination
		 * 	- TWS_Constants.EPbxType.ALCATEL do not manage special clear call by DISASSOCIATE
		 *				only deassociate with blind will works.
		 * 
		 * <CHP><CX><CONNEXID/> with DIA=device queue/  
		 * <ASSC><CALL/> with !
		 *		    DEV=CONTACT.DEVICE/ TO: subscriber
		 *		 or DEV=CONTACT.GUID/ to: one resource
		 * if event ANSWERED
		 *   if queue device call is mutiple
		 *		DEA else CLR
		 * 	if TWS_Constants.EPbxType.AVAYA CLR10 Connection of call ( leaving agent )
		 *			DEA 	Disassociate ( leaving queue call )
		 */
		public TWS_Constants.EError DivertCallFromQueue(string szCall, string szQueue, string szTo)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor->DivertCallFromQueue({0}->{1})", szQueue, szTo);
			// A destination equal to the queue's own number is answered on the queue instead of
			// diverted.
			IGenericDevice device = this.GetDevice(szQueue);

			IGenericDevice devTo = this.GetDevice(szTo);

			if (device != null)
			{
				if(device.m_Device != szTo)
					return device.DivertCallFromQueue(szCall, szTo);
				else
					return device.AnswerCall(szCall);
			}
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError DivertCallActive(string szDevice, string szTo)
		{
			TWS_Logger.ClTrace.WriteLine("CDevice->DivertCallActive({0}->{1})", szDevice, szTo);
			IGenericDevice device = this.GetDevice(szDevice);
			if (device != null)
			{
				return device.DivertCallActive(szTo);
			}
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError DivertCallQueued(string szDevice, string szTo)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor->DivertCallQueued({0})",szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.DivertCallQueued(szTo);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError IntrudeConnectionActive(string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CDevice->IntrudeConnectionActive({0})",szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.IntrudeConnectionActive();
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError IntrudeConnection(string szCall, string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->ClearConnection({0}-{1})",szCall,szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.IntrudeConnection(szCall);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError HoldCall(string szCall, string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->HoldCall({0}-{1})",szCall,szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.HoldCall(szCall);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError HoldCallActive(string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor->HoldCallActive({0})",szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.HoldCallActive();
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError MakeCallWithID(string szDevice, string szTo, string id)
		{
			return TWS_Constants.EError.ER_PBX_FAILURE;
		}
		public TWS_Constants.EError MakeCall2WithIDForConference(string szDevice, string szTo, string id,bool enableMerge)
		{
			return TWS_Constants.EError.ER_PBX_FAILURE;
		}
				
		public TWS_Constants.EError MakeCallTovmNumber(string szDevice)
		{
			IGenericDevice device = this.GetDevice(szDevice);
			if (device != null)
			{
				return device.MakeCallTovmNumber();
			}
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError MakeCall(string szDevice, string szTo)
		{
			IGenericDevice device = (IGenericDevice)Devices[szDevice];
			// Numbers longer than 20 characters are rejected before the device lookup: 20
			// characters pass, 21 return ER_INVALID_ARGUMENT. szTo must not be null. The number is
			// stored as the last called number before the call request.
			if (szTo.Length > 20)
			{
				TWS_Logger.ClTrace.WriteLine("CMonitor()->MakeCall({0})->Bad dial number", szDevice);
				return TWS_Constants.EError.ER_INVALID_ARGUMENT;
			}

			if (device != null)
			{
				device.m_lastCalledNumber = szTo;
				return device.MakeCall(szTo);
			}
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError MakeCall2ForConference(string szDevice, string szTo, bool enableMerge)
		{
			return TWS_Constants.EError.ER_PBX_FAILURE;
		}

		public virtual TWS_Constants.EError OpenMakeCall(string szDevice, string szTo)
		{
			// Virtual variant that creates the device as EST_NONE when it is missing. Unlike
			// MakeCall, it stores the last called number after the request, whatever that request
			// returned.
			TWS_Constants.EError eResult= TWS_Constants.EError.ER_None;
			TWS_Logger.ClTrace.WriteLine("CMonitor()->OpenMakeCall({0})", szDevice);
			if (szTo.Length > 20)
			{
				TWS_Logger.ClTrace.WriteLine("CMonitor()->OpenMakeCall({0})->Bad dial number", szDevice);
				return TWS_Constants.EError.ER_INVALID_ARGUMENT;
			}
			IGenericDevice device = this.GetDevice(szDevice);
			if (device == null)
			{
				CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
				device = Devices.createDevice(szDevice, m_domain, TWS_Constants.EServiceDeviceType.EST_NONE, ref genericApplication);
			}
			if (device == null)
				return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
			eResult = device.OpenMakeCall(szTo);
			device.m_lastCalledNumber = szTo;
			return eResult;

			

		}

		public string GetBisNumber(string szDevice)
		{
			// Returns the number last recorded by MakeCall, ConsultationCall or OpenMakeCall, or
			// null for an unknown device.
			IGenericDevice device = (IGenericDevice)Devices[szDevice];
			if (device != null)
			{
				return device.m_lastCalledNumber;
			}
			return null;
		}

		public TWS_Constants.EError Bis(string szDevice)
		{
			// Redials the stored last number; MakeCall's 20-character limit is not checked on this
			// path.
			IGenericDevice device = (IGenericDevice)Devices[szDevice];
			if (device != null)
			{
				return device.MakeCall(device.m_lastCalledNumber);
			}
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError MakeCallExt(string szDevice, string szTo, string suu, string callOrigin)
		{
			// No CTI TWS support on this function
			return TWS_Constants.EError.ER_REQUEST_CANT_BE_DONE;
		}

		public TWS_Constants.EError InterceptCall(string szDevice, string szTo)
		{
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.InterceptCall(szTo);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError ReconnectCall(string szCall, string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->ReconnectCall({0}-{1})",szCall,szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.ReconnectCall(szCall);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError ReconnectCallActive(string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->ReconnectCallActive({0})",szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.ReconnectCallActive();
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError RetrieveCall(string szCall, string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->RetrieveCall({0}-{1})",szCall,szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.RetrieveCall(szCall);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError RetrieveCallHeld(string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->RetrieveCallHeld({0})",szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.RetrieveCallHeld();
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
       

		public TWS_Constants.EError SingleStepTransfer(string szCall, string szDevice, string szTo)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->SingleStepTransfer({0}-{1})",szCall,szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.SingleStepTransfer(szCall,szTo);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError SingleStepTransferActive(string szDevice, string szTo)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->SingleStepTransferActive({0})",szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.SingleStepTransferActive(szTo);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError TransferCall(string szCall, string szDevice, string szHeldCall, string szHeldDev)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->TransferCall({0}-{1})",szCall,szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.TransferCall(szCall,szHeldCall);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError TransferCallActive(string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->TransferCallActive({0})",szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.TransferCallActive();
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError ParkCall(string szCall, string szDevice, string szTo)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->ParkCall({0}-{1})",szCall,szTo);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.ParkCall(szCall,szTo);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError ParkCallActive(string szDevice, string szTo)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->ParkCallActive({0})",szDevice);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.ParkCallActive(szTo);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError SendFacility(string szDevice, string prefix, string szArg)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->SendFacility({0}-{1})",szDevice,prefix);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device != null)
				return device.SendFacility(prefix, szArg);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError SetAgentState(string szDevice, string agentID, int state)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->SetAgentState({0}-{1})",szDevice,state);
			IGenericDevice device = GetDevice(szDevice);
			if(device != null)
				return device.SetAgentState(agentID,state);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError AgentLogin(string szDevice, string agentDevice, string agentID, string agentGroup, string password)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->AgentLogin({0}-{1})",szDevice,agentID);
			IGenericDevice device = GetDevice(szDevice);
			if(device != null)
				return device.AgentLogin(agentDevice, agentID, agentGroup, password);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError AgentLogout(string szDevice, string agentID, string password)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->AgentLogout({0}-{1})",szDevice,agentID);
			IGenericDevice device = GetDevice(szDevice);
			if(device != null)
				return device.AgentLogout(agentID, password);
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}

		public TWS_Constants.EError QueryDevice(string szDevice, short intFeature, out long Id)
		{
			// Id stays zero unless the device sets it. An unknown number gets an EST_NONE device,
			// created and kept in Devices before the query.
			Id = 0;
			if(szDevice!=null)
			{
				TWS_Logger.ClTrace.WriteLine("CMonitor()->QueryDevice({0})",szDevice);
				IGenericDevice device = GetDevice(szDevice);
				if(device==null)
				{
					CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
					device = Devices.createDevice(szDevice, m_domain, TWS_Constants.EServiceDeviceType.EST_NONE, ref genericApplication);
				}
				return device.QueryDevice(intFeature, ref Id);
			}
			else
			{
				TWS_Logger.ClTrace.WriteLine("CMonitor()->QueryDevice({NULL Device})");
				return TWS_Constants.EError.ER_INVALID_ARGUMENT;
			}
		}
		public DorsaLix.CForwardInfo QueryDeviceForwardInfo(string szDevice)
		{
			DorsaLix.CForwardInfo cfwi = null;
			if (szDevice != null)
			{
				TWS_Logger.ClTrace.WriteLine("CMonitor()->QueryDeviceForwardInfo({0})", szDevice);
				IGenericDevice device = GetDevice(szDevice);
				if (device == null)
				{
					CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
					device = Devices.createDevice(szDevice, m_domain, TWS_Constants.EServiceDeviceType.EST_NONE, ref genericApplication);
				}
				// The forward information is returned only when the query with feature code 2
				// succeeds; otherwise, and for a null number, the result is null.
				long id = 0;
				if(device!=null&&device.QueryDevice(2,ref id)==TWS_Constants.EError.ER_None)
					cfwi = device.m_ForwardInfo;
				return cfwi;
			}
			else
			{
				TWS_Logger.ClTrace.WriteLine("CMonitor()->QueryDeviceForwardInfo({NULL Device})");
				return cfwi;
			}
		}

		public TWS_Constants.EError SnapshotDevice(string szDev)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->SnapshotDevice({0}-{1})",szDev);

			IGenericDevice device = this.GetDevice(szDev);

			if(device != null)
				return device.SnapshotDevice();
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;

		}

		public TWS_Constants.EError SetForward(string szDevice, short intFeature, short intForwardType, string szForwardNum, out long Id)
		{
			// Creates the device as EST_NONE when it is missing, so a forward can be set on a
			// device that no client monitors.
			Id = 0;
			TWS_Logger.ClTrace.WriteLine("CMonitor()->SetForward({0}-{1})",szDevice,szForwardNum);
			IGenericDevice device = this.GetDevice(szDevice);
			if(device == null)
			{
				CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
				device = Devices.createDevice(szDevice, m_domain, TWS_Constants.EServiceDeviceType.EST_NONE, ref genericApplication);
			}
			if(device == null)
				return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
			return device.SetForward(intFeature, intForwardType, szForwardNum, ref Id);
		}

		public DorsaLix.CForwardInfo SetAllForwards(string szDevice, DorsaLix.CForwardInfo fwdToDelete, DorsaLix.CForwardInfo fwdToSet)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->SetAllForwards({0})", szDevice);
			// Same find-or-create step; null is returned only when no device could be created.
			IGenericDevice device = this.GetDevice(szDevice);
			if (device == null)
			{
				CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
				device = Devices.createDevice(szDevice, m_domain, TWS_Constants.EServiceDeviceType.EST_NONE, ref genericApplication);
			}
			if (device == null)
				return null;
			return device.SetAllForwards(fwdToDelete, fwdToSet);
		}

		public TWS_Constants.EError SetMessageLight(string szDevice, bool bState)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->SetMessageLight({0})",szDevice);
			// Same find-or-create step as SetForward before switching the message light.
			IGenericDevice device = this.GetDevice(szDevice);
			if(device == null)
			{
				CGenericApplication genericApplication = new CGenericApplication(this, m_genericEventProvider);
				device = Devices.createDevice(szDevice, m_domain, TWS_Constants.EServiceDeviceType.EST_NONE, ref genericApplication);
			}
			if(device == null)
				return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
			return device.SetMessageLight(bState);
		}

		public TWS_Constants.EError ForwardUpdate(string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CMonitor()->ForwardUpdate({0})", szDevice);
			// Unlike the other forward methods, this one does not create a missing device.
			IGenericDevice device = this.GetDevice(szDevice);
			if (device == null)
			{
				return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
			}
			return device.ForwardUpdate();
		}
		public int QueryAgentState(string szDevice)
		{
			// The agent state query runs asynchronously, so the returned value is the m_agentState
			// held before it, not the answer to this query. An unknown number gives -1.
			IGenericDevice device = (IGenericDevice)Devices[szDevice];
			if(device != null)
			{
				IGenericDevice deviced = this.GetDevice(szDevice);
				if(deviced == null)
					return -1;
				deviced.QueryAgentState(); // asynchrone!
			}
			else
				return -1;
			return device.m_agentState;
		}
		public string GetDevicevmNumber(string szDevice)
		{
			IGenericDevice device = (IGenericDevice)Devices[szDevice];
			if(device != null)
			{
				return device.getMyVoiceMail();
			}
			return null;
		}
		public void WebClientSendUdpMessage(string szDevice, string szSender, string szMessage, string App)
		{
			// Sent under the instance lock; an unknown number is ignored and failures are only
			// logged.
			lock (this)
			{
				try
				{
					IGenericDevice device = (IGenericDevice)Devices[szDevice];

					if (device != null)
					{
						device.WebClientSendUdpMessage(szSender, szMessage, App);
					}
				}
				catch (Exception ex)
				{
					TWS_Logger.CLogger.Error(ex);
				}
			}
		}
		public TWS_Constants.EError ActionSendDTMFCallActive(string szDevice, string szDTMF)
		{
			TWS_Logger.ClTrace.WriteLine("CDevice()->ActionSendDTMFCallActive({0})", szDevice);
			// An exception is logged and reported as ER_DEVICE_NOT_FOUND, the same code as an
			// unknown number.
			try
			{
				IGenericDevice device = (IGenericDevice)Devices[szDevice];

				if (device != null)
				{
					return device.ActionSendDTMFCallActive(szDTMF);
				}
			}
			catch (Exception ex)
			{
				TWS_Logger.CLogger.Error(ex);
			}
			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
        public TWS_Constants.EError CallbackConnection(string szCall, string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CDevice()->CallbackConnection({0})", szDevice);
			IGenericDevice device = (IGenericDevice)Devices[szDevice];

			if (device != null)
			{
				return device.CallbackConnection(szCall);
			}

			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError CallbackConnectionActive(string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CDevice()->CallbackConnectionActive({0})", szDevice);
			IGenericDevice device = (IGenericDevice)Devices[szDevice];

			if (device != null)
			{
				return device.CallbackConnectionActive();
			}

			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public CGenericDeviceSet[] getMyDeviceSetList(string szDevice)
		{
			TWS_Logger.ClTrace.WriteLine("CDevice()->getMySetDeviceList({0})", szDevice);
			IGenericDevice device = (IGenericDevice)Devices[szDevice];

			if (device != null)
			{
				return device.getMyDeviceSetList();
			}

			return null;
		}
		public TWS_Constants.EError setMyActiveDeviceSet(string szDevice, string szId)
		{
			TWS_Logger.ClTrace.WriteLine("CDevice()->setMyActiveDeviceSet({0})", szDevice);
			IGenericDevice device = (IGenericDevice)Devices[szDevice];

			if (device != null)
			{
				return device.setMyActiveDeviceSet(szId);
			}

			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		public TWS_Constants.EError setMyActiveDeviceSetByName(string szDevice, string szName)
		{
			TWS_Logger.ClTrace.WriteLine("CDevice()->setMyActiveDeviceSetByName({0})", szName);
			IGenericDevice device = (IGenericDevice)Devices[szDevice];

			if (device != null)
			{
				return device.setMyActiveDeviceSetByName(szName);
			}

			return TWS_Constants.EError.ER_DEVICE_NOT_FOUND;
		}
		/// <summary>
		/// The base answers ER_PBX_FAILURE; an override supplies VoIP monitoring.
		/// </summary>
		public virtual TWS_Constants.EError StartVoipMonitor(string szApp, string szDevice, string szIpVoice, int iPortVoice, string szCodec,int frameRate)
		{
			return TWS_Constants.EError.ER_PBX_FAILURE;
		}

		/// <summary>
		/// Request-tracking hooks. In this class they do nothing: findDeviceRequestObject returns
		/// null and waitResponseEvent returns ER_PBX_FAILURE, and overrides supply any real
		/// bookkeeping.
		/// </summary>
		public virtual void addDeviceRequest(Int64 requestId, CGenericDevice device)
		{
		}
		public virtual void addDeviceRequest(object request)
		{
		}
		public virtual void addDeviceRequest(Int64 requestId, CGenericDevice device, bool waitResponse)
		{
		}
		public virtual object findDeviceRequestObject(Int64 requestId)
		{
			return null;
		}
		public virtual void removeDeviceRequest(Int64 requestId)
		{
		}
		public virtual TWS_Constants.EError waitResponseEvent(Int64 requestId)
		{
			return TWS_Constants.EError.ER_PBX_FAILURE;
		}

		public virtual object getDeviceByNumber(string deviceNumber)
		{
			return this.GetDevice(deviceNumber);
		}

		public virtual void SendMessageEvent(string userGuid, string Class, string Application, string xmlEvent)
		{
			// Wraps class, application and XML into a message event addressed to userGuid, with an
			// empty device guid and number. It is sent through the provider set by Init.
			CGenericMessageEvent genericMessageEvent = new CGenericMessageEvent(Class,Application, xmlEvent);
			CGenericEvent genericEvent = new CGenericEvent(userGuid, string.Empty, string.Empty, genericMessageEvent);
			m_genericEventProvider.sendGenericEvent(genericEvent);
		}

		public virtual System.Data.DataSet GetPbxUsers()
		{
			// Ability to return other data
			return null;
		}

		/// <summary>
		/// Virtual no-op hooks. SomethingsCacheUPDATE calls AutoStartDevicesForIntercomGroup after
		/// refreshing the intercom groups.
		/// </summary>
		public virtual void AutoStartDevicesForIntercomGroup() { }
		public virtual void AutoStartDevicesForOneApplication(string appGuid) { }
    }
}

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Threading;
using Telvirex.TWS.GenericClass;
using Telvirex.TWS.Server.SocketsEx;
using TWS_Constants;
using TWS_Interface.Controllers;
using TWS_Interface.Views;
using TWS_Logger;
using TWS_Models;
using TWS_Models.Contact;
using TWS_Models.WebManager;

namespace TWS_Controllers
{
    /// <summary>
    /// Receives the events the TWS server pushes on its event socket: a client-mode
    /// CGenericEventProvider connected to the server and registered with the session token.
    /// Each payload is raised as the sender of its event, on the socket's thread; the subscribers
    /// marshal to their views themselves.
    /// </summary>
    public class CEventsController : IEventsController
    {
        #region Variables

        /// <summary>
        /// Port of the TWS server's event socket (its web services listen on 8000).
        /// </summary>
        public static int EventSocketPort = 8001;

        private IAuthenticationView _view;

        private CSupervisionManager _supervisionManager;

        private CGenericEventProvider _eventProvider;

        private SocketClient _socketClient;

        #endregion

        #region Events

        /// <summary>
        /// Sender: CGenericCCo[], the calls of the user.
        /// </summary>
        public event EventHandler CallEvent;

        /// <summary>
        /// Sender: CGenericQueuedCCo[], the calls of the user's queues.
        /// </summary>
        public event EventHandler CallQueueEvent;

        /// <summary>
        /// Sender: CGenericConnectionSupervision, the state of a supervised device.
        /// </summary>
        public event EventHandler CallSupervisionEvent;

        /// <summary>
        /// Sender: CGenericRuleEvent, the user whose rules changed.
        /// </summary>
        public event EventHandler RuleEvent;

        #endregion

        #region Constructor

        public CEventsController()
        {
            _supervisionManager = new CSupervisionManager(this);
        }

        #endregion

        #region IEventsController

        public void SetView(IAuthenticationView view)
        {
            _view = view;
        }

        /// <summary>
        /// Connects to the event socket of serverName. The provider sends the session token once
        /// connected, polls the server and reconnects after a drop.
        /// </summary>
        public void CreateSocketEvent(string serverName)
        {
            try
            {
                CLogger.Info("CEventsController - CreateSocketEvent : " + serverName + ":" + EventSocketPort);
                if (_socketClient != null)
                {
                    _socketClient.Stop();
                }

                _eventProvider = new CGenericEventProvider(CDataUtils.Token, onEvent, CDelimiter.AUDITBUFFER, true, true);
                _socketClient = new SocketClient(_eventProvider);
                _socketClient.AddConnector(new IPEndPoint(getAddress(serverName), EventSocketPort));
                _socketClient.Start();
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// The supervision of the first of the contact's phones in terminal mode or in a GSM call;
        /// null when there is none.
        /// </summary>
        public CGenericConnectionSupervision GetConnectionSupervisionByContactExt(CContactExt contact)
        {
            return _supervisionManager.GetConnectionSupervisionByContact(contact);
        }

        /// <summary>
        /// The active rule of a user, from the rules web service; an empty state on error.
        /// </summary>
        public SRuleState GetRulesByuserGuid(string userGuid)
        {
            try
            {
                return CWebServicesManager.Instance.Rules.Client.TWS_GetRulesByUserGuid(CDataUtils.Token, userGuid);
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
            return new SRuleState();
        }

        #endregion

        #region Private Methods

        private static IPAddress getAddress(string serverName)
        {
            IPAddress address;
            if (IPAddress.TryParse(serverName, out address))
            {
                return address;
            }
            IPAddress[] addresses = Dns.GetHostAddresses(serverName);
            return addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
        }

        /// <summary>
        /// Delegate of the provider: "Connected" once the socket is up, then one CGenericEvent per
        /// message.
        /// </summary>
        private void onEvent(object eventMessage)
        {
            try
            {
                if (eventMessage is string)
                {
                    CLogger.Info("CEventsController - " + eventMessage);
                    displayServerInfo(string.Empty);
                    return;
                }

                CGenericEvent genericEvent = eventMessage as CGenericEvent;
                if (genericEvent == null)
                {
                    return;
                }

                if (genericEvent.genericCallEvent != null)
                {
                    raise(CallEvent, genericEvent.genericCallEvent);
                }

                if (genericEvent.genericCallQueueEvent != null)
                {
                    raise(CallQueueEvent, genericEvent.genericCallQueueEvent);
                }

                if (genericEvent.genericCallSupervisionEvent != null)
                {
                    if (_supervisionManager.HaveToSave(genericEvent.genericCallSupervisionEvent))
                    {
                        _supervisionManager.Save(genericEvent.genericCallSupervisionEvent);
                    }
                    raise(CallSupervisionEvent, genericEvent.genericCallSupervisionEvent);
                }

                if (genericEvent.genericRuleEvent != null)
                {
                    raise(RuleEvent, genericEvent.genericRuleEvent);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void raise(EventHandler handler, object payload)
        {
            try
            {
                if (handler != null)
                {
                    handler(payload, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void displayServerInfo(string serverInfo)
        {
            try
            {
                if (_view != null)
                {
                    DispatcherObject dispatcherObject = _view as DispatcherObject;
                    if (dispatcherObject != null && !dispatcherObject.CheckAccess())
                    {
                        dispatcherObject.Dispatcher.BeginInvoke((Action)(() => _view.DisplayServerInfo(serverInfo)));
                    }
                    else
                    {
                        _view.DisplayServerInfo(serverInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        #endregion
    }
}

/*
 * Forwards each call-control action to the matching operation of the toolkit web service client,
 * sending the session token and, in most cases, the user's first device from SzDevice. Every
 * method casts the returned code to CEnum.EError. When a call view has been set, it reports the
 * operation name and that error's text through resultToolKitWS. Exceptions from the service or
 * from bad input are only logged, so the view receives no result for a call that throws. Apart
 * from the two views, no state is kept between calls.
 */
using System;
using TWS_ContextPO;
using TWS_Interface.Controllers;
using TWS_Interface.Views;
using TWS_Logger;
using TWS_Models;
using TWS_Models.WebManager;

namespace TWS_Controllers
{
    public class CToolKitController : ICTIController
    {
        #region Attributs

        TWS_Interface.Views.ICallView _callView;
        ICallEventView _manageActiveCallView;

        /// <summary>
        /// The user's first device number, read anew on every call; null with no profile or an
        /// empty device list. A profile whose User or Devices is null makes the getter throw, and
        /// the calling method's catch logs it.
        /// </summary>
        public string SzDevice
        {
            get
            {
                if (CDataUtils.UserProfile != null && CDataUtils.UserProfile.User.Devices.Count > 0)
                    return CDataUtils.UserProfile.User.Devices[0].Number;
                else
                    return null;
            }
        }
        #endregion

        #region Constructeur
        public CToolKitController()
        {
        }
        #endregion

        #region Methodes Publiques
        /// <summary>
        /// Permet de définir la vue
        /// </summary>
        /// <param name="view"></param>
        public void SetView(TWS_Interface.Views.ICallView view)
        {
            _callView = view;
        }

        public void SetView(ICallEventView view)
        {
            _manageActiveCallView = view;
        }
        #endregion

        #region Methodes API

        public void MakeCallByDefaultDevice(string callNumber, bool? isOverrideRule)
        {
            try
            {
                CEnum.EError err;

                //lors d'une evaporation, si le poste est sur un profile soft on doit rajouter le caractere de renvoie "*29"
                //si c'est un profile phone on doit ajouter dans les préférence le caractère associé à l'opérateur 
                if (isOverrideRule != null && isOverrideRule == true && callNumber.Length < 7)
                {
                    if (string.IsNullOrEmpty(CContextPO.Controllers.PreferenceController.ByPassForwardCode))
                    {
                        callNumber = "*29" + callNumber;
                    }
                    else
                    {
                        callNumber = CContextPO.Controllers.PreferenceController.ByPassForwardCode + callNumber;
                    }
                }

                // Only the token and the number are sent; no device is passed.
                err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_MakeCallByDefaultDevice(CDataUtils.Token, callNumber);

                if (_callView != null)
                {
                    // An EError value not defined in the enum prints as its number through
                    // ToString.
                    _callView.resultToolKitWS("MakeCallByDefaultDevice", err.ToString());
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, so the stack trace is not kept.
                CLogger.Error(ex.Message);
            }
        }

        public void WebStartMonitor(string szApp)
        {
            try
            {
                // When the profile has no device, SzDevice is null and that null is passed to the
                // service.
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_WebStartMonitor(CDataUtils.Token, szApp, this.SzDevice);

                //manage _view is null to avoid exception
                if (_callView != null)
                {
                    _callView.resultToolKitWS("WebStartMonitor", err.ToString());
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex.Message);
            }
        }

        public void HoldCallActive()
        {
            try
            {
                // The two Info lines bracket the service call with millisecond timestamps, giving
                // its duration in the log; if the call throws, only the first line is written.
                CLogger.Info("HoldCallActive() 0 - " + DateTime.Now.ToString("HH:mm:ss.fff"));

                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_HoldCallActive(CDataUtils.Token, SzDevice);
                if (_callView != null)
                {
                    _callView.resultToolKitWS("HoldCallActive", err.ToString());
                }

                CLogger.Info("HoldCallActive() 1 - " + DateTime.Now.ToString("HH:mm:ss.fff"));
            }
            catch (Exception ex)
            {
                CLogger.Error(ex.Message);
            }
        }

        public void RetrieveCall(string szCall)
        {
            try
            {
                CLogger.Info("RetrieveCall(" + szCall + ") 0 - " + DateTime.Now.ToString("HH:mm:ss.fff"));

                // The call identifier comes before the user's device, the same order AnswerCall
                // uses.
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_RetrieveCall(CDataUtils.Token, szCall, SzDevice);
                if (_callView != null)
                {
                    _callView.resultToolKitWS("RetrieveCall", err.ToString());
                }

                CLogger.Info("RetrieveCall(" + szCall + ") 1 - " + DateTime.Now.ToString("HH:mm:ss.fff"));
            }
            catch (Exception ex)
            {
                CLogger.Error(ex.Message);
            }
        }

        public void ReconnectCallActive()
        {
            try
            {
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_ReconnectCallActive(CDataUtils.Token, SzDevice);
                if (_callView != null)
                {
                    _callView.resultToolKitWS("ReconnectCallActive", err.ToString());
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex.Message);
            }
        }

        public void AlternateCallActive()
        {
            try
            {
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_AlternateCallActive(CDataUtils.Token, SzDevice);
                if (_callView != null)
                {
                    _callView.resultToolKitWS("AlternateCallActive", err.ToString());
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex.Message);
            }
        }

        public void SingleStepTransfertActive(string szTo)
        {
            try
            {
                // Argument order is device then destination; SingleStepTransfert below puts the
                // call identifier between the token and the device.
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_SingleStepTransActive(CDataUtils.Token, SzDevice, szTo);
                if (_callView != null)
                {
                    _callView.resultToolKitWS("SingleStepTransfertActive", err.ToString());
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex.Message);
            }
        }

        public void SingleStepTransfert(string szTo, string szCall)
        {
            try
            {
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_SingleStepTrans(CDataUtils.Token, szCall, SzDevice, szTo);
                if (_callView != null)
                {
                    _callView.resultToolKitWS("SingleStepTransfert", err.ToString());
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex.Message);
            }
        }

        public void ConferenceCallActive()
        {
            try
            {
                // Like the other ...Active methods, it names no call and sends only the token and
                // SzDevice.
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_ConferenceCallActive(CDataUtils.Token, SzDevice);
                if (_callView != null)
                {
                    _callView.resultToolKitWS("ConferenceCallActive", err.ToString());
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex.Message);
            }
        }

        public void InterceptCallByDefaultDevice(string szTo)
        {
            try
            {
                // Sends only the token and szTo; no device of the user is passed.
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_InterceptCallByDefaultDevice(CDataUtils.Token, szTo);
                if (_callView != null)
                {
                    _callView.resultToolKitWS("InterceptCallByDefaultDevice", err.ToString());
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex.Message);
            }
        }
        #endregion

        #region Methodes API Json
        public void AnswerCall(string szCall)
        {
            try
            {
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_AnswerCall(CDataUtils.Token, szCall, SzDevice);
                if (_callView != null)
                {
                    _callView.resultToolKitWS("AnswerCall", err.ToString());
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex.Message);
            }
        }

        public void DivertCallFromQueue(string szCall, string szQueue)
        {
            try
            {
                // Sends the call, then the queue, then the user's own device.
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_DivertCallFromQueue(CDataUtils.Token, szCall, szQueue, SzDevice);
                if (_callView != null)
                {
                    _callView.resultToolKitWS("DivertCallFromQueue", err.ToString());
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex.Message);
            }
        }

        public void TransferCall(string szCall, string szDevice, string szHeldCall, string szHeldDev)
        {
            try
            {
                // Both devices come from the caller rather than SzDevice, with the held call and
                // device after the active ones. This method logs the whole exception rather than
                // only its message.
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_TransferCall(CDataUtils.Token, szCall, szDevice, szHeldCall, szHeldDev);
                if (_callView != null)
                {
                    _callView.resultToolKitWS("TransferCall", err.ToString());
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        public void TransferCallActiveByDefaultDevice()
        {
            try
            {
                // Only the token is sent.
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_TransferCallActiveByDefaultDevice(CDataUtils.Token);
                if (_callView != null)
                {
                    _callView.resultToolKitWS("TransferCallActiveByDefaultDevice", err.ToString());
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex.Message);
            }
        }

        public void ClearConnectionActive()
        {
            try
            {
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_ClearConnectionActive(CDataUtils.Token, SzDevice);
                if (_callView != null)
                {
                    _callView.resultToolKitWS("ClearConnectionActive", err.ToString());
                }

            }
            catch (Exception ex)
            {
                CLogger.Error(ex.Message);
            }
        }

        public void Bis()
        {
            try
            {
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_Bis(CDataUtils.Token, SzDevice);
                if (_callView != null)
                {
                    _callView.resultToolKitWS("Bis", err.ToString());
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex.Message);
            }
        }

        public void DivertCall(string szCall, string szDevice, string szTo)
        {
            try
            {
                // Unlike DivertCallFromQueue, the source device is the caller's szDevice, not
                // SzDevice.
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.ToolKit.Client.TWS_DivertCall(CDataUtils.Token, szCall, szDevice, szTo);
                if (_callView != null)
                {
                    _callView.resultToolKitWS("DivertCall", err.ToString());
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex.Message);
            }
        }
        #endregion
    }
}

/*
 * Builds the phone queues shown to the user from the profile's queues, setting each one's
 * visibility and sort position from two saved preferences, each a ';'-separated list of queue
 * GUIDs. GetCallQueueCollection rebuilds CPhoneQueues on every call and hands the view a list
 * sorted by position, so setView has to be called first. saveIsDisplay writes the hidden GUIDs
 * back in the same format that checkIsDisplay reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorsaLix;
using TWS_Interface.Controllers;
using TWS_Interface.Views;
using TWS_Logger;
using TWS_Models;
using TWS_Models.PhoneQueues;
using TWS_ContextPO;

namespace TWS_Controllers
{
    public class CListQueueController : IListQueueController
    {
        #region Attribut
        IListQueueView _view;
        private List<CPhoneQueueExt> _cPhoneQueues;

        public List<CPhoneQueueExt> CPhoneQueues
        {
            get { return _cPhoneQueues; }
            set { _cPhoneQueues = value; }
        }

        #endregion
        /// <summary>
        /// Constructeur
        /// </summary>
        public CListQueueController() { }

        #region Methode Publique
        public void setView(IListQueueView view)
        {
            _view = view;
        }

        public void GetCallQueueCollection()
        {

            try
            {
                //store profile's phone Queue into list
                var phoneQueues = new List<CPhoneQueue>(CDataUtils.UserProfile.PhoneQueues);
                _cPhoneQueues = new List<CPhoneQueueExt>();

                //in order to know if phone Queue is printing or not
                foreach (CPhoneQueue item in phoneQueues)
                {
                    CPhoneQueueExt PhoneQueueExt = CUtils.CopyObject<CPhoneQueueExt, CPhoneQueue>(item);
                    // Visibility and position are set on each converted queue before it is added,
                    // so the sort below sees final positions.
                    checkIsDisplay(PhoneQueueExt);
                    checkPostion(PhoneQueueExt);
                    _cPhoneQueues.Add(PhoneQueueExt);
                }

                // OrderBy is stable: queues with equal Position keep profile order. For example,
                // two queues missing from a saved order of three both get 3 and stay in their
                // profile order. A null _view throws after CPhoneQueues is rebuilt, so the list is
                // kept but not shown.
                _view.DisplayCallQueueList(_cPhoneQueues.OrderBy(u => u.Position).ToList());
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void checkIsDisplay(CPhoneQueueExt queueExt)
        {
            try
            {
                if (queueExt != null)
                {
                    CMiniParameter param = CContextPO.Controllers.PreferenceController.GetParameter("DisplayCallQueues");
                    // A queue is hidden when any saved segment contains its GUID, not only an
                    // equal one; e.g. "g1;g2" hides the queue with GUID g2. Without the parameter
                    // every queue is shown.
                    if (param != null && param.Value.Split(';').Where(u => u.Contains(queueExt.Guid)).Count() != 0)
                        queueExt.IsDisplay = false;
                    else
                        queueExt.IsDisplay = true;
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void checkPostion(CPhoneQueueExt queueExt)
        {
            try
            {
                if (queueExt != null)
                {
                    CMiniParameter param = CContextPO.Controllers.PreferenceController.GetParameter("QueuesPosition");
                    if (param != null && !string.IsNullOrEmpty(param.Value))
                    {
                        // Worked example: saved "a;b;c" gives queue b position 1, and an unlisted
                        // queue d position 3.
                        int pos = param.Value.Split(';').ToList().IndexOf(queueExt.Guid);
                        // An unsaved queue gets the number of saved entries, past every saved
                        // position; with no saved order, Position is left as copied.
                        queueExt.Position = pos != -1 ? pos : param.Value.Split(';').Length;
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void saveIsDisplay()
        {
            try
            {
                // Hidden g1 and g3 give "g1;g3", which checkIsDisplay splits back on ';'.
                List<string> hiddenQueueGuids = CPhoneQueues.Where(u => !u.IsDisplay).Select(u => u.Guid).ToArray().ToList();
                string s = string.Join(";", hiddenQueueGuids);

                CMiniParameter parameter = new CMiniParameter();
                parameter.Name = "DisplayCallQueues";
                parameter.Value = s;

                CContextPO.Controllers.PreferenceController.SetParameter(parameter);
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
        #endregion
    }
}

/*
 * Keeps, for each person key, the contacts that person's calls were transferred to, and a short
 * list of the latest transfer targets for display. InitDataRelationCalls fills the index from the
 * stored relations list on ten worker threads. SaveOrCreateRelationsCalls records a transfer by
 * raising a counter or creating a relation, then puts the target at the front of the recent list.
 * LoadRelationCalls copies one person's targets into the bound collection, most transferred first,
 * and asks the tabs controller to show or hide the view. A four-second timer and call supervision
 * events drop recent targets whose call has ended, and rule events refresh rule text on shown
 * contacts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;

using System.Linq;

using System.Threading;
using System.Xml.Linq;

using System.Diagnostics;
using System.Windows.Threading;
using System.Windows;

using TWS_Interface.Controllers;
using TWS_Models.Contact;

using TWS_ContextPO;

using TWS_Logger;
using DorsaLix;
using TWS_Models;
using TWS_Models.Xml.PO;
using TWS_Models.Extensions;
using TWS_Models.ViewModels.RelationsCalls;
using TWS_Interface.Views;

namespace TWS_Controllers {
    /// <summary>
    /// Relations-calls controller; PropertyChanged is raised only for ContactsRelationsCalls, the
    /// collection bound by the view.
    /// </summary>
    public class CRelationsCalls : IRelationsCallsController, INotifyPropertyChanged
    {
        /// <summary>
        /// Created only by the constructor when AuthorizeRC is true, so it stays null otherwise;
        /// the methods that touch it either check it or run behind the same AuthorizeRC test.
        /// </summary>
        private ObservableCollection<CContactExt> contactsRelationsCalls;

        public ObservableCollection<CContactExt> ContactsRelationsCalls
        {
            get { return contactsRelationsCalls; }
            set 
            { 
                contactsRelationsCalls = value;
                // Notification covers replacing the whole collection; adds and removes inside it
                // are reported by ObservableCollection itself.
                this.OnPropertyChanged("ContactsRelationsCalls");
            }
        }

        #region ### fields ###

        /// <summary>
        /// Recent transfer targets, newest at index 0, trimmed to three entries by
        /// UpdateLastTransfertList.
        /// </summary>
        private ObservableCollection<CContactExt> _lastTransfert;
        public ObservableCollection<CContactExt> LastTransfert
        {
            // Created on first read, and again after a null is set, so the getter never returns
            // null.
            get { if (_lastTransfert == null) _lastTransfert = new ObservableCollection<CContactExt>(); return _lastTransfert; }
            set { _lastTransfert = value; }
        }

        /// <summary>
        /// Key is a relation's PersonGuid (or, from LoadRelationCalls, a caller's public number);
        /// value is its transfer targets. The dictionary is concurrent but the lists are plain List
        /// objects changed in place, so writers lock the dictionary.
        /// </summary>
        private ConcurrentDictionary<string, List<CContactExt>> _relationCallsPersonGuid = new ConcurrentDictionary<string,List<CContactExt>>();

        private IRelationsCallsView _relationsCallsView;

        /// <summary>
        /// Restarted by each AddInLastTransfert and stopped by its own tick, so one check runs four
        /// seconds after the latest addition. A DispatcherTimer ticks on the dispatcher thread that
        /// created it.
        /// </summary>
        private DispatcherTimer _timerSupervision = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 4) };

        /// <summary>
        /// Set by InitDataRelationCalls so the index is built at most once per instance.
        /// </summary>
        private bool isLoad = false;

        /// <summary>
        /// Copy of the stored relations, drained concurrently by the ten threads started in
        /// InitDataRelationCalls.
        /// </summary>
        private Queue<CDataRelationCalls> queueRC;
        #endregion

        /// <summary>
        /// Errors are only logged, so an exception can leave the instance with some subscriptions
        /// in place and others missing.
        /// </summary>
        public CRelationsCalls() {
            try
            {
               // ContactsRelationsCalls and the rule subscription exist only when the preference
               // allows relations calls at construction time.
               if (CContextPO.Controllers.PreferenceController.AuthorizeRC)
               {
                    CLogger.Info("Build TWS Relations Calls");
                    ContactsRelationsCalls = new ObservableCollection<CContactExt>();
                    if (CContextPO.Controllers.Events != null) {
                        CContextPO.Controllers.Events.RuleEvent += events_RuleEvent;
                    }
               }
               // The tick handler is always attached, but the timer only runs once
               // AddInLastTransfert starts it.
               _timerSupervision.Tick += timerSupervision_Tick;
               if (CContextPO.Controllers.Events != null) {
                    CContextPO.Controllers.Events.CallSupervisionEvent += events_CallSupervisionEvent;
               }
            }
            catch (Exception e) {
                CLogger.Error(e.Message);
            }
        }

        /// <summary>
        /// Indexe les RelationCalls dans un dictionnaire
        /// </summary>
        /// <param name="obj">list de relationCall</param>
        /// <remarks>Cette méthode est en thread avec 10 threads</remarks>
        private void onThreadRC(object obj)
        {
            try
            {
                // The unlocked count test is only a quick exit; each worker stops once it finds
                // the queue empty. The catch below ends just this worker.
                while (queueRC.Count > 0)
                {
                    // The ten threads share the queue: the last check and the dequeue are one step
                    // under its lock.
                    CDataRelationCalls cdrc;
                    lock (queueRC)
                    {
                        if (queueRC.Count == 0)
                            break;
                        cdrc = queueRC.Dequeue();
                    }
                    treatRC(cdrc);
                }
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }

        /// <summary>
        /// Turns one stored relation into a contact and adds it to the index, or drops the relation
        /// when no contact can be found.
        /// </summary>
        private void treatRC(CDataRelationCalls cdrc)
        {
            try
            {
                if (cdrc != null)
                {
                    CContactExt cmcpo = null;
                    if (!string.IsNullOrEmpty(cdrc.ContactRelationGuid))
                    {
                        // 36 is the length of a hyphenated GUID string: a 10-character key such as
                        // 0612345678 becomes a number-only contact, while a 36-character key is
                        // looked up as a person.
                        if (cdrc.ContactRelationGuid.Length < 36) // C'est un numéro de tel
                        {
                            cmcpo = new CContactExt(cdrc.ContactRelationGuid);
                        }
                        else
                        {
                            cmcpo = CContextPO.Controllers.ContactsController.GetPersonByPersonGuid(cdrc.ContactRelationGuid);
                        }
                    }

                    if (cmcpo != null)
                    {
                        // Copies the stored count onto the contact so the NTransfert ordering in
                        // LoadRelationCalls reflects saved history.
                        cmcpo.NTransfert = cdrc.NTransfert;
                        addInIndexRelationCallsPersonGuid(cdrc, cmcpo);
                    }
                    else
                    {

                        CLogger.Info("CRelationCalls - initDataRelationCalls - Pas d'ajout à l'index des relations car le contact n'est pas reconnu");
                        // The workers run at the same time, so the shared list is locked; the
                        // queue holds its own copy of the elements, so this removal does not
                        // disturb the draining.
                        lock (CXmlDataFormat.Instance.ListRelationCalls)
                        {
                            CXmlDataFormat.Instance.ListRelationCalls.Remove(cdrc);
                        }
                        CLogger.Warn("CXmlDataFormat.Instance.ListRelationCalls.Remove(cdrc)");
                   }
                }
                else
                {
                    CLogger.Info("treatRC -> null");
                }
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }

        /// <summary>
        /// Ajoute une relation d'appel au disctionnaire d'indexation
        /// </summary>
        /// <param name="cdrc">RelationCall</param>
        /// <param name="cmcpo">Contact</param>
        private void addInIndexRelationCallsPersonGuid(CDataRelationCalls cdrc, CContactExt cmcpo)
        {
            try
            {
                CLogger.Info("addInIndexRelationCallsPersonGuid");
                // One lock makes the lookup, the Contains test and List.Add a single step across
                // the ten workers; ConcurrentDictionary alone does not protect the List inside it.
                lock (_relationCallsPersonGuid)
                {
                    List<CContactExt> listC;
                    if (_relationCallsPersonGuid.TryGetValue(cdrc.PersonGuid, out listC))
                    {
                        // A contact the list already holds, by CContactExt equality, is not added
                        // twice.
                        if (listC != null && !listC.Contains(cmcpo))
                        {
                            List<CContactExt> listOutPut;
                            // listOutPut is the same stored reference as listC, so the Add below
                            // already shows in the dictionary before TryUpdate runs.
                            _relationCallsPersonGuid.TryGetValue(cdrc.PersonGuid, out listOutPut);
                            listC.Add(cmcpo);
                            _relationCallsPersonGuid.TryUpdate(cdrc.PersonGuid, listC, listOutPut);
                        }
                    }
                    else
                    {
                        // First relation for this person starts a one-element list.
                        listC = new List<CContactExt>();
                        listC.Add(cmcpo);
                        _relationCallsPersonGuid.TryAdd(cdrc.PersonGuid, listC);
                    }

                }
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }

        /// <summary>
        /// Runs on a background thread started by SaveOrCreateRelationsCalls; obj carries the
        /// person, target and new count, and the first stored relation with the same person and
        /// target receives that count. No match changes nothing.
        /// </summary>
        private void onUpdateDataRelationCall(object obj) {
             try {
                if (obj != null) {
                    CLogger.Info("CRelationCalls - onUpdateDataRelationCall");
                    if (CXmlDataFormat.Instance.ListRelationCalls != null && CXmlDataFormat.Instance.ListRelationCalls.Count > 0) {
                        CDataRelationCalls cdrc = CXmlDataFormat.Instance.ListRelationCalls.FirstOrDefault(u => u.PersonGuid == ((CDataRelationCalls)obj).PersonGuid && u.ContactRelationGuid == ((CDataRelationCalls)obj).ContactRelationGuid);
                        if (cdrc != null) {
                            cdrc.NTransfert = ((CDataRelationCalls)obj).NTransfert;
                        }
                    }
                }
             }
             catch(Exception e){ CLogger.Error(e.StackTrace); }
        }

        /// <summary>
        /// Mise à jour de la dernière liste d'appel transférer 
        /// </summary>

        private void UpdateLastTransfertList(string contactRelationGuid) {

            // Uses the same 36-character rule as treatRC to build or look up the target, then adds
            // it at the front of the recent list.
            try {
                CContactExt cmcpo;
                    if (contactRelationGuid.Length < 36) // C'est un numéro de tel
                    {
                        cmcpo = new CContactExt(contactRelationGuid);
                    }
                    else
                    {
                        cmcpo = CContextPO.Controllers.ContactsController.GetPersonByPersonGuid(contactRelationGuid);
                    }

                    if (cmcpo != null) {
                        AddInLastTransfert(cmcpo);
                        // Trims from the end: after an insert makes four entries, index 3 is
                        // removed and three remain.
                        while (LastTransfert.Count > 3)
                        {
                            int index = LastTransfert.Count - 1;
                            if (index > 0) LastTransfert.RemoveAt(index);
                        }
                    }
            }
            catch (Exception e) { CLogger.Error(e.StackTrace); }
        }

        /// <summary>
        /// Ajout d'un resultat dans la liste des derniers transferts
        /// </summary>
        /// <param name="cmcpo">Contact à ajouter</param>
        private void AddInLastTransfert(CContactExt cmcpo)
        {
            // The timer is stopped while the list changes and restarted afterwards, so the
            // supervision check always comes four seconds after the latest addition. An older
            // entry for the same contact is removed first, so a repeated target moves to the top
            // instead of appearing twice.
            try
            {
                CLogger.Info("CRelationCalls - AddInLastTransfert");
                if (cmcpo != null) {
                    _timerSupervision.Stop();
                    removeInLastTransfert(cmcpo);
                    LastTransfert.Insert(0, cmcpo);  
                    // Called without a null check, so SetView must have supplied a view before a
                    // transfer is recorded; otherwise the exception is logged and the timer is not
                    // restarted.
                    _relationsCallsView.ShowLastTransfert();
                    _timerSupervision.Start();
                }
            }
            catch (Exception e) {
                CLogger.Error(e.StackTrace);
            }
        }

        /// <summary>
        /// Removes at most one matching entry from the recent list and hides the panel when the
        /// list is then empty.
        /// </summary>
        private void removeInLastTransfert(CContactExt cmcPo) {
            try {
                CLogger.Info("CRelationCalls - removeInLastTransfert");
                if (LastTransfert.Count > 0) { 
                    CContactExt[] tabPersonFind;
                    // With a PersonGuid, entries match on it; number-only contacts are new objects
                    // each time, so they match on equal Lastname and the entry's first phone value
                    // being among the given contact's phones.
                    if(!String.IsNullOrEmpty(cmcPo.PersonGuid)) tabPersonFind = LastTransfert.Where(u => u.PersonGuid == cmcPo.PersonGuid).ToArray();
                    else tabPersonFind = LastTransfert.Where(u => u.Lastname == cmcPo.Lastname && cmcPo.PhonesExt.Count(p => p.Value == u.PhonesExt[0].Value) > 0).ToArray();
                    if (tabPersonFind != null) {
                        // When the view is a WPF DispatcherObject, the removal is marshalled to
                        // its thread; a view of any other type leaves the removal on the calling
                        // thread.
                        DispatcherObject dis = _relationsCallsView as DispatcherObject;
                        CContactExt contactRelationCall = tabPersonFind.FirstOrDefault();
                        if (contactRelationCall != null) { 
                        int indexContact = LastTransfert.IndexOf(contactRelationCall);
                            if (indexContact >= 0 && indexContact < LastTransfert.Count)
                            {
                                if (dis != null && !dis.CheckAccess())
                                {
                                    // Invoke is synchronous, so the item is gone before the count
                                    // test below runs.
                                    dis.Dispatcher.Invoke((Action)delegate
                                    {
                                        LastTransfert.RemoveAt(indexContact);
                                    }, null);
                                      
                                }
                                else
                                {
                                    LastTransfert.RemoveAt(indexContact);
                                }
                            }
                        }

                    }

                }

                // Runs whether or not anything matched, so an already empty list also hides the
                // panel.
                if (LastTransfert.Count == 0)
                {
                    _relationsCallsView.HideLastTransfert();
               
                    CLogger.Info("CRelationCalls - HideLastTransfert");
                }

            }
            catch (Exception e) { CLogger.Error("ERROR - CRelationCalls - removeInLastTransfert : " + e.Message); }

        }

        /// <summary>
        /// Création d'une nouvelle relationsCalls
        /// </summary>
        private void newRelationsCalls(string personGuid, string personRelationGuid)
        {
            // Creates and stores a relation whose first transfer is this one, then indexes its
            // resolved contact the same way treatRC does.
            try
            {
                CDataRelationCalls cdrc = new CDataRelationCalls();
                cdrc.PersonGuid = personGuid;
                cdrc.ContactRelationGuid = personRelationGuid;
                // Starts at 1 because the transfer being recorded now is the first.
                cdrc.NTransfert = 1;
                CXmlDataFormat.Instance.ListRelationCalls.Add(cdrc);

                CContactExt cmcpo = null;
                if (cdrc.ContactRelationGuid.Length < 36) // C'est un numéro de tel
                {
                    cmcpo = new CContactExt(cdrc.ContactRelationGuid);
                }
                else
                {
                    cmcpo = CContextPO.Controllers.ContactsController.GetPersonByPersonGuid(cdrc.ContactRelationGuid);
                }
                if (cmcpo != null)
                {
                    cmcpo.NTransfert = cdrc.NTransfert;
                    addInIndexRelationCallsPersonGuid(cdrc, cmcpo);
                    
                }
                else
                {
                    CLogger.Warn("CRelationsCall - newRelationsCalls - Pb add relationCalls in IndexRelationCallsContactGuid");
                }

            }
            catch (Exception e)
            {
                CLogger.Error(e.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the shown collection in descending NTransfert order, swapping in the given
        /// object wherever an entry has the same PersonGuid. Clear then re-adding raises a reset
        /// followed by one add notification per item.
        /// </summary>
        private void updateContact(CContactExt cmcpo) {
            try
            {
                if (cmcpo != null && ContactsRelationsCalls != null && ContactsRelationsCalls.Count > 0)
                {
                    var obOutPut = ContactsRelationsCalls.OrderByDescending(u => u.NTransfert).ToArray();
                    ContactsRelationsCalls.Clear();
                    foreach (var item in obOutPut)
                    {
                        if (item.PersonGuid == cmcpo.PersonGuid)
                            ContactsRelationsCalls.Add(cmcpo);
                        else
                            ContactsRelationsCalls.Add(item);
                    }
                }

            }
            catch (Exception e) { CLogger.Error(e.StackTrace); }
        }

        /// <summary>
        /// Stops itself, so each start gives one check. Every recent target with no supervised
        /// connection is removed.
        /// </summary>
        private void timerSupervision_Tick(object sender, EventArgs e) {
            try
            {
                _timerSupervision.Stop();
                if (LastTransfert != null && LastTransfert.Count > 0)
                {
                    // Iterates a copy because removeInLastTransfert changes LastTransfert, and
                    // changing a collection while enumerating it throws.
                    foreach (var contactExt in CUtils.CopyCollection<CContactExt, CContactExt>(LastTransfert.ToArray()).ToArray())
                    {
                        if (CContextPO.Controllers.Events.GetConnectionSupervisionByContactExt(contactExt) == null)
                            removeInLastTransfert(contactExt);
                    }
                }
            }
            catch (Exception ex) { CLogger.Error(ex); }                
        }        

        /// <summary>
        /// Only user contacts get rule text: an empty RuleGuid clears it; otherwise a rule named
        /// "[NewRuleCreation_Name] 2" with forward number 1234 becomes "Règle active : " plus the
        /// localized name, " 2 -&gt; 1234".
        /// </summary>
        private void updateRuleInfo(CContactExt contactExt) {
            try
            {
                if (contactExt != null && contactExt.IsUser)
                {
                    Telvirex.TWS.GenericClass.SRuleState ruleState = CContextPO.Controllers.Events.GetRulesByuserGuid(contactExt.Guid);
                    if (string.IsNullOrEmpty(ruleState.RuleGuid))
                        contactExt.RuleInfo = null;
                    else
                    {
                        contactExt.RuleInfo ="Règle active : "+ ruleState.Name.Replace("[NewRuleCreation_Name]", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN","resources","NewRuleCreation_Name", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture));
                        if (!string.IsNullOrEmpty(ruleState.ForwardNunber))
                            contactExt.RuleInfo += " -> " + ruleState.ForwardNunber ;
                    }
                    contactExt.RefreshRuleInfo();
                }

            }
            catch (Exception e) { CLogger.Error(e); }
        }
         #region ### IRelationsCallsController ###
         /// <summary>
         /// Builds the index once, and only when the preference allows it and the stored list has
         /// entries; an empty list leaves isLoad false so a later call can still build it.
         /// </summary>
         public void InitDataRelationCalls() {
            try {
                CLogger.Info("Enter CRelationsCalls - InitDataRelationCalls()");

                if (!isLoad && CContextPO.Controllers.PreferenceController.AuthorizeRC && CXmlDataFormat.Instance != null && CXmlDataFormat.Instance.ListRelationCalls != null && CXmlDataFormat.Instance.ListRelationCalls.Count > 0) {

                    DateTime start = DateTime.Now;
                    queueRC = new Queue<CDataRelationCalls>(CXmlDataFormat.Instance.ListRelationCalls);
                    for (int i = 0; i < 10; i++)
                    {
                        // The threads are not joined, so the method returns while indexing goes on
                        // and the logged time covers only starting them; they are foreground
                        // threads, so they keep the process alive until the queue is empty.
                        Thread thread = new Thread(new ParameterizedThreadStart(onThreadRC));
                        if (thread != null) thread.Start();
                    }
                    TimeSpan diffTime = DateTime.Now - start;
                    Console.WriteLine("RC index creation time : "+diffTime.Milliseconds+"ms");

                    // Set right after the threads start, so a second call is ignored even while
                    // the workers are still running.
                    isLoad = true;
                }
            }
            catch (Exception e) {
                CLogger.Error(e.StackTrace);
            }
                CLogger.Info("Exit CRelationsCalls - InitDataRelationCalls()");
        }

        public void SetView(IRelationsCallsView view) {
            _relationsCallsView = view;
        }

        #region ### Call Supervision ###

        /// <summary>
        /// No connection disables transfer for every shown contact; for a connection that is not an
        /// established incoming call the flag comes from CDataUtils.SetCanTransfert; for an
        /// established incoming call each flag is left as it was.
        /// </summary>
        public void SetCanTransfert(Telvirex.TWS.GenericClass.CGenericConnection connection) {
            
            if(CContextPO.Controllers.PreferenceController.AuthorizeRC)
                try {
                    if (ContactsRelationsCalls != null && ContactsRelationsCalls.Count > 0) {
                        foreach (var contactExt in ContactsRelationsCalls)
                        {
                            if (connection == null)
                                contactExt.CanTransfertCall = false;
                            else
                                if (connection.m_connectionDirection != TWS_Constants.EConnectionDirection.ConnectionDirectionIncoming || connection.m_currentState != TWS_Constants.EConnectionState.CallStateEstablished)
                                    contactExt.CanTransfertCall = TWS_Models.CDataUtils.SetCanTransfert(connection.m_Users, contactExt);                           
                        }
                    }
                }
                catch (Exception e) { CLogger.Error("CRelationCalls - SetCanTransfert : " + e.Message); }
        }

        #endregion
      
        /// <summary>
        /// Records one transfer from personGuid to personRelationGuid, then updates the recent list
        /// in every authorized case, even when nothing was saved.
        /// </summary>
        public void SaveOrCreateRelationsCalls(string personGuid, string personRelationGuid) {
            try {
                if (CContextPO.Controllers.PreferenceController.AuthorizeRC)
                {
                    if (_relationCallsPersonGuid.ContainsKey(personGuid))
                    {
                        List<CContactExt> lc = _relationCallsPersonGuid[personGuid];
                        if (lc != null && lc.Count > 0)
                        {
                            CContactExt cmcpo;
                            
                            // Keys under 16 characters match on DefaultPhone; longer keys match on
                            // PersonGuid, while newRelationsCalls treats keys under 36 characters
                            // as numbers.
                            if (personRelationGuid.Length < 16)
                                cmcpo = lc.FirstOrDefault(u => u.DefaultPhone == personRelationGuid);
                            else
                                cmcpo = lc.FirstOrDefault(u => u.PersonGuid == personRelationGuid);
                            if (cmcpo == null)
                            {
                                newRelationsCalls(personGuid, personRelationGuid);
                                // The list is changed in place by newRelationsCalls, so reading it
                                // again gets the same list with the new contact.
                                lc = _relationCallsPersonGuid[personGuid];
                                if(lc!=null && lc.Count>0)
                                    cmcpo = lc.FirstOrDefault(u => u.PersonGuid == personRelationGuid);
                            }
                            // A relation just created by newRelationsCalls already counts this transfer.
                            else if (cmcpo != null)
                            {
                                // The in-memory count rises at once; the stored relation gets it
                                // later on the background thread.
                                cmcpo.NTransfert += 1;
                                Thread thread = new Thread(new ParameterizedThreadStart(onUpdateDataRelationCall)) { IsBackground = true };
                                thread.Start(new CDataRelationCalls() { PersonGuid = personGuid, ContactRelationGuid = personRelationGuid, NTransfert = cmcpo.NTransfert });
                            }
                            else
                                CLogger.Warn("CRelationCalls - SaveOrCreateRelationsCalls - relationsCalls no Save (contact non reconnu)");
                        }
                        else
                            CLogger.Warn("CRelationCalls - SaveOrCreateRelationsCalls - relationsCalls no Save (pas de liste de contact dans la relation d'appels)");
                    }
                    else
                    {
                        // First transfer for an unknown person creates the relation and its index
                        // entry.
                        newRelationsCalls(personGuid, personRelationGuid);
                    }
                    UpdateLastTransfertList(personRelationGuid);
                }

            }
            catch (Exception e)
            {
                CLogger.Error(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// An empty id means the caller is taken from the first active call, and only when that
        /// call is not inbound and connected. The method then calls itself with that caller's key,
        /// when the caller has one.
        /// </summary>
        public void LoadRelationCalls(string relationCallsId, bool isActivate = false) {
            // With an id, the shown collection is replaced by that key's targets, most transferred
            // first, and IsDisplay is true only when some were found.
            try {

                if (CContextPO.Controllers.PreferenceController.AuthorizeRC)
                {
                    Console.WriteLine("LoadRelationCalls - relationCallsIs : {0}, isActivate : {1}", relationCallsId, isActivate);
                    CDisplayRelationsCalls dispRC = new CDisplayRelationsCalls() { IsActivate = isActivate };

                    Console.WriteLine("Enter CRelationsCalls - LoadRelationCalls()");
                    if (!string.IsNullOrEmpty(relationCallsId))
                    {
                        if (contactsRelationsCalls.Count > 0)
                        {
                            ContactsRelationsCalls.Clear();
                        }


                        List<CContactExt> lc;
                        if (_relationCallsPersonGuid.ContainsKey(relationCallsId) && _relationCallsPersonGuid.TryGetValue(relationCallsId, out lc) && lc != null && lc.Count > 0)
                        {
                            ContactsRelationsCalls.AddRange(lc.OrderByDescending(u => u.NTransfert).ToObservableCollection());
                        }

                        dispRC.IsDisplay = ContactsRelationsCalls.Count > 0;


                    }
                    else if (CContextPO.Controllers.CallEventController.ActiveCallEvent.Count > 0 && CContextPO.Controllers.CallEventController.ActiveCallEvent[0] != null)
                    {
                        // Same direction and state test as SetCanTransfert: an established
                        // incoming call does not load relations.
                        if (CContextPO.Controllers.CallEventController.ActiveCallEvent[0] != null && CContextPO.Controllers.CallEventController.ActiveCallEvent[0].m_Users[0] != null && (CContextPO.Controllers.CallEventController.ActiveCallEvent[0].m_connectionDirection != TWS_Constants.EConnectionDirection.ConnectionDirectionIncoming || CContextPO.Controllers.CallEventController.ActiveCallEvent[0].m_currentState != TWS_Constants.EConnectionState.CallStateEstablished))
                        {
                            string personGuid = CContextPO.Controllers.CallEventController.ActiveCallEvent[0].m_Users[0].PersonGuid;
                            // Without a PersonGuid or DomainGuid the caller is keyed by its public
                            // number, the same kind of key relations to numbers use.
                            if (string.IsNullOrEmpty(personGuid) || string.IsNullOrEmpty(CContextPO.Controllers.CallEventController.ActiveCallEvent[0].m_Users[0].DomainGuid)) personGuid = CContextPO.Controllers.CallEventController.ActiveCallEvent[0].m_Users[0].m_publicUserNumber;
                            // A caller with no number either (withheld) has no key: calling again
                            // with an empty id would come back here without end.
                            if (!string.IsNullOrEmpty(personGuid))
                                LoadRelationCalls(personGuid, isActivate);
                        }
                    }
                    else
                    {
                        dispRC.IsDisplay = false;
                    }
                    // In the active-call branch IsDisplay keeps its default, and this runs after
                    // the nested call has already raised its own event, so two commands reach the
                    // tabs controller.
                    onRelationsCallsEvent(dispRC);

                     Console.WriteLine("Exit CRelationsCalls - LoadRelationCalls()");
                }
            }
            catch (Exception e) {
                CLogger.Error("Catch CRelationCalls - LoadRelationCalls : " + e.Message);
            }
        }

        /// <summary>
        /// Stored relations whose target key equals one of the contact's phone values are re-keyed
        /// to its PersonGuid, so a number that became a known contact keeps its history; the shown
        /// list is then rebuilt.
        /// </summary>
        public void UpdateContactInRelationCalls(CContactExt cmcPo) {
            if (CContextPO.Controllers.PreferenceController.AuthorizeRC)
            {
                try
                {
                    CDataRelationCalls[] tabRc = CXmlDataFormat.Instance.ListRelationCalls.Where(u => cmcPo.PhonesExt.Count(p => p.Value == u.ContactRelationGuid) > 0).ToArray();
                    if (tabRc != null && tabRc.Length > 0)
                    {
                        foreach (CDataRelationCalls item in tabRc)
                        {
                            item.ContactRelationGuid = cmcPo.PersonGuid;
                        }
                    }

                    updateContact(cmcPo);
                }
                catch (Exception e) { CLogger.Error("CrelationCalls - UpdateContact : " + e.Message); }
            }
        }

        /// <summary>
        /// The view is shown or hidden only through this tabs command, which receives the display
        /// state built by LoadRelationCalls.
        /// </summary>
        private void onRelationsCallsEvent(CDisplayRelationsCalls dispRC)
        {
            try
            {
                CContextPO.Controllers.TabsController.Command_RelationsCallsView.Execute(dispRC);
            }
            catch (Exception e) { CLogger.Error("CRelationCalls - OnRelationsCallsEvent : " + e.Message); }
        }

        #endregion

        /// <summary>
        /// The sender is the supervision object; recent targets owning a phone equal to its device
        /// number are removed once that connection is cleared or has no state.
        /// </summary>
        private void events_CallSupervisionEvent(object sender, EventArgs e) {

            try{
                Telvirex.TWS.GenericClass.CGenericConnectionSupervision supervision = (Telvirex.TWS.GenericClass.CGenericConnectionSupervision)sender;
                if (supervision != null && LastTransfert != null && LastTransfert.Count>0)
                {
                    // An empty device number matches no entry.
                    CContactExt[] contactExtRelations = LastTransfert.Where(u => supervision.m_deviceNumber != "" && u.PhonesExt.FirstOrDefault(p => p.Value == supervision.m_deviceNumber) !=null).ToArray();
                    if (contactExtRelations != null && contactExtRelations.Length > 0)
                    {
                        foreach (var contactExt in contactExtRelations)
                        {
                            if(supervision.m_currentState== TWS_Constants.EConnectionState.ConnectionCleared || supervision.m_currentState== TWS_Constants.EConnectionState.CallStateNone)
                            {
                                removeInLastTransfert(contactExt);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { CLogger.Error(ex.StackTrace); }            
        }

        /// <summary>
        /// The sender is the rule event; the shown contact whose Guid equals its UserGuid gets
        /// fresh rule text, and no match passes null, which updateRuleInfo ignores.
        /// </summary>
        private void events_RuleEvent(object sender, EventArgs e) {
            try
            {
                if (sender != null && ContactsRelationsCalls != null)
                {
                    Telvirex.TWS.GenericClass.CGenericRuleEvent ruleEvent = (Telvirex.TWS.GenericClass.CGenericRuleEvent)sender;
                    if (ruleEvent != null && ContactsRelationsCalls.Count > 0 && !string.IsNullOrEmpty(ruleEvent.UserGuid))
                        updateRuleInfo(ContactsRelationsCalls.FirstOrDefault(p => p.Guid == ruleEvent.UserGuid ));
                }
            }
            catch (Exception ex) { CLogger.Error("CContactsControlller - Events_RuleEvent : " + ex.StackTrace); }            
        }

        #region \\\\\\\\\\\\\\\\\\\\\\ NotifyPropriertyHandler \\\\\\\\\\\\\\\\\\\\
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the handler first means an unsubscribe on another thread between the null
            // test and the call cannot make the call hit null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}

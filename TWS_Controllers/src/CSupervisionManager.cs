/*
 * Keeps one connection supervision entry per device number in a concurrent dictionary, and holds
 * an entry only while its device is in TERMINAL_MODE or GSM_CALL. HaveToSave reports whether an
 * incoming supervision would change what is stored, and Save applies it by adding, replacing or
 * removing the entry through changeDico. Lookups by phone number, or by a contact's phones, read
 * the same dictionary without taking the lock.
 */
using Telvirex.TWS.GenericClass;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TWS_Constants;
using DorsaLix;
using TWS_Logger;
using TWS_Models.Contact;

namespace TWS_Controllers
{
    class CSupervisionManager
    {
        private CEventsController _eventController;

        /// <summary>
        /// Keyed by m_deviceNumber; each value is the last saved supervision object for that
        /// device.
        /// </summary>
        private ConcurrentDictionary<string, CGenericConnectionSupervision> _dicoSupervision = new ConcurrentDictionary<string, CGenericConnectionSupervision>();
        public ConcurrentDictionary<string, CGenericConnectionSupervision> DicoSupervision
        {
            get { return _dicoSupervision; }
        }
        public CSupervisionManager(CEventsController eventController)
        {
            this._eventController = eventController;
        }

        /// <summary>
        /// Returns true when a known device's state differs from its stored state, which covers
        /// moving to a state that will remove it. It also returns true when an unknown device
        /// arrives in TERMINAL_MODE or GSM_CALL. For example, stored GSM_CALL and incoming GSM_CALL
        /// gives false, while stored GSM_CALL and incoming TERMINAL_MODE gives true.
        /// </summary>
        internal bool HaveToSave(CGenericConnectionSupervision cgcs)
        {
            try
            {
                // ConcurrentDictionary makes each single call atomic but not the check-then-act
                // sequence, so this lock serializes that sequence with Save, which locks the same
                // object.
                lock (_dicoSupervision)
                    if (_dicoSupervision.ContainsKey(cgcs.m_deviceNumber))
                    {
                        if (_dicoSupervision[cgcs.m_deviceNumber].m_currentState != cgcs.m_currentState)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (cgcs.m_currentState == EConnectionState.TERMINAL_MODE || cgcs.m_currentState == EConnectionState.GSM_CALL)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
            }
            catch (Exception e)
            {
                CLogger.Error(e.Message);
            }
            return false;
        }

        /// <summary>
        /// A known device goes to changeDico, while an unknown device is added only in an active
        /// state; any other state for an unknown device is ignored.
        /// </summary>
        internal void Save(CGenericConnectionSupervision cgcs)
        {
            try
            {
                lock (_dicoSupervision)
                    if (_dicoSupervision.ContainsKey(cgcs.m_deviceNumber))
                    {
                        changeDico(cgcs);
                    }
                    else
                    {
                        if (cgcs.m_currentState == EConnectionState.TERMINAL_MODE || cgcs.m_currentState == EConnectionState.GSM_CALL)
                            _dicoSupervision.TryAdd(cgcs.m_deviceNumber, cgcs);
                    }
            }
            catch (System.Exception e)
            {
                CLogger.Error(e);
            }
        }

        private void changeDico(CGenericConnectionSupervision cgcs)
        {
            try
            {
                // An active state replaces the stored entry. TryUpdate compares against the value
                // read just before, and both calls run under Save's lock.
                if (cgcs.m_currentState == EConnectionState.TERMINAL_MODE || cgcs.m_currentState == EConnectionState.GSM_CALL)
                {
                    CGenericConnectionSupervision cgcsBefore;
                    _dicoSupervision.TryGetValue(cgcs.m_deviceNumber, out cgcsBefore);
                    _dicoSupervision.TryUpdate(cgcs.m_deviceNumber, cgcs, cgcsBefore);

                }
                else
                {
                    // Any other state drops the device, so a later active state for it counts as a
                    // new entry.
                    CGenericConnectionSupervision cgcsRemoved;
                    _dicoSupervision.TryRemove(cgcs.m_deviceNumber, out cgcsRemoved);
                    CLogger.Info(" _dicoSupervision.Remove(" + cgcs.m_deviceNumber + ")");
                    GC.Collect();
                    CLogger.Info("Call GC");
                    if (_dicoSupervision.Count>0)
                    {
                        CLogger.Info("_dicoSupervision Count : " + _dicoSupervision.Count);
                    }
                    else
                    {
                        CLogger.Info("_dicoSupervision Empty ");
                    }
                }
            }
            catch (System.Exception e)
            {
                CLogger.Error(e); 
            }
           
        }

        /// <summary>
        /// The phone number must equal the stored device number exactly; null is returned when
        /// there is no match.
        /// </summary>
        internal CGenericConnectionSupervision GetConnectionSupervisionByPhoneNumber(String phoneNumber)
        {
            try
            {

                CGenericConnectionSupervision cgsc;
                if (DicoSupervision.TryGetValue(phoneNumber, out cgsc))
                    return cgsc;
            }
            catch (Exception e)
            {
                CLogger.Error(e);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Returns the entry for the first phone, in list order, that has one. Returns null for a
        /// null contact, a contact with no phones, or no match.
        /// </summary>
        internal CGenericConnectionSupervision GetConnectionSupervisionByContact(CContactExt contact)
        {
            try
            {
                if (contact != null && contact.PhonesExt!=null && contact.PhonesExt.Count>0)
                {
                    CGenericConnectionSupervision cgsc;
                    foreach (CPhoneExt p in contact.PhonesExt)
                    {
                        cgsc = GetConnectionSupervisionByPhoneNumber(p.Value);
                        if (cgsc != null)
                            return cgsc;
                    }
                    
                }
                    
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
            return null;
        }


    }
}

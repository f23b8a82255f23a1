/*
 * Keeps a lock-guarded, string-keyed dictionary of items that a subclass loads on demand through
 * getItem, and drops entries when update notices arrive. A subclass names in its constructor the
 * update kinds to follow. Get then serves hits from the dictionary and fills misses from getItem.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using TWS_Constants;
using DorsaLix;
using TWS_Interfaces;
using TWS_Logger;

namespace TWS_Context
{
    public abstract class CCacheBase<T> where T : class
    {

        //constructeur
        //--------------------------------------------------------
        protected CCacheBase()
        { }


        //donnees
        //--------------------------------------------------------
        protected Dictionary<string, T> _items = new Dictionary<string, T>();


        //fonctions protegees
        //--------------------------------------------------------
        protected void subscribeToUpdate(params EUpdateWhat[] whats)
        {
            foreach (var w in whats)
            {
                CContext.Controllers.Update.Subscribe(w, this.onExpiration);
            }
        }

        //fonctions publiques
        //--------------------------------------------------------
        public T Get(string key)
        {
            lock (_items)
            {

                if (_items.ContainsKey(key))
                {
                    return _items[key];
                }

                // The load runs inside the lock, so concurrent misses and expirations wait for it.
                // A null result is not stored, so a missing item is looked up again on every call.
                var data = this.getItem(key);
                if (data != null)
                {
                    _items.Add(key, data);
                }
                return data;
            }
        }

        /// <summary>
        /// Returns one entry per key in the same order, with null where nothing was found; each key
        /// takes the lock on its own.
        /// </summary>
        public T[] Get(string[] keys)
        {
            var items = new List<T>();
            foreach (var k in keys)
            {
                items.Add(this.Get(k));
            }
            return items.ToArray();
        }


        //fonctions privees
        //--------------------------------------------------------
        protected virtual T getItem(string key)
        {
            return default(T);
        }

        protected void onExpiration(string key)
        {
            lock (_items)
            {
                // A null or empty key clears every entry rather than one.
                if (string.IsNullOrEmpty(key))
                {
                    _items.Clear();
                    return;
                }
                _items.Remove(key);
            }
        }

    }
}

/*
 * Sorts contact lists by descending priority, then by name when priorities tie. A list with Guid
 * "0000" scores 1000; a TWS directory adds 500 if private or 100 if public. Any exception is
 * logged, and the pair is then treated as equal.
 */
using System;
using System.Collections.Generic;
using TWS_Logger;
using TWS_Models.Contact;

namespace TWS_Models.Comparers
{
    public class CContactsListsComparer : IComparer<CContactsListBindable>
    {
        public int Compare(CContactsListBindable x, CContactsListBindable y)
        {
            int ret = 0;
            try
            {
                // Subtracting x from y puts higher scores first: a private directory (500) against
                // a public one (100) gives -400.
                ret = getPriority(y) - getPriority(x);
                if (ret == 0 && x != null && y != null)
                {
                    ret = x.Name.CompareTo(y.Name);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }

            return ret;
        }

        private int getPriority(CContactsListBindable x)
        {
            int ret = 0;
            try
            {
                // A null list throws here and is caught, so it scores 0.
                if (x.Guid == "0000")
                {
                    ret += 1000;
                }

                if (x.IsTwsDirectory)
                {
                    if (!x.IsPublic)
                    {
                        ret += 500;
                    }
                    else
                    {
                        ret += 100;
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }

            return ret;
        }
    }
}

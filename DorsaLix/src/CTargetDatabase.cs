using System;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// Names the physical database where the documents of a class are written (CDatabaseMongo opens
    /// the database of that name). A class without it is written to EDorsaLix.DORSALIX.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class CTargetDatabase : Attribute
    {
        #region Properties

        public EDorsaLix TargetDatabase { get; private set; }

        #endregion

        #region ctor

        public CTargetDatabase(EDorsaLix targetDatabase)
        {
            this.TargetDatabase = targetDatabase;
        }

        #endregion
    }
}

using System;
using TWS_Constants;

namespace TWS_Interfaces
{
    /// <summary>
    /// Tells subscribers that stored data changed. The callback gets the guid of the changed
    /// item, or an empty key when everything of that kind may have changed.
    /// </summary>
    public interface IUpdateController
    {
        #region <subscriptions...>
        void Subscribe(EUpdateWhat what, Action<string> callback);
        #endregion
    }
}

using DorsaLix;

namespace TWS_Interfaces
{
    /// <summary>
    /// Administration data read in process by the server side.
    /// </summary>
    public interface IAdminController
    {
        #region <applications...>
        /// <summary>
        /// Every stored application.
        /// </summary>
        CApplication[] GetAllApplications();
        #endregion
    }
}

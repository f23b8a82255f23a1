using System.Linq;
using DorsaLix;
using TWS_Interfaces;

namespace TWS_Context.Controllers
{
    /// <summary>
    /// Administration data read from the database.
    /// </summary>
    public class CAdminController : IAdminController
    {
        //fonctions publiques
        //--------------------------------------------------------
        public CApplication[] GetAllApplications()
        {
            return CContext.Database.Queryable<CApplication>().ToArray();
        }
    }
}

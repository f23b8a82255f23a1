using TWS_Interfaces;

namespace TWS_Context.Controllers
{
    /// <summary>
    /// Server controller behind CContext.Controllers; no caller uses a member of it yet.
    /// </summary>
    public class CCollaborationController : ICollaborationController
    {
    }
}

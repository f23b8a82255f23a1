namespace TWS_Interfaces
{
    /// <summary>
    /// Server controller handed out by CContext.Controllers; no caller uses a member of it yet.
    /// </summary>
    public interface IContactsListsController
    {
    }
}

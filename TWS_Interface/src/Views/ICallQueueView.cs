namespace TWS_Interface.Views
{
    /// <summary>
    /// Call queue panel. The controller only uses it as the DispatcherObject whose thread owns the
    /// bound queue collections.
    /// </summary>
    public interface ICallQueueView
    {
    }
}

namespace TWS_Interface.Views
{
    /// <summary>
    /// Receives the result code name of each call-control web-service call.
    /// </summary>
    public interface ICallView
    {
        void resultToolKitWS(string wsName, string resultWs);
    }
}

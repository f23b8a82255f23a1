namespace TWS_Interface.Views
{
    /// <summary>
    /// Login panel: progress messages and the result of the login.
    /// </summary>
    public interface IAuthenticationLoginView
    {
        void DisplayInfos(string info);

        void IsAuthenticated(bool isAuthenticated);
    }
}

namespace TWS_Interface.Views
{
    /// <summary>
    /// Last transfers panel.
    /// </summary>
    public interface IRelationsCallsView
    {
        void ShowLastTransfert();

        void HideLastTransfert();
    }
}

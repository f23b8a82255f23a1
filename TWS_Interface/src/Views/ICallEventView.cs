namespace TWS_Interface.Views
{
    /// <summary>
    /// Active call panel: enables or disables the call buttons.
    /// </summary>
    public interface ICallEventView
    {
        void ActiveButton(bool isBis, bool isConf, bool isTransfert, bool isAlternate, bool isRecover, bool isOnHold, bool isHangUp);
    }
}

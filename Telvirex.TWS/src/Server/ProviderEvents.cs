using System;

namespace Telvirex.TWS.Server
{
    /// <summary>
    /// Raised by a provider (CGenericProvider.OnEvent) for its listeners.
    /// </summary>
    public delegate void ProviderEventHandler(object sender, ProviderEventArgs e);

    /// <summary>
    /// What a provider tells its listeners; a PBX plug-in derives from it.
    /// </summary>
    public class ProviderEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The provider is connected again after a restart; id is the provider id (the monitor's
    /// RestartMonitoredDevice has this shape).
    /// </summary>
    public delegate void RestartEvent(string id);

    /// <summary>
    /// The provider lost its PBX link; id is the provider id (the monitor's Disconnected has this
    /// shape).
    /// </summary>
    public delegate void DisconnectedEvent(string id);
}

namespace RPCSharedBrokerSessionMgr2 {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Event delegate for OnLogout event.
    /// </summary>
    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnLogoutEventHandler();

    /// <summary>
    /// Event delegate for OnRpcCallRecorded event.
    /// </summary>
    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnRpcCallRecordedEventHandler();

    /// <summary>
    /// Event delegate for OnClientConnect event.
    /// </summary>
    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnClientConnectEventHandler(int eventData, ref String connIdOUT, out int pidOUT, out String clientAddressOUT, out String mOUT);

    /// <summary>
    /// Event delegate for OnClientDisconnect event.
    /// </summary>
    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnClientDisconnectEventHandler(int eventData, ref String connIdOUT);

    /// <summary>
    /// Event delegate for OnContextChanged event.
    /// </summary>
    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnContextChangedEventHandler(int eventType, String param);

    /// <summary>
    /// Event delegate for OnRPCBFailure event.
    /// </summary>
    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnRPCBFailureEventHandler(int eventData);

    /// <summary>
    /// Event delegate for OnLoginError event.
    /// </summary>
    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnLoginErrorEventHandler(int eventData, ref String idOUT, ref String domainOUT);

    /// <summary>
    /// Event delegate for OnConnectionDropped event.
    /// </summary>
    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnConnectionDroppedEventHandler();
}

namespace RPCSharedBrokerSessionMgr2 {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Container class for event. Users need to hook events on implementation class of this interface
    /// to receive events from the implementing COM object.
    /// </summary>
    [ComVisible(false), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeLibType(TypeLibTypeFlags.FHidden), ComEventInterface(typeof(ISharedBrokerEvents), typeof(ISharedBrokerEvents_EventProvider))]
    public interface ISharedBrokerEvents_Event {
        event ISharedBrokerEvents_OnLogoutEventHandler OnLogout;

        event ISharedBrokerEvents_OnRpcCallRecordedEventHandler OnRpcCallRecorded;

        /// <summary>
        /// Handlers receive the client's unique id and whether its connection is new, shared or
        /// for debugging.
        /// </summary>
        event ISharedBrokerEvents_OnClientConnectEventHandler OnClientConnect;

        event ISharedBrokerEvents_OnClientDisconnectEventHandler OnClientDisconnect;

        event ISharedBrokerEvents_OnContextChangedEventHandler OnContextChanged;

        event ISharedBrokerEvents_OnRPCBFailureEventHandler OnRPCBFailure;

        event ISharedBrokerEvents_OnLoginErrorEventHandler OnLoginError;

        event ISharedBrokerEvents_OnConnectionDroppedEventHandler OnConnectionDropped;
    }
}

/*
 * Declares the managed view of a COM shared broker session manager so .NET code can create the
 * broker object, call its methods and receive its events. SharedBrokerClass is the creatable
 * class. Each of its extern methods forwards through COM by DispId and returns an
 * ISharedBrokerErrorCode, with its results passed back in out parameters as BSTR strings, ints or
 * a double. ISharedBrokerEvents is the outgoing dispinterface that the COM object calls. The
 * ISharedBrokerEvents_* delegates give each of its eight events a managed signature, which the
 * class exposes as events. ISharedBrokerShowErrorMsgs supplies the error-display choice passed to
 * BrokerConnect.
 */
namespace RPCSharedBrokerSessionMgr2
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This is a pure dispinterface, so the COM side raises each event through IDispatch::Invoke
    /// with its DispId. Each DispId and parameter list here must match the type library, or that
    /// event's calls no longer reach the matching method.
    /// </summary>
    [ComImport, Guid("4674BFED-16D6-470F-9559-D81A7E08947C"), TypeLibType(TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISharedBrokerEvents
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnLogout();
        /// <summary>
        /// Only an int id is passed. The recorded call's fields are what GetRpcCallFromHistory
        /// returns when given an id of this kind.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnRpcCallRecorded([In] int uniqueRpcId);
        /// <summary>
        /// Connection arrives as a COM interface reference, so a handler receives a runtime
        /// callable wrapper for it, not a managed object.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnClientConnect([In] int UniqueClientId, [In] ISharedBrokerConnection Connection);
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnClientDisconnect([In] int UniqueClientId);
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnContextChanged([In] int connectionIndex, [In, MarshalAs(UnmanagedType.BStr)] string NewContext);
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnRPCBFailure([In, MarshalAs(UnmanagedType.BStr)] string ErrorText);
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnLoginError([In, MarshalAs(UnmanagedType.BStr)] string ErrorText);
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnConnectionDropped([In] int connectionIndex, [In, MarshalAs(UnmanagedType.BStr)] string ErrorText);
    }

    /// <summary>
    /// ComVisible(false) keeps these delegate types out of what COM sees. They exist so managed
    /// code can subscribe to the matching ISharedBrokerEvents member through the class events, so
    /// each must keep that member's parameter list.
    /// </summary>
    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnClientConnectEventHandler([In] int UniqueClientId, [In] ISharedBrokerConnection Connection);

    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnClientDisconnectEventHandler([In] int UniqueClientId);

    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnConnectionDroppedEventHandler([In] int connectionIndex, [In, MarshalAs(UnmanagedType.BStr)] string ErrorText);

    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnContextChangedEventHandler([In] int connectionIndex, [In, MarshalAs(UnmanagedType.BStr)] string NewContext);

    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnLoginErrorEventHandler([In, MarshalAs(UnmanagedType.BStr)] string ErrorText);

    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnLogoutEventHandler();

    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnRPCBFailureEventHandler([In, MarshalAs(UnmanagedType.BStr)] string ErrorText);

    [ComVisible(false)]
    public delegate void ISharedBrokerEvents_OnRpcCallRecordedEventHandler([In] int uniqueRpcId);

    /// <summary>
    /// This enum crosses COM by value, so the broker receives its numeric values, not its names.
    /// </summary>
    [Guid("F2D95A37-E489-4DAB-98AE-932F4CF823A6")]
    public enum ISharedBrokerShowErrorMsgs
    {
        /// <summary>
        /// The numbers 0 and 1 are part of the COM contract. For example, passing isemQuiet sends
        /// the integer 1 as BrokerConnect's ShowErrMsgs.
        /// </summary>
        isemRaise = 0,
        isemQuiet = 1
    }

    /// <summary>
    /// ComImport with FCanCreate means that new SharedBrokerClass() creates the COM object
    /// registered under this Guid instead of running managed code. ComSourceInterfaces names
    /// ISharedBrokerEvents as the event source in a list ended by two null characters, which is
    /// what connects the events below to that interface.
    /// </summary>
    [Guid("49EE6823-DC9E-4FEA-BFCC-40FAE9047EF6"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), ComSourceInterfaces("RPCSharedBrokerSessionMgr2.ISharedBrokerEvents\0\0"), ComImport]
    public class SharedBrokerClass : ISharedBroker, SharedBroker, ISharedBrokerEvents_Event
    {
        /// <summary>
        /// LoginStr is ref, so a value goes in and the broker may replace it. UniqueClientIId and
        /// ErrorMsg are out and are only written on return. ServerPort is passed as a string and
        /// RpcTimeLim as a plain int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        public virtual extern ISharedBrokerErrorCode BrokerConnect([In, MarshalAs(UnmanagedType.BStr)] string ClientName, [In] ISharedBrokerClient ConnectionType, [In, MarshalAs(UnmanagedType.BStr)] string ServerPort, [In] bool WantDebug, [In] bool AllowShared, [In] bool KernelLogin, [In] ISharedBrokerShowErrorMsgs ShowErrMsgs, [In] int RpcTimeLim, [In, MarshalAs(UnmanagedType.BStr), Out] ref string LoginStr, out int UniqueClientIId, [MarshalAs(UnmanagedType.BStr)] out string ErrorMsg);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        public virtual extern ISharedBrokerErrorCode BrokerDisconnect();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        public virtual extern ISharedBrokerErrorCode BrokerSetContext([In, MarshalAs(UnmanagedType.BStr)] string OptionName);
        /// <summary>
        /// RpcParams and RpcResults are each a single BSTR, and any structure inside them is left
        /// to the caller. UniqueRpcCallId has the same int type as OnRpcCallRecorded's uniqueRpcId
        /// and GetRpcCallFromHistory's first input.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern ISharedBrokerErrorCode BrokerCall([In, MarshalAs(UnmanagedType.BStr)] string RpcName, [In, MarshalAs(UnmanagedType.BStr)] string RpcParams, [In] int RpcTimeLimit, [MarshalAs(UnmanagedType.BStr)] out string RpcResults, out int UniqueRpcCallId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        public virtual extern ISharedBrokerErrorCode ReadRegDataDefault([In] IRegistryRootEnum Root, [In, MarshalAs(UnmanagedType.BStr)] string Key, [In, MarshalAs(UnmanagedType.BStr)] string Name, [In, MarshalAs(UnmanagedType.BStr)] string Default, [MarshalAs(UnmanagedType.BStr)] out string RegResult);
        /// <summary>
        /// Like every method here, this one is dispatched by its DispId, so the number must stay as
        /// the type library declares it, even where the sequence skips values.
        /// </summary>
        [DispId(10), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ISharedBrokerErrorCode GetRpcHistoryCountForClient([In] int UniqueClientId, out int rpcHistoryCount);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        public virtual extern ISharedBrokerErrorCode GetClientIdAndNameFromIndex([In] int clientIndex, out int UniqueClientId, [MarshalAs(UnmanagedType.BStr)] out string ClientName);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        public virtual extern ISharedBrokerErrorCode LogoutConnectedClients([In] int logoutTimeLimit);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(13)]
        public virtual extern ISharedBrokerErrorCode GetClientNameFromUniqueClientId([In] int UniqueClientId, [MarshalAs(UnmanagedType.BStr)] out string ClientName);
        [DispId(14), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ISharedBrokerErrorCode GetActiveBrokerConnectionIndexCount(out int connectionIndexCount);
        /// <summary>
        /// This fills three out values for one connectionIndex. connectedServerPort comes back as
        /// an int, while BrokerConnect takes ServerPort as a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(15)]
        public virtual extern ISharedBrokerErrorCode GetActiveBrokerConnectionInfo([In] int connectionIndex, [MarshalAs(UnmanagedType.BStr)] out string connectedServerIp, out int connectedServerPort, [MarshalAs(UnmanagedType.BStr)] out string lastContext);
        [DispId(16), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ISharedBrokerErrorCode GetActiveBrokerConnectionIndexFromUniqueClientId([In] int UniqueClientId, out int connectionIndex);
        /// <summary>
        /// There are two lookups of a history record. This one starts from a uniqueRpcId and
        /// returns the client id. GetRpcCallFromHistoryIndex starts from a client id plus a
        /// position and returns the uniqueRpcId instead. Both report the start time as a double and
        /// the duration as an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(17)]
        public virtual extern ISharedBrokerErrorCode GetRpcCallFromHistory([In] int uniqueRpcId, out int UniqueClientId, [MarshalAs(UnmanagedType.BStr)] out string brokerContext, [MarshalAs(UnmanagedType.BStr)] out string RpcName, [MarshalAs(UnmanagedType.BStr)] out string RpcParams, [MarshalAs(UnmanagedType.BStr)] out string rpcResult, out double rpcStartDateTime, out int rpcDuration);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(18)]
        public virtual extern ISharedBrokerErrorCode GetRpcCallFromHistoryIndex([In] int UniqueClientId, [In] int rpcCallIndex, out int uniqueRpcId, [MarshalAs(UnmanagedType.BStr)] out string brokerContext, [MarshalAs(UnmanagedType.BStr)] out string RpcName, [MarshalAs(UnmanagedType.BStr)] out string RpcParams, [MarshalAs(UnmanagedType.BStr)] out string rpcResult, out double rpcStartDateTime, out int rpcDuration);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(19)]
        public virtual extern ISharedBrokerErrorCode GetRpcClientIdFromHistory([In] int uniqueRpcId, out int UniqueClientId, [MarshalAs(UnmanagedType.BStr)] out string ClientName);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(20)]
        public virtual extern ISharedBrokerErrorCode GetConnectedClientCount(out int connectedClientCount);
        /// <summary>
        /// Each event is extern. Adding a handler subscribes through the COM event source named in
        /// ComSourceInterfaces, and the handler runs when the broker invokes the
        /// ISharedBrokerEvents member with the same name.
        /// </summary>
        public virtual extern event ISharedBrokerEvents_OnLogoutEventHandler OnLogout;
        public virtual extern event ISharedBrokerEvents_OnRpcCallRecordedEventHandler OnRpcCallRecorded;
        public virtual extern event ISharedBrokerEvents_OnClientConnectEventHandler OnClientConnect;
        public virtual extern event ISharedBrokerEvents_OnClientDisconnectEventHandler OnClientDisconnect;
        public virtual extern event ISharedBrokerEvents_OnContextChangedEventHandler OnContextChanged;
        public virtual extern event ISharedBrokerEvents_OnRPCBFailureEventHandler OnRPCBFailure;
        public virtual extern event ISharedBrokerEvents_OnLoginErrorEventHandler OnLoginError;
        public virtual extern event ISharedBrokerEvents_OnConnectionDroppedEventHandler OnConnectionDropped;
    }
}

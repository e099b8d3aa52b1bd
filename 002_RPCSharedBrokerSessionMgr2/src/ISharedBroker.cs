/*
 * Declares the dual COM interface that managed code uses to drive a shared broker: connecting,
 * setting a context, making remote calls, reading registry values, and querying connected clients
 * and recorded call history. Every method reports its status as an ISharedBrokerErrorCode and
 * hands results back through out parameters, so callers compare the return with Success.
 * BrokerConnect yields the client id that the lookup and history methods take as UniqueClientId.
 * BrokerCall yields the rpc id that the history methods take as uniqueRpcId.
 */
namespace RPCSharedBrokerSessionMgr2 {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// With ComImport and InternalCall, each call goes to the COM object rather than to managed
    /// code. The order of the members fixes their vtable slots, so reordering them breaks
    /// early-bound calls. The DispId values serve late-bound IDispatch callers.
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [Guid("64EC6737-8EA5-4D4C-A352-BE6BA4005A2E")]
    public interface ISharedBroker {
        /// <summary>
        /// LoginStr is passed by reference, so the caller's string goes in and the broker's version
        /// replaces it. UniqueClientIId is the id that the client-keyed methods below expect, and
        /// ErrorMsg returns text alongside the returned code.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        ISharedBrokerErrorCode BrokerConnect([In(), MarshalAs(UnmanagedType.BStr)] string ClientName, [In()]ISharedBrokerClient ConnectionType, [In(), MarshalAs(UnmanagedType.BStr)] string ServerPort, [In()]bool WantDebug, [In()]bool AllowShared, [In()]bool KernelLogin, [In()]ISharedBrokerShowErrorMsgs ShowErrMsgs, [In()]int RpcTimeLim, [MarshalAs(UnmanagedType.BStr), In(), Out()] ref string LoginStr, out int UniqueClientIId, [MarshalAs(UnmanagedType.BStr)] out string ErrorMsg);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        ISharedBrokerErrorCode BrokerDisconnect();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        ISharedBrokerErrorCode BrokerSetContext([In(), MarshalAs(UnmanagedType.BStr)] string OptionName);
        /// <summary>
        /// RpcParams and RpcResults each travel as a single BSTR. The returned UniqueRpcCallId is
        /// the key that GetRpcCallFromHistory and GetRpcClientIdFromHistory accept as uniqueRpcId.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        ISharedBrokerErrorCode BrokerCall([In(), MarshalAs(UnmanagedType.BStr)] string RpcName, [In(), MarshalAs(UnmanagedType.BStr)] string RpcParams, [In()]int RpcTimeLimit, [MarshalAs(UnmanagedType.BStr)] out string RpcResults, out int UniqueRpcCallId);
        /// <summary>
        /// Root is marshalled as the integer value of IRegistryRootEnum, for example 2 for HKLM.
        /// Key, Name and Default go in as BSTRs, and the text read comes back in RegResult.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        ISharedBrokerErrorCode ReadRegDataDefault([In()]IRegistryRootEnum Root, [In(), MarshalAs(UnmanagedType.BStr)] string Key, [In(), MarshalAs(UnmanagedType.BStr)] string Name, [In(), MarshalAs(UnmanagedType.BStr)] string Default, [MarshalAs(UnmanagedType.BStr)] out string RegResult);
        /// <summary>
        /// Pairs with GetRpcCallFromHistoryIndex, which takes the same UniqueClientId plus an
        /// rpcCallIndex. The error enum offers RpcHistoryIndexOutOfRange and RpcHistoryNotEnabled
        /// for this path.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        ISharedBrokerErrorCode GetRpcHistoryCountForClient([In()]int UniqueClientId, out int rpcHistoryCount);
        /// <summary>
        /// Walks clients by position rather than by id, returning the id and name at clientIndex.
        /// ClientIndexOutOfRange is the code defined for a bad position.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        ISharedBrokerErrorCode GetClientIdAndNameFromIndex([In()]int clientIndex, out int UniqueClientId, [MarshalAs(UnmanagedType.BStr)] out string ClientName);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        ISharedBrokerErrorCode LogoutConnectedClients([In()]int logoutTimeLimit);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        ISharedBrokerErrorCode GetClientNameFromUniqueClientId([In()]int UniqueClientId, [MarshalAs(UnmanagedType.BStr)] out string ClientName);
        /// <summary>
        /// Connections are numbered separately from clients.
        /// GetActiveBrokerConnectionIndexFromUniqueClientId maps a client id to one of these
        /// indexes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        ISharedBrokerErrorCode GetActiveBrokerConnectionIndexCount(out int connectionIndexCount);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        ISharedBrokerErrorCode GetActiveBrokerConnectionInfo([In()]int connectionIndex, [MarshalAs(UnmanagedType.BStr)] out string connectedServerIp, out int connectedServerPort, [MarshalAs(UnmanagedType.BStr)] out string lastContext);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        ISharedBrokerErrorCode GetActiveBrokerConnectionIndexFromUniqueClientId([In()]int UniqueClientId, out int connectionIndex);
        /// <summary>
        /// The start time arrives as a plain double, not a DateTime, and the duration as an int.
        /// Callers must convert both themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(17)]
        ISharedBrokerErrorCode GetRpcCallFromHistory([In()]int uniqueRpcId, out int UniqueClientId, [MarshalAs(UnmanagedType.BStr)] out string brokerContext, [MarshalAs(UnmanagedType.BStr)] out string RpcName, [MarshalAs(UnmanagedType.BStr)] out string RpcParams, [MarshalAs(UnmanagedType.BStr)] out string rpcResult, out double rpcStartDateTime, out int rpcDuration);
        /// <summary>
        /// Returns the same record as GetRpcCallFromHistory, but locates it by client id and
        /// position, and also returns its uniqueRpcId.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(18)]
        ISharedBrokerErrorCode GetRpcCallFromHistoryIndex([In()]int UniqueClientId, [In()]int rpcCallIndex, out int uniqueRpcId, [MarshalAs(UnmanagedType.BStr)] out string brokerContext, [MarshalAs(UnmanagedType.BStr)] out string RpcName, [MarshalAs(UnmanagedType.BStr)] out string RpcParams, [MarshalAs(UnmanagedType.BStr)] out string rpcResult, out double rpcStartDateTime, out int rpcDuration);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(19)]
        ISharedBrokerErrorCode GetRpcClientIdFromHistory([In()]int uniqueRpcId, out int UniqueClientId, [MarshalAs(UnmanagedType.BStr)] out string ClientName);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(20)]
        ISharedBrokerErrorCode GetConnectedClientCount(out int connectedClientCount);
    }
}

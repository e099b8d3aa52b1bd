/*
 * Picks BrokerConnect's ConnectionType: ordinary broker client (0) or debugger client (1).
 */
namespace RPCSharedBrokerSessionMgr2 {
    using System;
    using System.Runtime.InteropServices;

    [Guid("90AE7D3B-92EE-4BD7-9416-4B7648E4449B")]
    public enum ISharedBrokerClient {
        BrokerClient = 0,
        DebuggerClient = 1,
    }
}

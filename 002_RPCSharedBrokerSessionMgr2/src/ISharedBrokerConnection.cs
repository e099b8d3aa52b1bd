/*
 * Connection kind passed with OnClientConnect; Failed is 0, so a zero value reads as Failed.
 */
namespace RPCSharedBrokerSessionMgr2 {
    using System;
    using System.Runtime.InteropServices;

    [Guid("58BE5EF0-B767-4ED3-BF8E-C0720ABC7B87")]
    public enum ISharedBrokerConnection {
        Failed = 0,
        New = 1,
        Shared = 2,
        Debug = 3,
    }
}

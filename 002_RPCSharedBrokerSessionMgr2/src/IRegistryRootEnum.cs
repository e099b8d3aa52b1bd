/*
 * Numbers the registry roots that ReadRegDataDefault accepts as its Root argument, 0 through 5.
 */
namespace RPCSharedBrokerSessionMgr2 {
    using System;
    using System.Runtime.InteropServices;

    [Guid("67EC32F5-8289-4926-BFFD-A3D300F5785E")]
    public enum IRegistryRootEnum {
        HKCR = 0,
        HKCU = 1,
        HKLM = 2,
        HKU = 3,
        HKCC = 4,
        HKDD = 5,
    }
}

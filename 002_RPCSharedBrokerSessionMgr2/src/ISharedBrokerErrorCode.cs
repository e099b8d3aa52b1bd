/*
 * Status returned by every ISharedBroker method. Success is 1 and GeneralFailure is 0, so a zero
 * or default value means failure, and checks must compare with Success rather than test for zero.
 */
namespace RPCSharedBrokerSessionMgr2 {
    using System;
    using System.Runtime.InteropServices;

    [Guid("0CB3A6CA-603A-4D32-838D-6577D415DF99")]
    public enum ISharedBrokerErrorCode {
        GeneralFailure = 0,
        Success = 1,
        UniqueRpcIdDoesNotExist = 2,
        UniqueClientIdDoesNotExist = 3,
        RpcHistoryIndexOutOfRange = 4,
        RpcHistoryNotEnabled = 5,
        CouldNotSetContext = 6,
        CouldNotConnect = 7,
        ClientIndexOutOfRange = 8,
        NilClientPointer = 9,
        ConnectionIndexOutOfRange = 10,
    }
}

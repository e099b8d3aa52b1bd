namespace RPCSharedBrokerSessionMgr2 {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface that callers use: it joins the broker's methods and its events, and
    /// new SharedBroker() creates the COM class SharedBrokerClass.
    /// </summary>
    [ComImport]
    [Guid("64EC6737-8EA5-4D4C-A352-BE6BA4005A2E")]
    [CoClass(typeof(SharedBrokerClass))]
    public interface SharedBroker : ISharedBroker, ISharedBrokerEvents_Event {
    }
}

/*
 * Each test builds sessions on its own SharedBrokerServer, adds handlers that append strings to
 * m_Received, drives broker methods and then compares the received strings, in order, with the
 * expected list.
 */
namespace SharedBrokerTests {
    using System;
    using System.Collections.Generic;
    using RPCSharedBrokerSessionMgr2;
    using SharedBrokerStandIn;
    using Xunit;

    /// <summary>
    /// Each job of the broker, and the event provider's rules, through what the handlers added
    /// to a SharedBroker receive. No test removes a session's last handler: that remove ends in
    /// Marshal.ReleaseComObject, which only Windows COM serves.
    /// </summary>
    public class SharedBrokerEventsTests {
        /// <summary>
        /// xUnit creates a new class instance for each test, so client and rpc ids start again at 1
        /// in every test; expectations such as "rpc 1" depend on this.
        /// </summary>
        private readonly SharedBrokerServer m_Server = new SharedBrokerServer();
        private readonly List<string> m_Received = new List<string>();

        public SharedBrokerEventsTests() {
            m_Server.Procedures["UPPER"] = rpcParams => rpcParams.ToUpperInvariant();
        }

        private SharedBroker NewSession() {
            return new SharedBrokerSession(m_Server);
        }

        /// <summary>
        /// WantDebug and AllowShared are both true, so history is enabled, and sessions connecting
        /// to the same server:port share one connection.
        /// </summary>
        private static ISharedBrokerErrorCode Connect(SharedBroker broker, string serverPort, out int clientId, out string errorMsg) {
            string loginStr = "login";
            return broker.BrokerConnect("tester", ISharedBrokerClient.BrokerClient, serverPort, true, true, false, ISharedBrokerShowErrorMsgs.isemQuiet, 0, ref loginStr, out clientId, out errorMsg);
        }

        private static int Connect(SharedBroker broker) {
            Assert.Equal(ISharedBrokerErrorCode.Success, Connect(broker, "localhost:9200", out int clientId, out _));
            return clientId;
        }

        /// <summary>
        /// A named method rather than a lambda is used here, so that a later -= builds an equal
        /// delegate (same method and target) and can detach it.
        /// </summary>
        private void Record(int id) {
            m_Received.Add("rpc " + id);
        }

        private void Disconnected(int id) {
            m_Received.Add("disconnect " + id);
        }

        [Fact]
        public void ConnectTellsTheNewClientsId() {
            SharedBroker broker = NewSession();
            broker.OnClientConnect += (id, connection) => m_Received.Add(id + " " + connection);
            int clientId = Connect(broker);
            // "New" is the enum name for a first connection to that server:port; this session has
            // the only handler, so there is exactly one entry.
            Assert.Equal(new[] { clientId + " New" }, m_Received);
        }

        [Fact]
        public void ConnectWithoutAPortFailsWithALoginError() {
            SharedBroker broker = NewSession();
            broker.OnLoginError += errorText => m_Received.Add(errorText);
            // "localhost" has no colon, so LastIndexOf gives -1 and BrokerConnect fails; the login
            // error is raised only on this session's own sinks.
            Assert.Equal(ISharedBrokerErrorCode.CouldNotConnect, Connect(broker, "localhost", out _, out string errorMsg));
            Assert.NotEmpty(errorMsg);
            Assert.Equal(new[] { errorMsg }, m_Received);
        }

        [Fact]
        public void SetContextTellsTheConnectionAndContext() {
            SharedBroker broker = NewSession();
            broker.OnContextChanged += (connectionIndex, context) => m_Received.Add(connectionIndex + " " + context);
            // The other session connects first, so otherhost takes connection index 0 and the
            // broker's localhost connection becomes index 1; the event reaches both sessions, but
            // only the broker's handler records it.
            Connect(NewSession(), "otherhost:9200", out _, out _);
            Connect(broker);
            Assert.Equal(ISharedBrokerErrorCode.Success, broker.BrokerSetContext("MY CONTEXT"));
            Assert.Equal(new[] { "1 MY CONTEXT" }, m_Received);
        }

        [Fact]
        public void CallIsRecordedUnderTheIdItReturns() {
            SharedBroker broker = NewSession();
            broker.OnRpcCallRecorded += Record;
            Connect(broker);
            // The first call on a fresh server gets rpc id 1, and the same id must be both
            // returned and passed to the event.
            Assert.Equal(ISharedBrokerErrorCode.Success, broker.BrokerCall("UPPER", "abc", 0, out string result, out int rpcId));
            Assert.Equal("ABC", result);
            Assert.Equal(new[] { "rpc " + rpcId }, m_Received);
            Assert.Equal(ISharedBrokerErrorCode.Success, broker.GetRpcCallFromHistory(rpcId, out _, out _, out string name, out string rpcParams, out string rpcResult, out _, out _));
            Assert.Equal(("UPPER", "abc", "ABC"), (name, rpcParams, rpcResult));
        }

        [Fact]
        public void UnknownProcedureFailsWithAnRpcFailure() {
            SharedBroker broker = NewSession();
            broker.OnRPCBFailure += errorText => m_Received.Add(errorText);
            Connect(broker);
            Assert.Equal(ISharedBrokerErrorCode.GeneralFailure, broker.BrokerCall("NOPE", "abc", 0, out _, out _));
            // The failure text is "Unknown remote procedure 'NOPE'", so it contains the name.
            Assert.Contains("NOPE", Assert.Single(m_Received));
        }

        [Fact]
        public void DisconnectTellsTheClientsId() {
            SharedBroker broker = NewSession();
            broker.OnClientDisconnect += Disconnected;
            int clientId = Connect(broker);
            Assert.Equal(ISharedBrokerErrorCode.Success, broker.BrokerDisconnect());
            Assert.Equal(new[] { "disconnect " + clientId }, m_Received);
        }

        [Fact]
        public void LogoutReachesEachConnectedSession() {
            SharedBroker first = NewSession();
            SharedBroker second = NewSession();
            first.OnLogout += () => m_Received.Add("first");
            second.OnLogout += () => m_Received.Add("second");
            Connect(first);
            Connect(second);
            // Logout raises OnLogout on every connected session, in creation order, before any of
            // them disconnects; this gives "first" before "second".
            Assert.Equal(ISharedBrokerErrorCode.Success, first.LogoutConnectedClients(0));
            Assert.Equal(new[] { "first", "second" }, m_Received);
        }

        [Fact]
        public void DroppedConnectionTellsItsIndexAndText() {
            SharedBroker broker = NewSession();
            broker.OnConnectionDropped += (connectionIndex, errorText) => m_Received.Add(connectionIndex + " " + errorText);
            Connect(broker);
            // Index 0 is the only connection, and the drop is raised before the connection is
            // removed.
            m_Server.DropConnection(0, "link lost");
            Assert.Equal(new[] { "0 link lost" }, m_Received);
        }

        [Fact]
        public void RemovingOneOfTwoHandlersLeavesTheOther() {
            SharedBroker broker = NewSession();
            ISharedBrokerEvents_OnRpcCallRecordedEventHandler other = id => m_Received.Add("other " + id);
            broker.OnRpcCallRecorded += Record;
            broker.OnRpcCallRecorded += other;
            Connect(broker);
            broker.BrokerCall("UPPER", "a", 0, out _, out _);
            broker.OnRpcCallRecorded -= Record;
            broker.BrokerCall("UPPER", "b", 0, out _, out _);
            // Call 1 reaches both handlers, Record first because it was added first; after Record
            // is removed, call 2 reaches only the other handler.
            Assert.Equal(new[] { "rpc 1", "other 1", "other 2" }, m_Received);
        }

        [Fact]
        public void RemovingAHandlerNotAddedToThatEventDetachesNothing() {
            SharedBroker broker = NewSession();
            broker.OnRpcCallRecorded += Record;
            broker.OnClientDisconnect += Disconnected;
            // This lambda is a new delegate equal to none that was added, and Record was added
            // only to OnRpcCallRecorded, so neither remove detaches anything.
            broker.OnRpcCallRecorded -= id => m_Received.Add("never added " + id);
            broker.OnClientDisconnect -= Record;
            Connect(broker);
            broker.BrokerCall("UPPER", "a", 0, out _, out _);
            broker.BrokerDisconnect();
            Assert.Equal(new[] { "rpc 1", "disconnect 1" }, m_Received);
        }

        [Fact]
        public void HandlerAddedTwiceIsCalledTwiceUntilOneRemove() {
            SharedBroker broker = NewSession();
            broker.OnRpcCallRecorded += Record;
            broker.OnRpcCallRecorded += Record;
            Connect(broker);
            broker.BrokerCall("UPPER", "a", 0, out _, out _);
            broker.OnRpcCallRecorded -= Record;
            broker.BrokerCall("UPPER", "b", 0, out _, out _);
            // Two adds give two calls for rpc 1; one remove leaves a single call for rpc 2.
            Assert.Equal(new[] { "rpc 1", "rpc 1", "rpc 2" }, m_Received);
        }

        [Fact]
        public void HandlerIsNotCalledForAnotherEvent() {
            SharedBroker broker = NewSession();
            broker.OnClientDisconnect += Disconnected;
            int clientId = Connect(broker);
            broker.BrokerSetContext("C");
            broker.BrokerCall("UPPER", "a", 0, out _, out _);
            // SetContext and BrokerCall raise OnContextChanged and OnRpcCallRecorded, and no
            // handler is attached to either.
            Assert.Empty(m_Received);
            broker.BrokerDisconnect();
            Assert.Equal(new[] { "disconnect " + clientId }, m_Received);
        }

        [Fact]
        public void DisposingTheSessionUnadvisesEverySink() {
            SharedBroker broker = NewSession();
            broker.OnRpcCallRecorded += Record;
            broker.OnClientDisconnect += Disconnected;
            Connect(broker);
            ((IDisposable)broker).Dispose();
            // Dispose runs the provider's Finalize, which unadvises every sink before it calls
            // Marshal.ReleaseComObject on this non-COM session; the exception that call throws is
            // swallowed, so both later calls reach no handler.
            broker.BrokerCall("UPPER", "a", 0, out _, out _);
            broker.BrokerDisconnect();
            Assert.Empty(m_Received);
        }
    }
}

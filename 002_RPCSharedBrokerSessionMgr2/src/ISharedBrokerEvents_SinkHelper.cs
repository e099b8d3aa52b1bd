/*
 * Receives the broker's COM event callbacks and forwards each one, with its arguments unchanged,
 * to the matching public delegate field, doing nothing when that field is null. Because the class
 * exposes no class interface, COM sees it only through ISharedBrokerEvents. m_dwCookie starts at 0
 * and holds the connection cookie for whoever registers the sink. The internal constructor means
 * only code in this assembly creates sinks and fills their delegates.
 */
namespace RPCSharedBrokerSessionMgr2 {
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class ISharedBrokerEvents_SinkHelper : ISharedBrokerEvents {
        /// <summary>
        /// Any delegate field may stay null. A null field turns its callback into a no-op rather
        /// than an error, so only the events someone subscribed to reach managed code.
        /// </summary>
        public ISharedBrokerEvents_OnLogoutEventHandler m_OnLogoutDelegate;
        public ISharedBrokerEvents_OnRpcCallRecordedEventHandler m_OnRpcCallRecordedDelegate;
        public ISharedBrokerEvents_OnClientConnectEventHandler m_OnClientConnectDelegate;
        public ISharedBrokerEvents_OnClientDisconnectEventHandler m_OnClientDisconnectDelegate;
        public ISharedBrokerEvents_OnContextChangedEventHandler m_OnContextChangedDelegate;
        public ISharedBrokerEvents_OnRPCBFailureEventHandler m_OnRPCBFailureDelegate;
        public ISharedBrokerEvents_OnLoginErrorEventHandler m_OnLoginErrorDelegate;
        public ISharedBrokerEvents_OnConnectionDroppedEventHandler m_OnConnectionDroppedDelegate;
        /// <summary>
        /// Connection cookie slot. It stays 0 until whoever registers this sink stores the value it
        /// receives.
        /// </summary>
        public int m_dwCookie;

        public void OnLogout() {
            if (m_OnLogoutDelegate != null) {
                m_OnLogoutDelegate();
            }
        }

        /// <summary>
        /// The uniqueRpcId passed here is the key that ISharedBroker.GetRpcCallFromHistory accepts
        /// to fetch the recorded call.
        /// </summary>
        public void OnRpcCallRecorded(int uniqueRpcId) {
            if (m_OnRpcCallRecordedDelegate != null) {
                m_OnRpcCallRecordedDelegate(uniqueRpcId);
            }
        }

        /// <summary>
        /// The connection argument is an ISharedBrokerConnection, so a value of 0 here reports
        /// Failed.
        /// </summary>
        public void OnClientConnect(int uniqueClientId, ISharedBrokerConnection connection) {
            if (m_OnClientConnectDelegate != null) {
                m_OnClientConnectDelegate(uniqueClientId, connection);
            }
        }

        public void OnClientDisconnect(int uniqueClientId) {
            if (m_OnClientDisconnectDelegate != null) {
                m_OnClientDisconnectDelegate(uniqueClientId);
            }
        }

        public void OnContextChanged(int id, string context) {
            if (m_OnContextChangedDelegate != null) {
                m_OnContextChangedDelegate(id, context);
            }
        }

        public void OnRPCBFailure(string message) {
            if (m_OnRPCBFailureDelegate != null) {
                m_OnRPCBFailureDelegate(message);
            }
        }

        public void OnLoginError(string message) {
            if (m_OnLoginErrorDelegate != null) {
                m_OnLoginErrorDelegate(message);
            }
        }

        /// <summary>
        /// Unlike OnLoginError and OnRPCBFailure, this callback carries an id along with the
        /// message text.
        /// </summary>
        public void OnConnectionDropped(int id, string message) {
            if (m_OnConnectionDroppedDelegate != null) {
                m_OnConnectionDroppedDelegate(id, message);
            }
        }

        /// <summary>
        /// Starts with no handlers and a zero cookie, so every callback is silent until a delegate
        /// is assigned.
        /// </summary>
        internal ISharedBrokerEvents_SinkHelper() {
            m_dwCookie = 0;
            m_OnLogoutDelegate = null;
            m_OnRpcCallRecordedDelegate = null;
            m_OnClientConnectDelegate = null;
            m_OnClientDisconnectDelegate = null;
            m_OnContextChangedDelegate = null;
            m_OnRPCBFailureDelegate = null;
            m_OnLoginErrorDelegate = null;
            m_OnConnectionDroppedDelegate = null;
        }
    }
}

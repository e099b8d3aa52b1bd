// Stand-in for the shared broker server (a Windows COM server that keeps client sessions and runs
// remote procedures on a remote system) and for the COM runtime's event hook-up, which these
// machines lack. The remote system is not rebuilt: the owner of a SharedBrokerServer fills its
// procedures and registry values. Nothing here opens a socket.
namespace SharedBrokerStandIn {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using RPCSharedBrokerSessionMgr2;

    /// <summary>
    /// What all sessions of one broker server share.
    /// </summary>
    public class SharedBrokerServer {
        public class Client {
            public int Id;
            public string Name;
            public bool WantDebug;
            public Connection Connection;
        }

        public class Connection {
            public string Server;
            public int Port;
            public string LastContext = "";
        }

        public class RpcCall {
            public int Id;
            public Client Client;
            public string Context;
            public string Name;
            public string Params;
            public string Result;
            public double Start;
            public int Duration;
        }

        public readonly List<Client> Clients = new List<Client>();
        public readonly List<Connection> Connections = new List<Connection>();
        public readonly List<RpcCall> RpcHistory = new List<RpcCall>();
        public readonly List<SharedBrokerSession> Sessions = new List<SharedBrokerSession>();
        /// <summary>
        /// The remote procedures the server can run: name -> function from the params to the result.
        /// </summary>
        public readonly Dictionary<string, Func<string, string>> Procedures = new Dictionary<string, Func<string, string>>();
        public readonly Dictionary<(IRegistryRootEnum Root, string Key, string Name), string> RegistryValues = new Dictionary<(IRegistryRootEnum Root, string Key, string Name), string>();
        internal int m_LastClientId;
        internal int m_LastRpcId;

        /// <summary>
        /// Stands for the link to the remote system dropping: every session hears of it, and the
        /// connection and its clients are gone.
        /// </summary>
        public void DropConnection(int connectionIndex, string errorText) {
            Connection connection = Connections[connectionIndex];
            RaiseToAll(sink => sink.OnConnectionDropped(connectionIndex, errorText));
            Connections.Remove(connection);
            Clients.RemoveAll(client => client.Connection == connection);
        }

        internal void RaiseToAll(Action<ISharedBrokerEvents> raise) {
            foreach (SharedBrokerSession session in Sessions.ToArray()) {
                session.Raise(raise);
            }
        }
    }

    /// <summary>
    /// One client's broker object, created on a server. Its events go through the library's
    /// ISharedBrokerEvents_EventProvider, which finds this object's connection point.
    /// </summary>
    public class SharedBrokerSession : SharedBroker, IConnectionPointContainer, IConnectionPoint, IDisposable {
        private readonly SharedBrokerServer m_Server;
        private SharedBrokerServer.Client m_Client;
        private readonly SortedDictionary<int, ISharedBrokerEvents> m_Sinks = new SortedDictionary<int, ISharedBrokerEvents>();
        private int m_LastCookie;
        private readonly ISharedBrokerEvents_Event m_EventProvider;

        public SharedBrokerSession(SharedBrokerServer server) {
            m_Server = server;
            server.Sessions.Add(this);
            // As the runtime does: the provider is the type that ComEventInterface names, given
            // this object as its connection point container.
            Type providerType = typeof(ISharedBrokerEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
            m_EventProvider = (ISharedBrokerEvents_Event)Activator.CreateInstance(providerType, new object[] { this });
        }

        /// <summary>
        /// This session's client while it is still connected to the server, else null.
        /// </summary>
        private SharedBrokerServer.Client Current {
            get { return m_Server.Clients.Contains(m_Client) ? m_Client : null; }
        }

        internal void Raise(Action<ISharedBrokerEvents> raise) {
            foreach (ISharedBrokerEvents sink in new List<ISharedBrokerEvents>(m_Sinks.Values)) {
                raise(sink);
            }
        }

        public ISharedBrokerErrorCode BrokerConnect(string ClientName, ISharedBrokerClient ConnectionType, string ServerPort, bool WantDebug, bool AllowShared, bool KernelLogin, ISharedBrokerShowErrorMsgs ShowErrMsgs, int RpcTimeLim, ref string LoginStr, out int UniqueClientIId, out string ErrorMsg) {
            UniqueClientIId = 0;
            int colon = (ServerPort ?? "").LastIndexOf(':');
            int port;
            if (colon <= 0 || !int.TryParse(ServerPort.Substring(colon + 1), out port)) {
                ErrorMsg = "Could not connect to '" + ServerPort + "': expected server:port";
                string text = ErrorMsg;
                Raise(sink => sink.OnLoginError(text));
                return ISharedBrokerErrorCode.CouldNotConnect;
            }
            string server = ServerPort.Substring(0, colon);
            SharedBrokerServer.Connection connection = AllowShared ? m_Server.Connections.Find(c => c.Server == server && c.Port == port) : null;
            ISharedBrokerConnection kind = connection != null ? ISharedBrokerConnection.Shared : ISharedBrokerConnection.New;
            if (ConnectionType == ISharedBrokerClient.DebuggerClient) {
                kind = ISharedBrokerConnection.Debug;
            }
            if (connection == null) {
                connection = new SharedBrokerServer.Connection { Server = server, Port = port };
                m_Server.Connections.Add(connection);
            }
            m_Client = new SharedBrokerServer.Client { Id = ++m_Server.m_LastClientId, Name = ClientName, WantDebug = WantDebug, Connection = connection };
            m_Server.Clients.Add(m_Client);
            int id = m_Client.Id;
            m_Server.RaiseToAll(sink => sink.OnClientConnect(id, kind));
            UniqueClientIId = id;
            ErrorMsg = "";
            return ISharedBrokerErrorCode.Success;
        }

        public ISharedBrokerErrorCode BrokerDisconnect() {
            SharedBrokerServer.Client client = Current;
            if (client == null) {
                return ISharedBrokerErrorCode.GeneralFailure;
            }
            m_Server.Clients.Remove(client);
            m_Client = null;
            if (!m_Server.Clients.Exists(c => c.Connection == client.Connection)) {
                m_Server.Connections.Remove(client.Connection);
            }
            m_Server.RaiseToAll(sink => sink.OnClientDisconnect(client.Id));
            return ISharedBrokerErrorCode.Success;
        }

        public ISharedBrokerErrorCode BrokerSetContext(string OptionName) {
            SharedBrokerServer.Client client = Current;
            if (client == null || string.IsNullOrEmpty(OptionName)) {
                return ISharedBrokerErrorCode.CouldNotSetContext;
            }
            client.Connection.LastContext = OptionName;
            int index = m_Server.Connections.IndexOf(client.Connection);
            m_Server.RaiseToAll(sink => sink.OnContextChanged(index, OptionName));
            return ISharedBrokerErrorCode.Success;
        }

        public ISharedBrokerErrorCode BrokerCall(string RpcName, string RpcParams, int RpcTimeLimit, out string RpcResults, out int UniqueRpcCallId) {
            RpcResults = "";
            UniqueRpcCallId = 0;
            SharedBrokerServer.Client client = Current;
            Func<string, string> procedure = null;
            if (client == null || !m_Server.Procedures.TryGetValue(RpcName, out procedure)) {
                string text = client == null ? "Not connected" : "Unknown remote procedure '" + RpcName + "'";
                Raise(sink => sink.OnRPCBFailure(text));
                return ISharedBrokerErrorCode.GeneralFailure;
            }
            DateTime start = DateTime.Now;
            Stopwatch watch = Stopwatch.StartNew();
            RpcResults = procedure(RpcParams);
            SharedBrokerServer.RpcCall call = new SharedBrokerServer.RpcCall { Id = ++m_Server.m_LastRpcId, Client = client, Context = client.Connection.LastContext, Name = RpcName, Params = RpcParams, Result = RpcResults, Start = start.ToOADate(), Duration = (int)watch.ElapsedMilliseconds };
            m_Server.RpcHistory.Add(call);
            m_Server.RaiseToAll(sink => sink.OnRpcCallRecorded(call.Id));
            UniqueRpcCallId = call.Id;
            return ISharedBrokerErrorCode.Success;
        }

        public ISharedBrokerErrorCode ReadRegDataDefault(IRegistryRootEnum Root, string Key, string Name, string Default, out string RegResult) {
            if (!m_Server.RegistryValues.TryGetValue((Root, Key, Name), out RegResult)) {
                RegResult = Default;
            }
            return ISharedBrokerErrorCode.Success;
        }

        /// <summary>
        /// The calls of a connected client, in order; RpcHistoryNotEnabled when it connected
        /// without WantDebug.
        /// </summary>
        private ISharedBrokerErrorCode ClientHistory(int UniqueClientId, out List<SharedBrokerServer.RpcCall> history) {
            history = null;
            SharedBrokerServer.Client client = m_Server.Clients.Find(c => c.Id == UniqueClientId);
            if (client == null) {
                return ISharedBrokerErrorCode.UniqueClientIdDoesNotExist;
            }
            if (!client.WantDebug) {
                return ISharedBrokerErrorCode.RpcHistoryNotEnabled;
            }
            history = m_Server.RpcHistory.FindAll(call => call.Client == client);
            return ISharedBrokerErrorCode.Success;
        }

        public ISharedBrokerErrorCode GetRpcHistoryCountForClient(int UniqueClientId, out int rpcHistoryCount) {
            ISharedBrokerErrorCode code = ClientHistory(UniqueClientId, out List<SharedBrokerServer.RpcCall> history);
            rpcHistoryCount = history != null ? history.Count : 0;
            return code;
        }

        public ISharedBrokerErrorCode GetRpcCallFromHistoryIndex(int UniqueClientId, int rpcCallIndex, out int uniqueRpcId, out string brokerContext, out string RpcName, out string RpcParams, out string rpcResult, out double rpcStartDateTime, out int rpcDuration) {
            ISharedBrokerErrorCode code = ClientHistory(UniqueClientId, out List<SharedBrokerServer.RpcCall> history);
            if (code == ISharedBrokerErrorCode.Success && (rpcCallIndex < 0 || rpcCallIndex >= history.Count)) {
                code = ISharedBrokerErrorCode.RpcHistoryIndexOutOfRange;
            }
            SharedBrokerServer.RpcCall call = code == ISharedBrokerErrorCode.Success ? history[rpcCallIndex] : new SharedBrokerServer.RpcCall();
            uniqueRpcId = call.Id;
            GetRpcCall(call, out _, out brokerContext, out RpcName, out RpcParams, out rpcResult, out rpcStartDateTime, out rpcDuration);
            return code;
        }

        public ISharedBrokerErrorCode GetRpcCallFromHistory(int uniqueRpcId, out int UniqueClientId, out string brokerContext, out string RpcName, out string RpcParams, out string rpcResult, out double rpcStartDateTime, out int rpcDuration) {
            SharedBrokerServer.RpcCall call = m_Server.RpcHistory.Find(c => c.Id == uniqueRpcId);
            GetRpcCall(call ?? new SharedBrokerServer.RpcCall(), out UniqueClientId, out brokerContext, out RpcName, out RpcParams, out rpcResult, out rpcStartDateTime, out rpcDuration);
            return call != null ? ISharedBrokerErrorCode.Success : ISharedBrokerErrorCode.UniqueRpcIdDoesNotExist;
        }

        private static void GetRpcCall(SharedBrokerServer.RpcCall call, out int UniqueClientId, out string brokerContext, out string RpcName, out string RpcParams, out string rpcResult, out double rpcStartDateTime, out int rpcDuration) {
            UniqueClientId = call.Client != null ? call.Client.Id : 0;
            brokerContext = call.Context;
            RpcName = call.Name;
            RpcParams = call.Params;
            rpcResult = call.Result;
            rpcStartDateTime = call.Start;
            rpcDuration = call.Duration;
        }

        public ISharedBrokerErrorCode GetRpcClientIdFromHistory(int uniqueRpcId, out int UniqueClientId, out string ClientName) {
            SharedBrokerServer.RpcCall call = m_Server.RpcHistory.Find(c => c.Id == uniqueRpcId);
            UniqueClientId = call != null ? call.Client.Id : 0;
            ClientName = call != null ? call.Client.Name : null;
            return call != null ? ISharedBrokerErrorCode.Success : ISharedBrokerErrorCode.UniqueRpcIdDoesNotExist;
        }

        public ISharedBrokerErrorCode GetConnectedClientCount(out int connectedClientCount) {
            connectedClientCount = m_Server.Clients.Count;
            return ISharedBrokerErrorCode.Success;
        }

        public ISharedBrokerErrorCode GetClientIdAndNameFromIndex(int clientIndex, out int UniqueClientId, out string ClientName) {
            bool inRange = clientIndex >= 0 && clientIndex < m_Server.Clients.Count;
            UniqueClientId = inRange ? m_Server.Clients[clientIndex].Id : 0;
            ClientName = inRange ? m_Server.Clients[clientIndex].Name : null;
            return inRange ? ISharedBrokerErrorCode.Success : ISharedBrokerErrorCode.ClientIndexOutOfRange;
        }

        public ISharedBrokerErrorCode GetClientNameFromUniqueClientId(int UniqueClientId, out string ClientName) {
            SharedBrokerServer.Client client = m_Server.Clients.Find(c => c.Id == UniqueClientId);
            ClientName = client != null ? client.Name : null;
            return client != null ? ISharedBrokerErrorCode.Success : ISharedBrokerErrorCode.UniqueClientIdDoesNotExist;
        }

        public ISharedBrokerErrorCode GetActiveBrokerConnectionIndexCount(out int connectionIndexCount) {
            connectionIndexCount = m_Server.Connections.Count;
            return ISharedBrokerErrorCode.Success;
        }

        public ISharedBrokerErrorCode GetActiveBrokerConnectionInfo(int connectionIndex, out string connectedServerIp, out int connectedServerPort, out string lastContext) {
            bool inRange = connectionIndex >= 0 && connectionIndex < m_Server.Connections.Count;
            SharedBrokerServer.Connection connection = inRange ? m_Server.Connections[connectionIndex] : new SharedBrokerServer.Connection();
            connectedServerIp = connection.Server;
            connectedServerPort = connection.Port;
            lastContext = connection.LastContext;
            return inRange ? ISharedBrokerErrorCode.Success : ISharedBrokerErrorCode.ConnectionIndexOutOfRange;
        }

        public ISharedBrokerErrorCode GetActiveBrokerConnectionIndexFromUniqueClientId(int UniqueClientId, out int connectionIndex) {
            SharedBrokerServer.Client client = m_Server.Clients.Find(c => c.Id == UniqueClientId);
            connectionIndex = client != null ? m_Server.Connections.IndexOf(client.Connection) : -1;
            return client != null ? ISharedBrokerErrorCode.Success : ISharedBrokerErrorCode.UniqueClientIdDoesNotExist;
        }

        public ISharedBrokerErrorCode LogoutConnectedClients(int logoutTimeLimit) {
            List<SharedBrokerSession> connected = m_Server.Sessions.FindAll(session => session.Current != null);
            foreach (SharedBrokerSession session in connected) {
                session.Raise(sink => sink.OnLogout());
            }
            foreach (SharedBrokerSession session in connected) {
                session.BrokerDisconnect();
            }
            return ISharedBrokerErrorCode.Success;
        }

        public event ISharedBrokerEvents_OnLogoutEventHandler OnLogout {
            add { m_EventProvider.OnLogout += value; }
            remove { m_EventProvider.OnLogout -= value; }
        }

        public event ISharedBrokerEvents_OnRpcCallRecordedEventHandler OnRpcCallRecorded {
            add { m_EventProvider.OnRpcCallRecorded += value; }
            remove { m_EventProvider.OnRpcCallRecorded -= value; }
        }

        public event ISharedBrokerEvents_OnClientConnectEventHandler OnClientConnect {
            add { m_EventProvider.OnClientConnect += value; }
            remove { m_EventProvider.OnClientConnect -= value; }
        }

        public event ISharedBrokerEvents_OnClientDisconnectEventHandler OnClientDisconnect {
            add { m_EventProvider.OnClientDisconnect += value; }
            remove { m_EventProvider.OnClientDisconnect -= value; }
        }

        public event ISharedBrokerEvents_OnContextChangedEventHandler OnContextChanged {
            add { m_EventProvider.OnContextChanged += value; }
            remove { m_EventProvider.OnContextChanged -= value; }
        }

        public event ISharedBrokerEvents_OnRPCBFailureEventHandler OnRPCBFailure {
            add { m_EventProvider.OnRPCBFailure += value; }
            remove { m_EventProvider.OnRPCBFailure -= value; }
        }

        public event ISharedBrokerEvents_OnLoginErrorEventHandler OnLoginError {
            add { m_EventProvider.OnLoginError += value; }
            remove { m_EventProvider.OnLoginError -= value; }
        }

        public event ISharedBrokerEvents_OnConnectionDroppedEventHandler OnConnectionDropped {
            add { m_EventProvider.OnConnectionDropped += value; }
            remove { m_EventProvider.OnConnectionDropped -= value; }
        }

        /// <summary>
        /// Only ISharedBrokerEvents has a connection point; any other IID throws
        /// CONNECT_E_NOCONNECTION, as a COM server answers.
        /// </summary>
        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) {
            if (riid != typeof(ISharedBrokerEvents).GUID) {
                throw new COMException("No connection point for " + riid, unchecked((int)0x80040200));
            }
            ppCP = this;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) {
            // This stub throws NotSupportedException, whereas a COM connection point container
            // returns an enumerator over its connection points.
            throw new NotSupportedException();
        }

        public void GetConnectionInterface(out Guid pIID) {
            pIID = typeof(ISharedBrokerEvents).GUID;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) {
            ppCPC = this;
        }

        public void Advise(object pUnkSink, out int pdwCookie) {
            pdwCookie = ++m_LastCookie;
            // The sink is cast directly, so a sink that lacks ISharedBrokerEvents throws
            // InvalidCastException here, whereas a COM connection point fails Advise with
            // CONNECT_E_CANNOTCONNECT.
            m_Sinks.Add(pdwCookie, (ISharedBrokerEvents)pUnkSink);
        }

        public void Unadvise(int dwCookie) {
            // An unknown cookie is ignored here, since Remove just returns false, whereas a COM
            // connection point answers CONNECT_E_NOCONNECTION.
            m_Sinks.Remove(dwCookie);
        }

        public void EnumConnections(out IEnumConnections ppEnum) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// As releasing the COM object does: the event provider unadvises its sinks.
        /// </summary>
        public void Dispose() {
            ((IDisposable)m_EventProvider).Dispose();
        }
    }
}

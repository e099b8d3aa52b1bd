// The library's start on this machine: a SharedBroker on the stand-in of the broker server in
// stubs/, with a handler on each of its eight events.
// Usage: example server:port context procedure [params ...]
using System;
using RPCSharedBrokerSessionMgr2;
using SharedBrokerStandIn;

// Runs a command-line client against an in-process SharedBrokerServer. It registers two
// procedures, opens one session and hooks all eight events to console output. It then connects,
// sets the context and calls the named procedure once for each extra argument. Finally it prints
// the client's recorded history and disconnects. The exit code is 2 when there are too few
// arguments, 1 when the connect fails, and 0 otherwise.
if (args.Length < 3) {
    Console.WriteLine("usage: example server:port context procedure [params ...]");
    return 2;
}
SharedBrokerServer server = new SharedBrokerServer();
server.Procedures["UPPER"] = rpcParams => rpcParams.ToUpperInvariant();
// Splits the params on '^' and adds them as decimals, so "1.5^2" gives "3.5"; decimal.Parse reads
// by the current culture and throws on an empty or non-numeric part, and BrokerCall invokes the
// procedure directly, so that exception ends the program.
server.Procedures["SUM"] = rpcParams => {
    decimal sum = 0;
    foreach (string number in rpcParams.Split('^')) {
        sum += decimal.Parse(number);
    }
    return sum.ToString();
};
// Handlers are added before BrokerConnect so that this client's own OnClientConnect is printed
// too.
SharedBroker broker = new SharedBrokerSession(server);
broker.OnLogout += () => Console.WriteLine("event OnLogout()");
broker.OnRpcCallRecorded += uniqueRpcId => Console.WriteLine($"event OnRpcCallRecorded({uniqueRpcId})");
broker.OnClientConnect += (uniqueClientId, connection) => Console.WriteLine($"event OnClientConnect({uniqueClientId}, {connection})");
broker.OnClientDisconnect += uniqueClientId => Console.WriteLine($"event OnClientDisconnect({uniqueClientId})");
broker.OnContextChanged += (connectionIndex, context) => Console.WriteLine($"event OnContextChanged({connectionIndex}, {context})");
broker.OnRPCBFailure += errorText => Console.WriteLine($"event OnRPCBFailure({errorText})");
broker.OnLoginError += errorText => Console.WriteLine($"event OnLoginError({errorText})");
broker.OnConnectionDropped += (connectionIndex, errorText) => Console.WriteLine($"event OnConnectionDropped({connectionIndex}, {errorText})");

string loginStr = "";
// The fourth argument (WantDebug) is true, which is what lets GetRpcHistoryCountForClient below
// succeed rather than answer RpcHistoryNotEnabled.
ISharedBrokerErrorCode code = broker.BrokerConnect("example", ISharedBrokerClient.BrokerClient, args[0], true, true, false, ISharedBrokerShowErrorMsgs.isemQuiet, 0, ref loginStr, out int clientId, out string errorMsg);
Console.WriteLine($"BrokerConnect({args[0]}): {code}, client {clientId} {errorMsg}");
if (code != ISharedBrokerErrorCode.Success) {
    ((IDisposable)broker).Dispose();
    return 1;
}
Console.WriteLine($"BrokerSetContext({args[1]}): {broker.BrokerSetContext(args[1])}");
// Procedure params start at args[3]; with exactly three arguments no call is made, and the history
// below is empty.
for (int i = 3; i < args.Length; i++) {
    code = broker.BrokerCall(args[2], args[i], 0, out string result, out int rpcId);
    Console.WriteLine(code == ISharedBrokerErrorCode.Success ? $"{args[2]}({args[i]}) = {result}, rpc {rpcId}" : $"{args[2]}({args[i]}): {code}");
}
code = broker.GetRpcHistoryCountForClient(clientId, out int count);
Console.WriteLine($"history of client {clientId}: {count} call(s), {code}");
// count stays 0 when the history lookup fails, so the loop is skipped; start is an OLE Automation
// date, which FromOADate turns back into a DateTime.
for (int i = 0; i < count; i++) {
    broker.GetRpcCallFromHistoryIndex(clientId, i, out int rpcId, out string context, out string name, out string rpcParams, out string result, out double start, out int duration);
    Console.WriteLine($"  {i}: rpc {rpcId} at {DateTime.FromOADate(start):yyyy-MM-dd HH:mm:ss.fff} in {context}: {name}({rpcParams}) = {result}, {duration} ms");
}
Console.WriteLine($"BrokerDisconnect: {broker.BrokerDisconnect()}");
((IDisposable)broker).Dispose();
return 0;

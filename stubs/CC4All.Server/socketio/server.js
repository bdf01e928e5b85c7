// Stand-in for the classic CC4All Socket.IO service (socket.io 2.x, Engine.IO v3), on 127.0.0.1 only.
// Run: `node server.js [port]` (0 or nothing picks a free port; the Agent's settings name 21099); it prints "listening <port>".
// Keeps the agent's presence and current call in memory; `invokeService` requests are answered with
// `invokeServiceResult`, and call or presence changes are pushed as `serverNotification`.
// A line "ring <caller>" on standard input plays an incoming call that the agent takes.
const http = require('http');
const readline = require('readline');

const USER_ID = '17';
const SIP = 'Agent1@cc4all.local';
const server = http.createServer();
const io = require('socket.io')(server);

// V1 ConferenceStatusAction values, as numbers on the wire.
const Accepted = 0, AgentClosed = 4, OnHold = 5, Offering = 7, Resumed = 9, WarmInviteSent = 12, WarmCanceled = 16,
    WarmSwitchToCaller = 17, WarmSwitchToAgent = 18, AgentColdTransferred = 46;

const state = { token: null, target: null, presence: { Availability: 'Offline', Activity: 'Offline' }, call: null, tones: [], operations: [] };
let nextCall = 1;

function notify(operation, data) {
    io.emit('serverNotification', { Operation: operation, Target: SIP.toLowerCase(), RequestData: JSON.stringify(data) });
}

function callRecord(call, action) {
    return {
        SessionId: call.id, ConversationKey: call.conversationKey, ConferenceAction: action, PrimaryAgentSIP: SIP,
        CallerUri: call.caller, CallerName: call.caller, CallerSIP: call.caller, StartDate: call.startDate,
        TransferTargetUri: call.warmTarget || null, QueueName: 'Parking help desk'
    };
}

function callState(action) {
    if (state.call) notify('CallSessionStateChanged', callRecord(state.call, action));
}

function endCall(action) {
    const call = state.call;
    state.call = null;
    if (call) notify('CallSessionStateChanged', callRecord(call, action));
}

function ring(caller) {
    state.call = { id: 'call-' + nextCall, conversationKey: 'conv-' + nextCall, caller, startDate: new Date().toISOString() };
    nextCall++;
    callState(Offering);
    callState(Accepted);
}

function handle(op, data) {
    state.operations.push(op);
    switch (op) {
        case 'SignInAzureAD':
            if (!data.Token) return { Data: null, Result: 1, ValidationFailures: [{ Message: 'Token is empty' }] };
            state.token = 'cc4all-' + Date.now();
            state.target = data.Target;
            return { Data: { UserId: USER_ID, JWT: state.token, SIP, FullName: 'Agent One', Username: SIP, IsLoggedIn: true }, Result: 0 };
        case 'GetCurrentPresence':
            return state.presence;
        case 'ChangePresence':
            state.presence = { Availability: data.presence, Activity: data.note || data.presence };
            notify('PresenceAndNoteSet', state.presence);
            return true;
        case 'GetQueues':
            return [{ id: 3, QueueRef: 3, QueueName: 'Parking help desk', IsAttached: true, IsOperator: true, EndpointList: [5] }];
        case 'GetEndPointListForAgent':
            return [{ EndpointID: 5, EndpointSipUri: 'sip:helpdesk@cc4all.local', EndpointDisplayName: 'Help desk', QueueRef: 3, IsDefault: true }];
        case 'FilterContactsViaLucene': {
            const all = ['Supervisor Night', 'Agent Two', 'Lot Manager'].filter(n => !data.keyword || n.toLowerCase().includes(data.keyword.toLowerCase()));
            return { Count: all.length, ResultList: all.slice(data.start, data.start + data.size).map(n => ({ DisplayName: n, Sip: n.replace(' ', '.').toLowerCase() + '@cc4all.local' })) };
        }
        case 'AgentCallSession':
            return state.call ? callRecord(state.call, Accepted) : null;
        case 'AgentPutOnHold':
            callState(OnHold);
            return true;
        case 'AgentResumed':
            callState(Resumed);
            return true;
        case 'EjectFromMeeting':
            if (state.call && data.sessionKey === state.call.id) endCall(AgentClosed);
            return true;
        case 'SendTone':
            state.tones.push(data.tone);
            return true;
        case 'ColdTransfer':
            if (!state.call || data.basicComp.sessionKey !== state.call.id) return false;
            endCall(AgentColdTransferred);
            return true;
        case 'WarmTransferStart':
            if (!state.call) return false;
            state.call.warmTarget = data.targetUri;
            callState(WarmInviteSent);
            return true;
        case 'WarmTransferCancel':
            callState(WarmCanceled);
            if (state.call) state.call.warmTarget = null;
            return true;
        case 'SwitchToCallerDuringWarmTransfer':
            callState(WarmSwitchToCaller);
            return true;
        case 'SwitchToAgentDuringWarmTransfer':
            callState(WarmSwitchToAgent);
            return true;
        case 'CreateOutboundCall':
            state.operations.push('outbound ' + data.toUri);
            return true;
        default:
            return true;
    }
}

io.on('connection', socket => {
    socket.emit('mySocketConnected', { SocketId: socket.id, HandshakeAddress: socket.handshake.address });
    socket.on('joinToken', (request, ack) => {
        state.operations.push('joinToken');
        if (typeof ack === 'function') ack(request && request.token === state.token);
    });
    const onRequest = request => {
        const data = typeof request.RequestData === 'string' ? JSON.parse(request.RequestData) : request.RequestData;
        if (request.Operation !== 'SignInAzureAD' && request.Token !== state.token) {
            socket.emit('invokeServiceResult', { UniqueServiceCallId: request.UniqueServiceCallId, ResponseData: null, Error: 'Unauthorized' });
            return;
        }
        const result = handle(request.Operation, data || {});
        if (request.UniqueServiceCallId) {
            socket.emit('invokeServiceResult', { UniqueServiceCallId: request.UniqueServiceCallId, ResponseData: JSON.stringify(result) });
        }
    };
    socket.on('invokeService', onRequest);
    socket.on('serverNotification', onRequest);
});

readline.createInterface({ input: process.stdin }).on('line', line => {
    const [command, ...rest] = line.trim().split(' ');
    if (command === 'ring') ring(rest.join(' ') || '+15550123');
    if (command === 'state') console.log(JSON.stringify(state));
});

server.listen(parseInt(process.argv[2] || '0', 10), '127.0.0.1', () => {
    console.log('listening ' + server.address().port);
});

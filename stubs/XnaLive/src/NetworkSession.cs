// Stand-in for XNA 4.0 Microsoft.Xna.Framework.Net.NetworkSession: no LIVE or System Link; sessions live inside this process.
// Invites: Guide.ShowGameInvite marks the session of the gamer at that pad as invited to; each signed-in
// recipient named accepts at once (InviteAccepted), and BeginJoinInvited joins the invited session.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    // The state all session objects of one session share; the host's values are the ones everybody reads.
    internal sealed class SessionHub
    {
        internal static readonly List<SessionHub> registry = new List<SessionHub>();
        internal NetworkSessionType type;
        internal int maxGamers, privateGamerSlots, nextId = 16;
        internal bool allowHostMigration, allowJoinInProgress;
        internal NetworkSessionState state = NetworkSessionState.Lobby;
        internal NetworkSessionProperties properties;
        internal readonly List<NetworkSession> sessions = new List<NetworkSession>();
        internal NetworkSession host;
    }

    public sealed class NetworkSession : IDisposable
    {
        internal static readonly object Sync = new object();
        internal readonly SessionHub hub;
        private readonly LocalNetworkGamer local;
        private readonly Dictionary<NetworkSession, NetworkGamer> views = new Dictionary<NetworkSession, NetworkGamer>();
        private readonly Queue<Action> pending = new Queue<Action>();
        private readonly GamerCollection<LocalNetworkGamer> localGamers;
        private GamerCollection<NetworkGamer> allGamers, remoteGamers;
        private volatile bool disposed, lost;

        // Called under Sync: adds one gamer to the session and tells every session object about the others.
        private NetworkSession(SessionHub hub, SignedInGamer gamer)
        {
            this.hub = hub;
            local = new LocalNetworkGamer(this, gamer, (byte)hub.nextId++);
            views[this] = local;
            localGamers = new GamerCollection<LocalNetworkGamer>(new[] { local });
            SetGamers(new List<NetworkGamer> { local });
            Post(() => GamerJoined?.Invoke(this, new GamerJoinedEventArgs(local)));
            foreach (NetworkSession other in hub.sessions)
            {
                NetworkGamer theirs = new NetworkGamer(this, other.local), mine = new NetworkGamer(other, local);
                views[other] = theirs;
                other.views[this] = mine;
                Post(() => Joined(theirs));
                other.Post(() => other.Joined(mine));
            }
            hub.sessions.Add(this);
        }

        private static SessionHub invited;

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        internal static void Invite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
            lock (Sync) invited = SessionHub.registry.Find(h => h.sessions.Exists(s => s.local.SignedInGamer.PlayerIndex == player));
            if (invited != null && recipients != null)
                foreach (Gamer gamer in recipients)
                    if (gamer is SignedInGamer)
                        InviteAccepted?.Invoke(null, new InviteAcceptedEventArgs((SignedInGamer)gamer,
                            invited.sessions.Exists(s => s.local.SignedInGamer == gamer)));
        }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<HostChangedEventArgs> HostChanged;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        public GamerCollection<LocalNetworkGamer> LocalGamers { get { return localGamers; } }
        public GamerCollection<NetworkGamer> AllGamers { get { return allGamers; } }
        public GamerCollection<NetworkGamer> RemoteGamers { get { return remoteGamers; } }

        public NetworkGamer Host
        {
            get { lock (Sync) { NetworkGamer host; views.TryGetValue(hub.host, out host); return host; } }
        }

        public bool IsHost { get { return hub.host == this; } }
        public NetworkSessionType SessionType { get { return hub.type; } }
        public NetworkSessionState SessionState { get { return hub.state; } }
        public NetworkSessionProperties SessionProperties { get { return hub.properties; } }
        public bool AllowHostMigration { get { return hub.allowHostMigration; } set { hub.allowHostMigration = value; } }
        public bool AllowJoinInProgress { get { return hub.allowJoinInProgress; } set { hub.allowJoinInProgress = value; } }
        public int MaxGamers { get { return hub.maxGamers; } set { hub.maxGamers = value; } }
        public int PrivateGamerSlots { get { return hub.privateGamerSlots; } set { hub.privateGamerSlots = value; } }

        /// <summary>
        /// Here maxLocalGamers is ignored, and maxGamers and privateGamerSlots are not
        /// range-checked. XNA validates them (maxGamers from 2 to 31) and can put up to four local
        /// gamers in one session; here each session object holds one local gamer.
        /// </summary>
        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            return Complete(callback, asyncState, () =>
            {
                SessionHub hub = new SessionHub
                {
                    type = sessionType,
                    maxGamers = maxGamers,
                    privateGamerSlots = privateGamerSlots,
                    properties = new NetworkSessionProperties(sessionProperties ?? new NetworkSessionProperties()),
                };
                hub.host = new NetworkSession(hub, PickGamer(sessionType, hub));
                SessionHub.registry.Add(hub);
                return hub.host;
            });
        }

        public static NetworkSession EndCreate(IAsyncResult result) { return End<NetworkSession>(result); }

        // Lists the open sessions of that type whose properties hold every value searched for.
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return Complete(callback, asyncState, () =>
            {
                PickGamer(sessionType, null);
                List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
                // Only sessions created in this process are found; XNA searches System Link or
                // LIVE.
                foreach (SessionHub hub in SessionHub.registry)
                {
                    int open = hub.maxGamers - hub.privateGamerSlots - hub.sessions.Count;
                    if (hub.type == sessionType && open > 0 && hub.properties.Matches(searchProperties) &&
                        (hub.state == NetworkSessionState.Lobby || hub.allowJoinInProgress))
                        found.Add(new AvailableNetworkSession
                        {
                            hub = hub,
                            SessionProperties = new NetworkSessionProperties(hub.properties),
                            CurrentGamerCount = hub.sessions.Count,
                            OpenPublicGamerSlots = open,
                            HostGamertag = hub.host.local.Gamertag,
                        });
                }
                return new AvailableNetworkSessionCollection(found);
            });
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result) { return End<AvailableNetworkSessionCollection>(result); }

        // Joins through a new session object, with the first signed-in gamer not yet in that session.
        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return Complete(callback, asyncState, () => Join(availableSession.hub));
        }

        public static NetworkSession EndJoin(IAsyncResult result) { return End<NetworkSession>(result); }

        /// <summary>
        /// Here maxLocalGamers is ignored; XNA uses it to set how many local gamers join.
        /// </summary>
        public static IAsyncResult BeginJoinInvited(int maxLocalGamers, AsyncCallback callback, object asyncState)
        {
            return Complete(callback, asyncState, () => Join(invited));
        }

        private static NetworkSession Join(SessionHub hub)
        {
            if (hub == null || !SessionHub.registry.Contains(hub))
                throw new NetworkSessionJoinException(NetworkSessionJoinError.SessionNotFound);
            if (hub.state == NetworkSessionState.Playing && !hub.allowJoinInProgress)
                throw new NetworkSessionJoinException(NetworkSessionJoinError.SessionNotJoinable);
            if (hub.sessions.Count >= hub.maxGamers)
                throw new NetworkSessionJoinException(NetworkSessionJoinError.SessionFull);
            return new NetworkSession(hub, PickGamer(hub.type, hub));
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result) { return End<NetworkSession>(result); }

        // Raises the queued events and hands over the queued packets, in order; throws once the session is lost.
        public void Update()
        {
            while (true)
            {
                Action next;
                lock (Sync)
                {
                    if (disposed) return;
                    if (pending.Count == 0) break;
                    next = pending.Dequeue();
                }
                next();
            }
            if (lost) throw new NetworkException("The network session has ended.");
        }

        /// <summary>
        /// Any session object may start or end the game here; in XNA only the host may.
        /// </summary>
        public void StartGame() { SetState(NetworkSessionState.Playing); }

        public void EndGame() { SetState(NetworkSessionState.Lobby); }

        // Leaving: the others see GamerLeft; a leaving host hands over to the next gamer when
        // migration is allowed, otherwise the session ends for everybody.
        public void Dispose()
        {
            lock (Sync)
            {
                if (disposed) return;
                disposed = true;
                pending.Clear();
                hub.sessions.Remove(this);
                bool wasHost = hub.host == this;
                if (wasHost && hub.sessions.Count > 0 && hub.allowHostMigration)
                    hub.host = hub.sessions[0];
                else if (wasHost || hub.sessions.Count == 0)
                {
                    SessionHub.registry.Remove(hub);
                    foreach (NetworkSession other in hub.sessions)
                        other.Post(() => { other.lost = true; other.SessionEnded?.Invoke(other, new NetworkSessionEndedEventArgs()); });
                    hub.sessions.Clear();
                }
                foreach (NetworkSession other in hub.sessions)
                {
                    NetworkGamer gone = other.views[this], newHost = other.views[hub.host];
                    other.Post(() => other.Left(gone));
                    if (wasHost) other.Post(() => other.HostChanged?.Invoke(other, new HostChangedEventArgs(newHost)));
                }
            }
        }

        internal void Send(byte[] data, NetworkGamer recipient)
        {
            lock (Sync)
            {
                if (disposed) return;
                foreach (NetworkSession target in hub.sessions)
                {
                    if (recipient != null && recipient.owner.viewer != target) continue;
                    NetworkGamer sender = target.views[this];
                    LocalNetworkGamer receiver = target.local;
                    target.Post(() => { lock (Sync) receiver.inbox.Enqueue(new KeyValuePair<byte[], NetworkGamer>(data, sender)); });
                }
            }
        }

        private void Post(Action action) { pending.Enqueue(action); }

        private void SetGamers(List<NetworkGamer> gamers)
        {
            allGamers = new GamerCollection<NetworkGamer>(gamers);
            remoteGamers = new GamerCollection<NetworkGamer>(gamers.FindAll(g => !g.IsLocal));
        }

        private void Joined(NetworkGamer gamer)
        {
            lock (Sync) SetGamers(new List<NetworkGamer>(allGamers) { gamer });
            GamerJoined?.Invoke(this, new GamerJoinedEventArgs(gamer));
        }

        private void Left(NetworkGamer gamer)
        {
            lock (Sync)
            {
                List<NetworkGamer> gamers = new List<NetworkGamer>(allGamers);
                gamers.Remove(gamer);
                SetGamers(gamers);
            }
            GamerLeft?.Invoke(this, new GamerLeftEventArgs(gamer));
        }

        private void SetState(NetworkSessionState state)
        {
            lock (Sync)
            {
                hub.state = state;
                foreach (NetworkSession s in hub.sessions)
                {
                    NetworkSession target = s;
                    if (state == NetworkSessionState.Playing)
                        target.Post(() => target.GameStarted?.Invoke(target, new GameStartedEventArgs()));
                    else
                        target.Post(() => target.GameEnded?.Invoke(target, new GameEndedEventArgs()));
                }
            }
        }

        // A session's gamer is a signed-in gamer not yet in it; PlayerMatch asks for a LIVE gamer allowed online sessions.
        private static SignedInGamer PickGamer(NetworkSessionType type, SessionHub hub)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                if ((type != NetworkSessionType.PlayerMatch || gamer.IsSignedInToLive && gamer.Privileges.AllowOnlineSessions) &&
                    (hub == null || !hub.sessions.Exists(s => s.local.SignedInGamer == gamer)))
                    return gamer;
            throw new GamerPrivilegeException("No signed-in gamer may use a " + type + " session.");
        }

        private sealed class AsyncOp : IAsyncResult
        {
            internal object result;
            internal Exception error;
            public object AsyncState { get; internal set; }
            /// <summary>
            /// It is created already signalled, because every operation has finished by the time it
            /// is returned.
            /// </summary>
            public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }

        /// <summary>
        /// The work runs at once on the calling thread under Sync, and the callback fires before
        /// Begin returns; XNA completes these calls asynchronously.
        /// </summary>
        private static IAsyncResult Complete(AsyncCallback callback, object asyncState, Func<object> work)
        {
            AsyncOp op = new AsyncOp { AsyncState = asyncState };
            try { lock (Sync) op.result = work(); }
            catch (Exception e) { op.error = e; }
            if (callback != null) callback(op);
            return op;
        }

        private static T End<T>(IAsyncResult result)
        {
            AsyncOp op = (AsyncOp)result;
            // A failure stored by Complete is rethrown here, so join and privilege errors surface
            // from the End call, as in XNA.
            if (op.error != null) throw op.error;
            return (T)op.result;
        }
    }
}

// Stand-in for XNA 4.0 Net enums, NetworkSessionProperties, AvailableNetworkSession(Collection), QualityOfService, event args and join errors.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// XNA 4.0 also has a Ranked session type, which this stub leaves out.
    /// </summary>
    public enum NetworkSessionType { Local = 0, SystemLink = 1, PlayerMatch = 2 }

    /// <summary>
    /// Only Lobby and Playing exist here; XNA also has Creating and Ended states.
    /// </summary>
    public enum NetworkSessionState { Lobby = 1, Playing = 2 }

    public enum NetworkSessionJoinError { SessionNotFound, SessionNotJoinable, SessionFull }

    public class NetworkSessionJoinException : Exception
    {
        public NetworkSessionJoinException(NetworkSessionJoinError joinError)
            : base("Cannot join the session: " + joinError) { JoinError = joinError; }

        public NetworkSessionJoinError JoinError { get; private set; }
    }

    public class NetworkSessionProperties
    {
        private readonly int?[] values = new int?[8];

        public NetworkSessionProperties() { }

        internal NetworkSessionProperties(NetworkSessionProperties copy) { copy.values.CopyTo(values, 0); }

        public int Count { get { return values.Length; } }

        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        // True when every non-null search slot holds the same value here.
        internal bool Matches(NetworkSessionProperties search)
        {
            for (int i = 0; i < values.Length; i++)
                if (search != null && search.values[i].HasValue && search.values[i] != values[i]) return false;
            return true;
        }
    }

    /// <summary>
    /// Both values are fixed here; XNA measures quality of service after a find, so IsAvailable can
    /// read false until then.
    /// </summary>
    public class QualityOfService
    {
        public bool IsAvailable { get { return true; } }
        public TimeSpan AverageRoundtripTime { get { return TimeSpan.Zero; } }
    }

    public class AvailableNetworkSession
    {
        internal SessionHub hub;

        public NetworkSessionProperties SessionProperties { get; internal set; }
        public QualityOfService QualityOfService { get; } = new QualityOfService();
        public int CurrentGamerCount { get; internal set; }
        public int OpenPublicGamerSlots { get; internal set; }
        public string HostGamertag { get; internal set; }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list) : base(list) { }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class HostChangedEventArgs : EventArgs
    {
        internal HostChangedEventArgs(NetworkGamer newHost) { NewHost = newHost; }
        public NetworkGamer NewHost { get; private set; }
    }

    public class GameStartedEventArgs : EventArgs { }

    public class GameEndedEventArgs : EventArgs { }

    public class NetworkSessionEndedEventArgs : EventArgs { }
}

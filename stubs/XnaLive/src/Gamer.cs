// Stand-in for XNA 4.0 GamerServices Gamer, SignedInGamer, GamerPrivileges, GamerPresence and GamerPresenceMode.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        /// <summary>
        /// Nobody is signed in until SignIn runs, whereas XNA fills this collection from the
        /// system's profiles.
        /// </summary>
        internal static SignedInGamerCollection signedIn = new SignedInGamerCollection(new SignedInGamer[0]);

        public static SignedInGamerCollection SignedInGamers { get { return signedIn; } }

        public string Gamertag { get; internal set; }
    }

    public sealed class SignedInGamer : Gamer
    {
        private static readonly object sync = new object();

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get; private set; }
        public GamerPrivileges Privileges { get; private set; }
        public GamerPresence Presence { get; } = new GamerPresence();

        // Signs a gamer in at the pad, replacing any gamer there.
        internal static void SignIn(PlayerIndex pad, bool live)
        {
            SignedInGamer gamer = new SignedInGamer
            {
                PlayerIndex = pad,
                IsSignedInToLive = live,
                Privileges = new GamerPrivileges(live),
                Gamertag = "Gamer" + ((int)pad + 1),
            };
            lock (sync)
            {
                var list = new List<SignedInGamer>(signedIn);
                list.RemoveAll(g => g.PlayerIndex == pad);
                list.Add(gamer);
                list.Sort((a, b) => a.PlayerIndex.CompareTo(b.PlayerIndex));
                signedIn = new SignedInGamerCollection(list);
            }
        }
    }

    public sealed class GamerPrivileges
    {
        internal GamerPrivileges(bool live) { AllowOnlineSessions = live; }

        public bool AllowOnlineSessions { get; private set; }
    }

    public sealed class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    // MovingThroughtMenus, Host and Guest are this game's own names, not XNA's.
    public enum GamerPresenceMode
    {
        None,
        LocalVersus,
        OnlineVersus,
        MovingThroughtMenus,
        Host,
        Guest,
    }
}

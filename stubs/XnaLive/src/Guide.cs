// Stand-in for XNA 4.0 Microsoft.Xna.Framework.GamerServices.Guide (no system guide on desktop).
// ShowGameInvite invites to the session of the gamer at that pad; recipients signed in here accept at once.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        public static bool IsVisible { get { return false; } }

        // Signs a gamer in at each of the first paneCount pads that lack one (a LIVE gamer when online-only is asked).
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (PlayerIndex pad = PlayerIndex.One; pad <= PlayerIndex.Four && paneCount > 0; pad++)
            {
                SignedInGamer gamer = Gamer.SignedInGamers[pad];
                if (gamer != null && (gamer.IsSignedInToLive || !onlineOnly)) continue;
                SignedInGamer.SignIn(pad, onlineOnly);
                paneCount--;
            }
        }

        public static void ShowMarketplace(PlayerIndex player) { }

        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients) { }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
            Microsoft.Xna.Framework.Net.NetworkSession.Invite(player, recipients);
        }
    }
}

/*
 * Tracks which controller and signed-in gamer count as the active player, using static state
 * shared by every caller. While the controller is not locked, GetSignedInStatus picks the first
 * pad from One to Four that shows input. It then reads the gamer signed in on that index and
 * classifies the sign-in. LockPlayerController freezes that choice. PauseGame,
 * GetCurrentPlayerIndex and the parameterless gamertag lookup all read the stored playerIndex.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace LanveLio
{
    public class SvPlayerStatus
    {
        public static SignedInGamer signedInGamer;
        /// <summary>
        /// While this is false, each GetSignedInStatus call may move playerIndex to whichever pad
        /// shows input first.
        /// </summary>
        private static bool playerLockedToController = false;
        private static PlayerIndex playerIndex = PlayerIndex.One;
        /// <summary>
        /// Fallback names indexed by the PlayerIndex value, 0 to 3.
        /// </summary>
        public static string[] localProfileNames = { "Control1", "Control2", "Control3", "Control4" };

        private static SignedInGamer GetFirstSignedGamer()
        {
            if (Gamer.SignedInGamers.Count > 0)
            {
                // Returns the first gamer enumerated, or null when nobody is signed in.
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    return gamer;
                }
            }
            return null;
        }

        public static void SetFirstSignedInGamerIfMissing(SignedInGamer selectGamer)
        {
            // A non-null argument always replaces the stored gamer. With null, the first signed-in
            // gamer is taken only when none is stored yet. In both cases playerIndex follows the
            // stored gamer.
            if (selectGamer != null)
            {
                signedInGamer = selectGamer;
                playerIndex = signedInGamer.PlayerIndex;
            }
            else if (signedInGamer == null)
            {
                signedInGamer = GetFirstSignedGamer();
                if (signedInGamer != null)
                {
                    playerIndex = signedInGamer.PlayerIndex;
                }
            }
        }

        ///<summary>
        ///Checks, if gameplay should be paused Menu Systemguide or to find first controller
        ///</summary>
        public static bool PauseGame()
        {
            //Check SystemGuide
            try
            {
                // An exception from reading Guide.IsVisible is swallowed, and the check falls
                // through to the controller test.
                if (Guide.IsVisible) return true;    //Guide open
            }
            catch (Exception)
            {
            }

            //Check First player controller if set else and not connected pause the game.
            if (GamePad.GetState(playerIndex).IsConnected == false) return true; //not connected, so pause

            return false;
        }

        ///<summary>
        ///First Player needs to be Signed in, only then true
        ///</summary>
        public static PlayerLoginState GetSignedInStatus()
        {
              /// Status, that first player needs to signed in.
            if (!playerLockedToController)
            {
                // The order sets priority: if pads One and Three both press A in the same call,
                // One wins. If no pad shows input, playerIndex keeps its previous value.
                if (IsCurrentPlayerIndexActive(PlayerIndex.One))  playerIndex = PlayerIndex.One;
                else if (IsCurrentPlayerIndexActive(PlayerIndex.Two)) playerIndex = PlayerIndex.Two;
                else if (IsCurrentPlayerIndexActive(PlayerIndex.Three)) playerIndex = PlayerIndex.Three;
                else if (IsCurrentPlayerIndexActive(PlayerIndex.Four)) playerIndex = PlayerIndex.Four;
            }

            // Overwrites the stored gamer on every call, with null when nobody is signed in on
            // that index.
            signedInGamer = Gamer.SignedInGamers[playerIndex];
            if (signedInGamer != null)      // Is Signed In Controller
            {
                // Live with the online-session privilege maps to Gold and Live without it to
                // Silver. Signed in but not on Live maps to Local.
                if (signedInGamer.IsSignedInToLive)
                {
                    // Reports true if the signed in gamer is allowed to play multiplayer games.
                    if (signedInGamer.Privileges.AllowOnlineSessions)
                        return PlayerLoginState.SignedInLIVEGold;
                    else
                        return PlayerLoginState.SignedInLIVESilver;
                }
                else
                    return PlayerLoginState.SignedInLocal;
            }
            else
                return PlayerLoginState.SignedOut;
        }
        public static void LockPlayerController(bool btLockController)  
        {
            playerLockedToController = btLockController;
        }
        public static PlayerIndex GetCurrentPlayerIndex()  { return playerIndex; }
        public static string GetSignedInGamerTag()
        {
            // Without a gamer, PlayerIndex.Two gives localProfileNames[1], "Control2".
            if (signedInGamer != null)
                return signedInGamer.Gamertag;
            else
                return localProfileNames[(int)playerIndex];
        }
        public static string GetSignedInGamerTag(PlayerIndex playerIndex)
        {
            // The parameter and this local shadow the static fields, so this overload leaves
            // stored state untouched. Its fallback "Control" + (index + 1) yields the same names
            // as localProfileNames.
            SignedInGamer signedInGamer = Gamer.SignedInGamers[playerIndex];
            if (signedInGamer != null)
                return signedInGamer.Gamertag;
            else
                return "Control" + (((int)playerIndex) + 1);
        }
        /// <summary>
        /// SignedIn and SignedInLive are aliases that share the values of SignedInLocal and
        /// SignedInLIVEGold, so they compare equal to them.
        /// </summary>
        public enum PlayerLoginState { Empty, SignedOut, SignedInLocal, SignedInLIVESilver, SignedInLIVEGold, SignedInGuest, SignedIn = SignedInLocal, SignedInLive = SignedInLIVEGold }

        #region Get current status of specified playerIndex
        public static bool IsCurrentPlayerIndexActive(PlayerIndex playerIndex)
        {
            // Counts as activity: A, B, Start, any D-pad direction, or a left stick pushed past
            // 0.85 of full length. Each test reads the pad state afresh.
            if (GamePad.GetState(playerIndex).IsConnected)
            {
                if (GamePad.GetState(playerIndex).IsButtonDown(Buttons.A))  return true;       //Button A pressed
                if (GamePad.GetState(playerIndex).IsButtonDown(Buttons.B))  return true;       //Button B pressed
                if (GamePad.GetState(playerIndex).IsButtonDown(Buttons.Start))  return true;   //Button Start pressed
                if (GamePad.GetState(playerIndex).DPad.Down == ButtonState.Pressed) return true;  //Button DPad Down pressed
                if (GamePad.GetState(playerIndex).DPad.Left == ButtonState.Pressed) return true;  //Button DPad Left pressed
                if (GamePad.GetState(playerIndex).DPad.Right == ButtonState.Pressed)    return true;   //Button DPad Right pressed
                if (GamePad.GetState(playerIndex).DPad.Up == ButtonState.Pressed)  return true;   //Button DPad Up pressed
                if (GamePad.GetState(playerIndex).ThumbSticks.Left.Length() > 0.85f)   return true;   //ThumbSticks Left
            }
            return false;
        }
        public static bool IsCurrentPlayerIndexJoining(PlayerIndex playerIndex)
        {
            // Only Start counts here, unlike the wider input set in IsCurrentPlayerIndexActive.
            if (GamePad.GetState(playerIndex).IsConnected)
            {
                if (GamePad.GetState(playerIndex).IsButtonDown(Buttons.Start))  return true;   //Button Start pressed
            }
            return false;
        }
        #endregion

        #region Set presenceMode of Gamers
        //===============================================
        public static void SetSignedInGamersPresenceMode(GamerPresenceMode presensMode)
        {
            // If any gamers are signed in...
            foreach (SignedInGamer gamerSignedIn in Gamer.SignedInGamers)
            {
                // the current player set his presence status.
                if (gamerSignedIn.IsSignedInToLive) gamerSignedIn.Presence.PresenceMode = presensMode;
            }
        }
        #endregion
    }
}

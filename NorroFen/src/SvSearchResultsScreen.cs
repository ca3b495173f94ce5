/*
 * Shows a popup that lists the network sessions found in SvNetworkSession.availableSessions and
 * joins the one the player picks. During a quick match it picks one itself. Draw builds the table
 * each frame and records how many rows it drew and which session index sits under the highlighted
 * row. UpdateGameInput relies on those values for wrapping and joining, so they lag the session
 * list by one frame. Closing always goes through ExitThisScreen, which sets
 * SvNetworkSession.inviteIsValid back to true after LoadContent cleared it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using NorroFenPlayLibrary;

namespace NorroFen
{
    public class SvSearchResultsScreen : SvScreenBase
    {
        /// <summary>
        /// Upper bound on the rows drawn and on the entry count used to scale the rows.
        /// </summary>
        const int MAX_SESSIONS = 16;
        Color colorMenu = new Color(33, 33, 33, 255);
        Color colorMenuSelected = new Color(184, 184, 184, 255);
        NetworkSessionType sessionType;
        /// <summary>
        /// Highlighted row among the rows drawn, not an index into availableSessions.
        /// </summary>
        int selectedMenuIndex;
        /// <summary>
        /// Index in availableSessions of the session under the highlighted row, set by Draw.
        /// </summary>
        int selectableSessionIndex;
        /// <summary>
        /// Rows drawn in the last Draw call; MenuUp and MenuDown use it to wrap.
        /// </summary>
        int countRowsDrawn;
        /// <summary>
        /// Seconds spent in quick-match mode waiting for session ping data.
        /// </summary>
        float searchTimeout;
        Texture2D grayTexture;

        public SvSearchResultsScreen(NetworkSessionType sessionType)
            : base(true)
        {
            this.sessionType = sessionType;

            // Fades in over one second and closes at once.
            this.TransitionOnTime = TimeSpan.FromSeconds(1.0);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.0);
            this.selectedMenuIndex = 0;
            this.searchTimeout = 0;
        }

        public override void LoadContent()
        {
            lock (LanveLio.NorroFenLib.lockGDILoadContent)
            {
                base.LoadContent();
                this.grayTexture = content.Load<Texture2D>("Misc/MenuButton");
            }
            // Stays cleared while this screen is open; ExitThisScreen sets it back.
            SvNetworkSession.inviteIsValid = false;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            bool bLive = false;

            // With gamers signed in, the screen stays only if one of them is on Live or the
            // session type is neither PlayerMatch nor SystemLink. With no gamer signed in it
            // closes.
            if (Gamer.SignedInGamers.Count > 0)
            {
                foreach (SignedInGamer local in Gamer.SignedInGamers)
                {
                    if (local.IsSignedInToLive)
                    {
                        bLive = true;
                        break;
                    }
                }

                if (!bLive && (this.sessionType == NetworkSessionType.PlayerMatch || this.sessionType == NetworkSessionType.SystemLink))
                {
                    // IsExiting keeps the exit from being started more than once.
                    if (!IsExiting)
                        this.ExitThisScreen();
                }
            }
            else
            {
                if (!IsExiting)
                    this.ExitThisScreen();
            }

            // Another screen on top also closes this one.
            if (coveredByOtherScreen)
            {
                if (!IsExiting)
                    this.ExitThisScreen();
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void UpdateGameInput(GameTime gameTime)
        {
            // Sessions are still being searched for, so keep waiting unless the search reported an
            // error, in which case the screen closes.
            if (SvNetworkSession.availableSessions == null)
            {
                if (SvNetworkSession.availableSessionsError)
                    // failed to get sessions
                    this.ExitThisScreen();
                return;
            }

            // Read input status, update the player controllers                
            base.gameInput.ReadInputStatus();
        

            // Quick match shows no list to choose from; after waiting for ping data, the best
            // session is picked and handed to SvNetworkSession.
            if (SvNetworkSession.joinQuickMatch)
            {
                this.searchTimeout += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // For up to 10 seconds, return early each frame while any session still lacks ping
                // data. An exception while reading it is ignored, so that session counts as ready.
                if (this.searchTimeout < 10)
                {
                    foreach (AvailableNetworkSession availableSession in SvNetworkSession.availableSessions)
                    {
                        try
                        {
                            if (availableSession.QualityOfService.IsAvailable == false)
                                return;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // A candidate must have enough open public slots for every player in the lobby. A
                // session with ping data beats one without; between two with ping data the lower
                // average round trip wins; between two without, fewer open slots wins. For
                // example, A with no ping data, then B at 80 ms, then C at 40 ms gives C.
                AvailableNetworkSession bestAvailableSession = null;

                foreach (AvailableNetworkSession availableSession in SvNetworkSession.availableSessions)
                {
                    if (availableSession.OpenPublicGamerSlots >= NorroFenPlayer.playerLobbyList.Count)
                    {
                        if (bestAvailableSession != null)
                        {
                            if (availableSession.QualityOfService.IsAvailable)
                            {
                                if (bestAvailableSession.QualityOfService.IsAvailable)
                                {
                                    if (availableSession.QualityOfService.AverageRoundtripTime < bestAvailableSession.QualityOfService.AverageRoundtripTime)
                                        bestAvailableSession = availableSession;
                                }
                                else
                                    bestAvailableSession = availableSession;
                            }
                            else if (!bestAvailableSession.QualityOfService.IsAvailable && availableSession.OpenPublicGamerSlots < bestAvailableSession.OpenPublicGamerSlots)
                                bestAvailableSession = availableSession;
                        }
                        else
                            bestAvailableSession = availableSession;
                    }
                }

                // The chosen session and the state value are left in SvNetworkSession for its own
                // code to act on, and this screen closes either way.
                if (bestAvailableSession != null)
                {
                    SvNetworkSession.joinQuickMatchBestAvailableSession = bestAvailableSession;
                    SvNetworkSession.joinQuickMatchState = 2;
                }
                else
                    SvNetworkSession.joinQuickMatchState = 10;

                this.ExitThisScreen();

                return;
            }

            if (SvNetworkSession.availableSessions != null)
            {
                // Handle menu selection.
                if (gameInput.MenuUp)
                {
                    // Wraps to the last drawn row, so the range follows what Draw showed rather
                    // than the full session list.
                    this.selectedMenuIndex--;
                    if (this.selectedMenuIndex < 0)
                        this.selectedMenuIndex = this.countRowsDrawn - 1;

                    // Play menu focus sound
                    SvSoundPlayList.PlaySoundEffektPlayList(GameSound.menu_focus.ToString());
                }
                else if (gameInput.MenuDown)
                {
                    this.selectedMenuIndex++;
                    if (this.selectedMenuIndex >= this.countRowsDrawn)
                        this.selectedMenuIndex = 0;

                    // Play menu focus sound
                    SvSoundPlayList.PlaySoundEffektPlayList(GameSound.menu_focus.ToString());
                }
                else if (gameInput.MenuSelect)
                {
                    // The list closes whether or not a valid session is under the highlight.
                    this.ExitThisScreen();

                    // selectableSessionIndex comes from the last Draw and may be out of date if
                    // the list changed since; the range check keeps the access inside the list.
                    if (this.selectableSessionIndex >= 0 && this.selectableSessionIndex < SvNetworkSession.availableSessions.Count)
                    {
                        // Configures the local world from the chosen session's properties before
                        // joining. Property 6 is split into its low 8 bits and the bits above
                        // them, so a value of 0x0305 gives 5 and 3.
                        NorroFenWorld.gameWorld.SelectWorldParams((GAMETYPE)SvNetworkSession.availableSessions[this.selectableSessionIndex].SessionProperties[7], (short)SvNetworkSession.availableSessions[this.selectableSessionIndex].SessionProperties[0], (short)(SvNetworkSession.availableSessions[this.selectableSessionIndex].SessionProperties[6] & 255), (short)(SvNetworkSession.availableSessions[this.selectableSessionIndex].SessionProperties[6] >> 8), (short)SvNetworkSession.availableSessions[this.selectableSessionIndex].SessionProperties[1], (short)SvNetworkSession.availableSessions[this.selectableSessionIndex].SessionProperties[2]);
                        // Starts an asynchronous join with callbacks that load the lobby or show
                        // an error. A null result means no join is under way, and nothing more is
                        // shown.
                        IAsyncResult result = SvNetworkSession.JoinFoundSession(SvNetworkSession.availableSessions[this.selectableSessionIndex], new LoadLobbyCallbackEvent(NorroFenWorld.EndGameLoadLobbyScreen), new ShowErrorMessagesCallbackEvent(NorroFenWorld.ShowErrorMessageBox));
                        if (result != null)
                        {
                            // The busy popup waits on the async result, and then
                            // FoundSessionJoined finishes the join.
                            SvNetworkBusyScreen pSvBusyScreen = new SvNetworkBusyScreen("Joining the game...", result);
                            pSvBusyScreen.OperationCompleted += new EventHandler<OperationCompletedEventArgs>(SvNetworkSession.FoundSessionJoined);
                            SvScreenManager.instance.AddPopUpScreen(pSvBusyScreen);
                        }
                    }
                }
                else if (gameInput.MenuExit)
                {
                    this.ExitThisScreen();
                }
            }
        }

        /// <summary>
        /// Its event-handler signature lets a message box close the screen through ExitThisScreen.
        /// </summary>
        void FailedMessageBox(object sender, EventArgs e)
        {
            ExitThisScreen();

            return;
        }

        /// <summary>
        /// Single exit path: it closes the popup and makes invites valid again.
        /// </summary>
        private void ExitThisScreen()
        {
            this.ExitPopUpScreen();
            SvNetworkSession.inviteIsValid = true;

            return;
        }





        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();
            // Moves the scale halfway from 1 toward the title-safe scale; for example, 0.9 gives
            // 0.95.
            float fScale = 1.0f - (1.0f - screenManager.titleSafeAreaScale) * 0.5f;
            Vector2 position = new Vector2(500, 0);
            Vector2 origin = new Vector2(0, menuFont.LineSpacing / 2) * fScale;

            // The heading starts at the title-safe top, but never above y = 100.
            position.Y += screenManager.titleSafeArea.Y < 100 ? 100 : screenManager.titleSafeArea.Y;
            spriteBatch.DrawString(menuFont, "Join Game:", position, colorMenu, 0, origin, scaleMenuFont * fScale, SpriteEffects.None, 0);

            position.Y += 30 * fScale;

            // Everything after the heading is inside a try block, so a failure while reading
            // session data skips the rest of the table but still reaches spriteBatch.End.
            string error = String.Empty;
            try
            {
                if (SvNetworkSession.availableSessions != null)
                {
                    if (SvNetworkSession.availableSessions.Count <= 0)
                    {
                        error = "No available games found.";

                        Vector2 size = new Vector2(0, menuFont.LineSpacing / 2);
                        size = menuFont.MeasureString(error);

                        // The message is shifted left and down from the heading position.
                        position.X -= 125;
                        position.Y += 100;
                        spriteBatch.DrawString(menuFont, error, position, Color.DarkRed, 0, origin, scaleMenuFont * fScale, SpriteEffects.None, 0);
                    }
                    else
                    {
                        Rectangle titleSafeArea = screenManager.titleSafeArea;
                        // Row backgrounds take their alpha from the screen transition, so they
                        // fade in with it.
                        Color colorMineBackGroundNormal = new Color(255, 255, 255, (int)(byte)(255 * TransitionAlpha / 255));
                        Vector2 scaleGUI = new Vector2(1.0f, 1.0f);
                        scaleGUI *= fScale;
                        float menuFontScaleSmall = 0.45f * fScale;
                        // Header bar: it starts 50 scaled pixels in from the title-safe left edge
                        // and spans the safe width minus that margin.
                        Rectangle posVisited = new Rectangle((int)titleSafeArea.X + (int)(50 * scaleGUI.X), (int)position.Y, (int)(titleSafeArea.Width - 50 * scaleGUI.X), (int)(38 * scaleGUI.Y));

                        spriteBatch.Draw(grayTexture, posVisited, colorMineBackGroundNormal);
                        spriteBatch.DrawString(menuFont, "HOST", new Vector2(posVisited.X + 100 * scaleGUI.X, posVisited.Y + 4), colorMenu, 0, Vector2.Zero, menuFontScaleSmall, SpriteEffects.None, 0);
                        spriteBatch.DrawString(menuFont, "MAP", new Vector2(posVisited.X + 350 * scaleGUI.X, posVisited.Y + 4), colorMenu, 0, Vector2.Zero, menuFontScaleSmall, SpriteEffects.None, 0);
                        spriteBatch.DrawString(menuFont, "PLAYERS", new Vector2(posVisited.X + 600 * scaleGUI.X, posVisited.Y + 4), colorMenu, 0, Vector2.Zero, menuFontScaleSmall, SpriteEffects.None, 0);
                        spriteBatch.DrawString(menuFont, "TIME MIN", new Vector2(posVisited.X + 700 * scaleGUI.X, posVisited.Y + 4), colorMenu, 0, Vector2.Zero, menuFontScaleSmall, SpriteEffects.None, 0);
                        spriteBatch.DrawString(menuFont, "KILLS", new Vector2(posVisited.X + 820 * scaleGUI.X, posVisited.Y + 4), colorMenu, 0, Vector2.Zero, menuFontScaleSmall, SpriteEffects.None, 0);
                        spriteBatch.DrawString(menuFont, "PING MS", new Vector2(posVisited.X + 900 * scaleGUI.X, posVisited.Y + 4), colorMenu, 0, Vector2.Zero, menuFontScaleSmall, SpriteEffects.None, 0);

                        // Ten rows fit at normal size. More sessions, capped at MAX_SESSIONS,
                        // shrink every row so the table keeps the same height.
                        int displayRows = 10;
                        int menuEntryCount = SvNetworkSession.availableSessions.Count > MAX_SESSIONS ? MAX_SESSIONS : SvNetworkSession.availableSessions.Count;
                        float basicOffset = 7 * scaleGUI.Y;
                        posVisited.Y += posVisited.Height + (int)basicOffset;
                        float heightOffset = 41 * scaleGUI.Y;
                        posVisited.Height = (int)heightOffset;
                        menuFontScaleSmall = 0.52f * fScale;
                        float scaleFontChange = 1.0f;
                        float offsetY = posVisited.Y;

                        // scale rows to fit
                        if (menuEntryCount > displayRows)
                        {
                            // With 16 entries the factor is 10/16 = 0.625, so at fScale 1 the font
                            // scale drops from 0.52 to 0.325, the row height from 41 to 25 and the
                            // gap from 7 to 4.375.
                            scaleFontChange = displayRows / (float)menuEntryCount;
                            displayRows = menuEntryCount;
                            menuFontScaleSmall *= scaleFontChange;
                            posVisited.Height = (int)(posVisited.Height * scaleFontChange);
                            basicOffset *= scaleFontChange;
                        }
                        // From here on scaleFontChange also carries fScale; it sets the text
                        // offset inside each row and the row step below.
                        scaleFontChange *= fScale;


                        this.countRowsDrawn = 0;
                        // Counts every session seen, drawn or not, so that a drawn row can be
                        // mapped back to its index in availableSessions.
                        int iAvailSessionCount = 0;

                        foreach (AvailableNetworkSession availableSession in SvNetworkSession.availableSessions)
                        {
                            // Sessions with eight or more gamers are skipped and take no row.
                            if (availableSession.CurrentGamerCount < 8)
                            {
                                short propMapId = -1;
                                short propTimeLimit = -1;
                                short propKillLimit = -1;
                                short propPlayerCount = (short)availableSession.CurrentGamerCount;
                                short propMaxPlayers = 8;
                                bool fPlaying = false;
                                NetworkSessionProperties advProperties = availableSession.SessionProperties;


                                // With too few properties, the row falls back to the gamer count,
                                // a maximum of 8, dashes for the limits and an empty map name.
                                if (advProperties.Count > 5)
                                {
                                    propMapId = (short)advProperties[(int)NetworkSessionIndexs.MAP_ID];
                                    propTimeLimit = (short)advProperties[(int)NetworkSessionIndexs.TIME];
                                    propKillLimit = (short)advProperties[(int)NetworkSessionIndexs.KILLS];
                                    propPlayerCount = (short)advProperties[(int)NetworkSessionIndexs.JOIN_IN_PROGRESS];
                                    propMaxPlayers = (short)advProperties[(int)NetworkSessionIndexs.MAX_PLAYERS];
                                    // Any nonzero started flag marks the game as already running.
                                    fPlaying = advProperties[(int)NetworkSessionIndexs.STARTED] == 0 ? false : true;
                                    short propLevelMode = (short)((int)advProperties[(int)NetworkSessionIndexs.BOTS] & 255);
                                    short propMaxLevels = (short)((int)advProperties[(int)NetworkSessionIndexs.BOTS] >> 8);

                                    short propGameType = (short)advProperties[(int)NetworkSessionIndexs.TYPE_OF_GAME];
                                }

                                string levelMap = "";
                                // Ids 0 to 5 have names; any other id, including the -1 default,
                                // leaves the map column empty.
                                switch (propMapId)
                                {
                                    case 0:
                                        levelMap = "Bunge";
                                        break;

                                    case 1:
                                        levelMap = "Freight";
                                        break;

                                    case 2:
                                        levelMap = "Pripyat";
                                        break;

                                    case 3:
                                        levelMap = "Chimera";
                                        break;

                                    case 4:
                                        levelMap = "Area-51";
                                        break;
                                    case 5:
                                        levelMap = "Donarium";
                                        break;

                                }
                                if (fPlaying)
                                    levelMap = levelMap + " (running)";


                                string ping = "?";
                                try
                                {
                                    // Shows "?" when ping data is missing or reading it throws.
                                    ping = availableSession.QualityOfService.IsAvailable ? availableSession.QualityOfService.AverageRoundtripTime.Milliseconds.ToString() : "?";
                                }
                                catch (Exception)
                                {
                                }
                                Color color = this.colorMenu;
                                // The highlighted row records its session index here. For example,
                                // with sessions [full, X, Y] the first row is X, so selecting row
                                // 0 joins index 1.
                                if (this.countRowsDrawn == this.selectedMenuIndex)
                                {
                                    this.selectableSessionIndex = iAvailSessionCount;
                                    color = this.colorMenuSelected;
                                }
                                spriteBatch.Draw(grayTexture, posVisited, colorMineBackGroundNormal);
                                spriteBatch.DrawString(menuFont, availableSession.HostGamertag, new Vector2(posVisited.X + 100 * scaleGUI.X, posVisited.Y + 5 * scaleFontChange), color, 0, Vector2.Zero, menuFontScaleSmall, SpriteEffects.None, 0);
                                spriteBatch.DrawString(menuFont, levelMap, new Vector2(posVisited.X + 350 * scaleGUI.X, posVisited.Y + 5 * scaleFontChange), color, 0, Vector2.Zero, menuFontScaleSmall, SpriteEffects.None, 0);
                                spriteBatch.DrawString(menuFont, propPlayerCount + "/" + propMaxPlayers, new Vector2(posVisited.X + 620 * scaleGUI.X, posVisited.Y + 5 * scaleFontChange), color, 0, Vector2.Zero, menuFontScaleSmall, SpriteEffects.None, 0);
                                spriteBatch.DrawString(menuFont, propTimeLimit > 0 ? propTimeLimit.ToString() : "--", new Vector2(posVisited.X + 720 * scaleGUI.X, posVisited.Y + 5 * scaleFontChange), color, 0, Vector2.Zero, menuFontScaleSmall, SpriteEffects.None, 0);
                                spriteBatch.DrawString(menuFont, propKillLimit > 0 ? propKillLimit.ToString() : "--", new Vector2(posVisited.X + 840 * scaleGUI.X, posVisited.Y + 5 * scaleFontChange), color, 0, Vector2.Zero, menuFontScaleSmall, SpriteEffects.None, 0);
                                spriteBatch.DrawString(menuFont, ping, new Vector2(posVisited.X + 920 * scaleGUI.X, posVisited.Y + 5 * scaleFontChange), color, 0, Vector2.Zero, menuFontScaleSmall, SpriteEffects.None, 0);

                                // Next row top is the gap plus 41 scaled pixels; with 16 entries
                                // and fScale 1 that is 4.375 + 25.625 = 30.
                                offsetY += basicOffset;
                                offsetY += 41 * scaleFontChange;
                                posVisited.Y = (int)offsetY;

                                this.countRowsDrawn += 1;
                            }
                            // Stops after MAX_SESSIONS rows even if more sessions could be shown.
                            if (this.countRowsDrawn >= MAX_SESSIONS)
                                break;
                            iAvailSessionCount += 1;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            spriteBatch.End();
        }
    }
}

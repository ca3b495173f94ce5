/*
 * Wraps the XNA networking API in static state so that a game can host, search for and join
 * sessions, including sessions it was invited to. Each Begin call returns an IAsyncResult. The
 * matching completion handler then receives that result inside OperationCompletedEventArgs and
 * calls the matching End method: SessionCreated for CreateSession, SessionsFound for FindSession,
 * FoundSessionJoined for JoinFoundSession and InvitedSessionJoined for JoinInvitedSession. The
 * handlers store the resulting session in the shared networkSession field and set its host
 * migration and join rules. They report progress by passing a GAMESTATE value to the lobby
 * callback, and failures as text to the error callback. Initialize stores the callbacks and
 * subscribes to invite acceptance, Update pumps the active session each frame,
 * UpdateSessionValidPlayerSlots lets the host resize its slots, and EndSession disposes the
 * session.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using LanveLio;


namespace NorroFenPlayLibrary
{
    /// <summary>
    /// Provides supports for networks connections and players
    /// </summary>
    public class SvNetworkSession
    {

        // Network
        public static SignedInGamer invitedGamer;
        /// <summary>
        /// Filled by InvitedSessionJoined and then copied into networkSession, so both fields refer
        /// to the same session after an invite join.
        /// </summary>
        public static NetworkSession invitedSession = null;
        /// <summary>
        /// The active session that every method here reads; null means no network game, which
        /// IsHost reports as being host and isNetwork reports as not networked.
        /// </summary>
        public static NetworkSession networkSession = null;
        /// <summary>
        /// Last type passed to CreateSession or FindSession; BeginCreate reads this field instead
        /// of the parameter.
        /// </summary>
        public static NetworkSessionType sessionType = NetworkSessionType.Local;
        /// <summary>
        /// Cast to GAMETYPE in SessionCreated to choose the host migration and join-in-progress
        /// rules, and used as the TYPE_OF_GAME filter when searching.
        /// </summary>
        public static short typeOfGame = (short)GAMETYPE.DEATHMATCH;
        /// <summary>
        /// EndSession resets this to false whenever a session is torn down.
        /// </summary>
        public static bool eventsDone = false;                                    // Valid thread2 events
        public static bool endGame = false;

        // Lobby causes passed to the lobby callback (numbered by GAMESTATE)
        public const int LOBBY_INIT = (int)GAMESTATE.LOAD_LOBBY_SCREEN;
        /// <summary>
        /// Same value that SessionCreated and FoundSessionJoined pass to the lobby callback when
        /// joinQuickMatch is set.
        /// </summary>
        public const int LOBBY_RETRY = (int)GAMESTATE.LOAD_QUICK_MATCH_INIT;
        public const int LOBBY_RETURN = (int)GAMESTATE.LOAD_LOBBY_RETURN;
        public const int LOBBY_HOST_CONGESTION = (int)GAMESTATE.LOAD_LOBBY_HOST_CONGESTION;

        // joinInProgress values beyond 0..3, and the quick match state that starts loading
        public const int JOIN_IN_PROGRESS_NULL = 0;
        public const int JOIN_AFTER_GAME_START = 3;                 // the menu sets 3 once a late joiner builds its world
        public const int JOIN_IN_PROGRESS_INTERRUPT_HOST_CONGESTION = 4;
        public const int JOIN_INTERRUPT_RECEIVE_WORLD_INFO = 5;
        public const int JOIN_QUICK_MATCH_IN_LOBBY_SCREEN = 20;

        // Session property slots
        public const int SessionPropertyMapId = (int)NetworkSessionIndexs.MAP_ID;
        public const int SessionPropertyTimeLimit = (int)NetworkSessionIndexs.TIME;
        public const int SessionPropertyKillLimit = (int)NetworkSessionIndexs.KILLS;
        /// <summary>
        /// The BOTS slot holds two values packed by CreateSession: bot count in the low bits and
        /// bot level shifted left by 8.
        /// </summary>
        public const int SessionPropertyGlobalData = (int)NetworkSessionIndexs.BOTS;
        public const int SessionPropertyMatchType = (int)NetworkSessionIndexs.TYPE_OF_GAME;
        public const int SessionPropertyGameStart = (int)NetworkSessionIndexs.STARTED;
        /// <summary>
        /// Refers to the same STARTED slot as SessionPropertyGameStart.
        /// </summary>
        public const int SESSIONPROPS_GAMEMODE = (int)NetworkSessionIndexs.STARTED;
        public const int GAMEMODE_NULL = 0;

        /// <summary>
        /// These default to 1 until CreateSession stores the requested limits;
        /// UpdateSessionValidPlayerSlots uses them as its baseline before subtracting local
        /// subscribers.
        /// </summary>
        static int maximumPlayers = 1;
        static int maximumPrivateSlots = 1;

        /// <summary>
        /// SessionCreated resets this to 0; the two join handlers set 1 when the joined session is
        /// already in the Playing state and 0 otherwise.
        /// </summary>
        public static int joinInProgress = JOIN_IN_PROGRESS_NULL;       // 0 = not in progress, 1=in progress , 2=join success, 3=join error
        /// <summary>
        /// Selects the quick match branch in SessionCreated and FoundSessionJoined, and adds the
        /// STARTED filter in FindSession.
        /// </summary>
        public static bool joinQuickMatch = false;
        public static int joinQuickMatchState = 0;
        public static AvailableNetworkSession joinQuickMatchBestAvailableSession = null;

        public static bool hostMigrateSuccess = false;

        /// <summary>
        /// Set to true in this class only when an invite join completes.
        /// </summary>
        public static bool IsLiveGame = false;                                    // true if this is a live game, not local game

        /// <summary>
        /// InvitedSessionJoined ignores completions until Initialize has set this to true.
        /// </summary>
        public static bool inviteIsValid = false;

        private static LoadLobbyCallbackEvent loadLobbyScreenEvent;                   // Called at an transition to a new screen
        private static ShowErrorMessagesCallbackEvent showErrorMessagesEvent;         // Called when error is to be displayed
        /// <summary>
        /// Receives the pending IAsyncResult when an accepted invite starts a join.
        /// </summary>
        private static ShowMessageInviteAccept showMessageInviteAccept;
        #region Available sessions

        /// <summary>
        /// The collection of sessions that were returned last time we tried to
        /// locate games on the network. This is the menu we on which we want to display.
        /// </summary>
        public static AvailableNetworkSessionCollection availableSessions = null;

        /// <summary>
        /// True if join session has an exception
        /// </summary>
        public static bool availableSessionsError;

        #endregion

        ///////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////

        #region Initialize

        /// <summary>
        /// Initialize the session lib
        /// </summary>
        public static void Initialize(ShowMessageInviteAccept showMessageInviteAccept,
            LoadLobbyCallbackEvent loadLobbyScreenEvent, 
            ShowErrorMessagesCallbackEvent showErrorMessagesEvent)
        {
            // CreateSession and JoinFoundSession later replace the lobby and error callbacks with
            // their own arguments, so the most recent caller's callbacks receive the reports.
            SvNetworkSession.loadLobbyScreenEvent = loadLobbyScreenEvent;
            SvNetworkSession.showErrorMessagesEvent = showErrorMessagesEvent;
            SvNetworkSession.showMessageInviteAccept = showMessageInviteAccept;

            // Each call to Initialize adds another subscription, so the handler runs once for
            // every call made.
            NetworkSession.InviteAccepted += new EventHandler<InviteAcceptedEventArgs>(NetworkSession_InviteAccepted);

            inviteIsValid = true;
        }

        /// <summary>
        /// Return true if local machine is host
        /// </summary>
        /// <returns></returns>
        public static bool IsHost()
        {
            // A null session counts as host, so local games follow the host code paths; any
            // exception while reading IsHost also falls through to true.
            try
            {
                if (networkSession == null)
                    // Local is valid host
                    return true;

                return networkSession.IsHost;
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Return true if this is a net work session
        /// </summary>
        /// <returns></returns>
        public static bool isNetwork()
        {
            try
            {
                // Only checks for an active session; it does not check whether this machine hosts
                // it.
                return networkSession!=null;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns true if we are in a network game and the local machine is the host.
        /// When not in a network game this call always returns false.
        /// </summary>
        public static bool IsNetworkHost()
        {
            // Unlike IsHost, both a missing session and an exception give false, so true means a
            // live network session hosted locally.
            try
            {
                if (networkSession == null)
                    return false;
                return networkSession.IsHost;
            }
            catch (Exception)
            {
            }
            return false;
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////


        #region Update

        /// <summary>
        /// Updates the state of the network session, moving the game
        /// on to the next frame and synchronizing between players.
        /// </summary>
        public static void Update(float elapsedTimeSeconds)
        {
            // Does nothing when no session exists; the elapsed time argument is not read.
            if (networkSession != null)
            {
                // Update the network session
                try
                {
                    // The XNA session must be updated every frame to send and receive data and to
                    // raise its events.
                    networkSession.Update();
                }
                catch (NetworkException nex)
                {
                    // A NetworkException ends the session, which disposes it and nulls
                    // networkSession, so later calls behave as in a local game.
                    System.Console.WriteLine("Network failed to update:  " + nex.ToString());

                    // Other exception types are swallowed and the session is kept.
                    EndSession();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////

        #region CreateSession


        /// <summary>
        /// Create a new network session
        /// </summary>
        public static IAsyncResult CreateSession(NetworkSessionType sessionType, short typeOfGame, 
            short mapIndexNumber, short botsCount, short botLevel, short timeLimit,
            short killLimit, 
            int maximumPlayers, int maximumPrivateSlots, 
            LoadLobbyCallbackEvent loadLobbyScreenEvent, ShowErrorMessagesCallbackEvent showErrorMessagesEvent)
        {
            // The hide level is replaced with the pacifist level before it is packed into the
            // advertised bots property.
            if (botLevel == NorroFenPlayer.BOT_LEVEL_HIDE)
                botLevel = NorroFenPlayer.BOT_LEVEL_PACIFIST;
 
                // The completion handler for this create reports through these callbacks.
                SvNetworkSession.loadLobbyScreenEvent = loadLobbyScreenEvent;          // Load next screen
                SvNetworkSession.showErrorMessagesEvent = showErrorMessagesEvent;      // If error then show it

                SvNetworkSession.sessionType = sessionType;
                SvNetworkSession.typeOfGame = typeOfGame;
                // Kept in static fields because SessionCreated uses them for the deathmatch
                // migration rule and UpdateSessionValidPlayerSlots uses them as slot baselines.
                SvNetworkSession.maximumPlayers = maximumPlayers;
                SvNetworkSession.maximumPrivateSlots = maximumPrivateSlots;

                // Create session proporties to advertise
                NetworkSessionProperties advProp = new NetworkSessionProperties
                {
                    [(int)NetworkSessionIndexs.MAP_ID] = mapIndexNumber,   // First property,  Map ID
                    [(int)NetworkSessionIndexs.TIME] = timeLimit,  // Second property
                    [(int)NetworkSessionIndexs.KILLS] = killLimit,  // Third property
                    [(int)NetworkSessionIndexs.JOIN_IN_PROGRESS] = 1,    // Taken player slots
                    [(int)NetworkSessionIndexs.MAX_PLAYERS] = maximumPlayers,
                    [(int)NetworkSessionIndexs.STARTED] = 0,
                    [(int)NetworkSessionIndexs.BOTS] = botsCount + (botLevel << 8),    // Need for bot support, bots count and bot level,
                    [(int)NetworkSessionIndexs.TYPE_OF_GAME] = typeOfGame
                };

                // The advertised bots value packs the bot count and level, e.g. 3 bots at level 2
                // gives 3 + (2 << 8) = 515; the count stays separable only while it is below 256.
                // JOIN_IN_PROGRESS starts at 1 for the host and STARTED at 0.
                IAsyncResult result ;
                try
                {
                    // Starts creation with one local gamer; the caller must later pass this result
                    // to SessionCreated inside OperationCompletedEventArgs.
                    result = NetworkSession.BeginCreate(
                        SvNetworkSession.sessionType,
                        1,                                           // max local gamers
                        SvNetworkSession.maximumPlayers,
                        SvNetworkSession.maximumPrivateSlots,        // private slots
                        advProp,
                        null, null);
                    return result;
                }
                catch (NetworkException ex)
                {
                    // Each failure is reported through the callback passed to this call, and the
                    // method then returns null so the caller can tell that no operation started.
                    if (showErrorMessagesEvent != null)
                        showErrorMessagesEvent("Failed creating the game session.");
                    System.Console.WriteLine("Failed to create session:  " + ex.Message);
                }
                catch (GamerPrivilegeException gex)
                {
                    if (showErrorMessagesEvent != null)
                        showErrorMessagesEvent("You do not have permission to create a game session.");
                    System.Console.WriteLine("Insufficient privilege to create session:  " + gex.Message);
                }
                catch( Exception )
                {
                    if (showErrorMessagesEvent != null)
                        showErrorMessagesEvent("Failed creating the game session.");
                }
                // Only reached after one of the catch blocks has run.
                return null;
        }

        /// <summary>
        /// Start a session load process when the returning
        /// network session has been created
        /// Event call
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void SessionCreated(Object sender, OperationCompletedEventArgs e)
        {
            try
            {
                // EndCreate completes the create started by CreateSession and throws if it failed;
                // the throw lands in the catch blocks below.
                networkSession = NetworkSession.EndCreate(e.AsyncResult);
                if (networkSession != null)
                {

                    // A freshly created session is never a late join.
                    SvNetworkSession.joinInProgress = JOIN_IN_PROGRESS_NULL;        // Join not in progress

                    // Quick match always allows host migration and late joining regardless of game
                    // type, and calls the lobby callback without a null check, so that callback
                    // must be set.
                    if (joinQuickMatch == true)
                    {
                        // Setup networkSession for Host migrate and joining support
                        networkSession.AllowHostMigration = true;
                        networkSession.AllowJoinInProgress = true;

                        // Host migrate for quick match
                        loadLobbyScreenEvent(
                            (int)GAMESTATE.LOAD_QUICK_MATCH_INIT);

                    }
                    else
                    {
                        // Game types other than the two listed keep the session's existing
                        // migration and join settings.
                        switch ((GAMETYPE)typeOfGame)
                        {
                            case GAMETYPE.DEATHMATCH:
                                // System link deathmatch disables host migration, as do sessions
                                // where all but one slot is private, e.g. 4 players with 3 private
                                // slots; other deathmatches allow migration.
                                if (networkSession.SessionType == NetworkSessionType.SystemLink)
                                {
                                    networkSession.AllowHostMigration = false;
                                }
                                else if (maximumPrivateSlots == (maximumPlayers - 1))
                                    networkSession.AllowHostMigration = false;
                                else
                                    networkSession.AllowHostMigration = true;
                                // Deathmatch always accepts players after the game has started.
                                networkSession.AllowJoinInProgress = true;
                                break;
                            case GAMETYPE.MISSION:
                                // Missions allow neither host migration nor late joining.
                                networkSession.AllowHostMigration = false;
                                networkSession.AllowJoinInProgress = false;
                                break;
                        }

                        // Load Lobbyscreen and show progress
                        if (loadLobbyScreenEvent != null)
                            loadLobbyScreenEvent(
                                (int)GAMESTATE.LOAD_LOBBY_SCREEN);
                    }
                }
            }
            catch (NetworkException ex)
            {
                // These messages mirror CreateSession, because creation errors can surface either
                // when the create starts or when it ends.
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("Failed creating the game session.");
                System.Console.WriteLine("Failed to create session:  " + ex.Message);
            }
            catch (GamerPrivilegeException gex)
            {
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("You do not have permission to create a game session. ");
                System.Console.WriteLine("Insufficient privilege to create session:  " + gex.Message);
            }
            catch (Exception)
            {
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("Failed creating the game session.");
            }
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////

        #region FindSession

        /// <summary>
        /// Search for a network session.
        /// </summary>
        public static IAsyncResult FindSession(NetworkSessionType sessionType, short typeOfGame)
        {
            // Save used type information
            SvNetworkSession.sessionType = sessionType;
            // Stored so later calls share the searched type; availableSessions is cleared next so
            // stale results are not shown while the new search runs.
            SvNetworkSession.typeOfGame = typeOfGame;

            // No sessionsObject
            availableSessions = null;

            // Find list of available sessions
            NetworkSessionProperties findProp = new NetworkSessionProperties();
            // In quick match mode, only sessions whose STARTED property equals 1 match.
            if (joinQuickMatch == true)
            {
                // Only search open public games
                findProp[(int)NetworkSessionIndexs.STARTED] = 1;
            }
            // Every search filters on game type, so only sessions advertising the same
            // TYPE_OF_GAME are returned.
            findProp[(int)NetworkSessionIndexs.TYPE_OF_GAME] = typeOfGame;

            try
            {
                // The returned result must reach SessionsFound, which calls EndFind on it.
                IAsyncResult result = NetworkSession.BeginFind(
                                                                sessionType,
                                                                1,      // max local gamers
                                                                findProp,
                                                                null, null);

                return result;
            }
            catch (NetworkException ex)
            {
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("Failed searching for the game session.");
                System.Console.WriteLine("Failed to search for session:  " + ex.Message);
            }
            catch (GamerPrivilegeException gex)
            {
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("You do not have permission to search for a game session.");
                System.Console.WriteLine("Insufficient privilege to search for session:  " + gex.Message);
            }
            catch (Exception)
            {
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("Failed searching for the game session.");
            }
            // Only reached after one of the catch blocks has run.
            return null;
        }

        /// <summary>
        /// Event routine
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void SessionsFound(object sender, OperationCompletedEventArgs e)
        {
            try
            {
                // EndFind must get the IAsyncResult returned by FindSession. On success the error
                // flag is cleared.
                availableSessions = NetworkSession.EndFind(e.AsyncResult);
                // The collection may be empty when no sessions match; that still counts as
                // success.
                availableSessionsError = false;

            }
            catch (NetworkException ex)
            {
                // On failure availableSessions stays null from FindSession and the error flag is
                // set, so a failed search can be told apart from one that is still pending.
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("Failed searching for the game session.");
                availableSessionsError = true;
                System.Console.WriteLine("Failed to search for session:  " + ex.Message);
            }
            catch (GamerPrivilegeException gex)
            {
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("You do not have permission to search for a game session. ");
                availableSessionsError = true;
                System.Console.WriteLine("Insufficient privilege to search for session:  " + gex.Message);
            }
            catch (Exception)
            {
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("Failed searching for the game session.");
                availableSessionsError = true;
            }
        }

        #endregion



        ///////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////

        #region JoinFoundSession


        /// <summary>
        /// Joins a session 
        /// </summary>
        public static IAsyncResult JoinFoundSession(AvailableNetworkSession availableSession, LoadLobbyCallbackEvent loadLobbyScreenEvent, ShowErrorMessagesCallbackEvent showErrorMessagesEvent)
        {
            // The completion handler FoundSessionJoined reports through these callbacks.
            SvNetworkSession.loadLobbyScreenEvent = loadLobbyScreenEvent;
            SvNetworkSession.showErrorMessagesEvent = showErrorMessagesEvent;

            try
            {
                // The result must later reach FoundSessionJoined so that EndJoin can complete the
                // join.
                return NetworkSession.BeginJoin(availableSession, null, null);
            }
            catch (NetworkException ex)
            {
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("Failed joining the game session.");
                System.Console.WriteLine("Failed to join session:  " + ex.Message);
            }
            catch (GamerPrivilegeException gex)
            {
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("You do not have permission to join a game session.");
                System.Console.WriteLine("Insufficient privilege to join session:  " + gex.Message);
            }
            catch (Exception)
            {
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("Failed joining the game session.");
            }
            // Only reached after one of the catch blocks has run.
            return null;
        }

        /// <summary>
        /// Completes a join started by JoinFoundSession; the session becomes the active one before
        /// any callback runs.
        /// </summary>
        public static void FoundSessionJoined(Object sender, OperationCompletedEventArgs e)
        {
            try
            {
                // EndJoin throws if the join failed, so the catch blocks below handle refused or
                // failed joins.
                networkSession = NetworkSession.EndJoin(e.AsyncResult);
                if (networkSession != null)
                {
                    // When no lobby callback is set, the session is still stored, but
                    // joinInProgress and the player list are not updated.
                    if (loadLobbyScreenEvent != null)
                    {
                        // 1 marks a late join into a match already in the Playing state; 0 means
                        // the match has not started yet.
                        joinInProgress = networkSession.SessionState == NetworkSessionState.Playing ? 1 : 0;
 
                        // Add all local players to gamer list
                        NorroFenPlayer.UpdatePlayerSessionJoined();

                        // Quick match goes to its own init state; other joins go to the found
                        // session lobby state.
                        if (joinQuickMatch == true)
                        {
                            // Host migrate for quick match
                            loadLobbyScreenEvent(
                                (int)GAMESTATE.LOAD_QUICK_MATCH_INIT);

                        }
                        else
                        {
                            loadLobbyScreenEvent(
                                (int)GAMESTATE.LOAD_LOBBY_FOUND_GAMESESSION);
                        }

                    }
                }
            }
            catch (NetworkException ex)
            {
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("Failed joining game session.");
                System.Console.WriteLine("Failed joining session:  " + ex.Message);
            }
            catch (GamerPrivilegeException gex)
            {
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("You do not have permission to join a game session.");
                System.Console.WriteLine("Insufficient privilege to join session:  " + gex.Message);
            }
            catch (Exception)
            {
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("Failed joining the game session.");
            }
        }

        #endregion


        ///////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////


        #region Invites

        /// <summary>
        /// Send an invite to a session.
        /// Called when pressed buttons to send invite to session
        /// </summary>
        public static bool InviteToSession(PlayerIndex player)
        {
            // The Guide cannot be shown while it is already visible, so in that case the method
            // returns false without sending anything.
            try
            {
                // Check that it's possible to send an invite
                if (!Guide.IsVisible)
                {
                    // Send an invite
                    Guide.ShowGameInvite(player, null);
                    // True only when the invite screen was actually shown; any exception gives
                    // false.
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Handles an accepted invite in one of three ways: trial mode refuses it, an invite to the
        /// current session is refused, and any other invite ends the current session and starts
        /// joining the new one.
        /// </summary>
        public static void NetworkSession_InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            // Trial mode keeps the accepting gamer in invitedGamer but does not join.
            if (Guide.IsTrialMode)
            {
                //  Cannot join multiplayer game on trial server.
                invitedGamer = e.Gamer;
                string errorMessage= "Need to unlock full version before you can accept this invite.";
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent(errorMessage);
            }
            else
            if (e.IsCurrentSession)
            {
                // No support for invite to self
                string errorMessage= "No support for invite to current active session.";
                // Invites to the session already in use are reported as unsupported, and nothing
                // changes.
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent(errorMessage);
            }
            else
            {
                // Join the invited session
                EndSession();

                // Start join
                IAsyncResult result = JoinInvitedSession();
                // Only a started join is handed to the accept callback; a null result has already
                // been reported by JoinInvitedSession.
                if (result!=null)
                    if (showMessageInviteAccept != null)
                        showMessageInviteAccept(result);
            }
        }

        /// <summary>
        /// Join an already created invite to session
        /// </summary>
        public static IAsyncResult JoinInvitedSession()
        {
            try
            {
                // Joins the session from the accepted invite with one local gamer; the result must
                // later reach InvitedSessionJoined.
                IAsyncResult result = NetworkSession.BeginJoinInvited(
                    1,      // max local gamers
                    null, null);
                return result;
            }
            catch (NetworkException)
            {
            }
            catch (GamerPrivilegeException)
            {
            }
            catch (Exception)
            {
            }

            // Every exception type ends here, producing a single generic message and clearing the
            // stored invited gamer.
            if (showErrorMessagesEvent != null)
                showErrorMessagesEvent("Failed joining the game session.");
            invitedGamer = null;
            return null;
        }
        /// <summary>
        /// Completes an invite join and makes the joined session the active one.
        /// </summary>
        public static void InvitedSessionJoined(Object sender, OperationCompletedEventArgs e)
        {
            try
            {
                // Completions arriving before Initialize are dropped without calling
                // EndJoinInvited.
                if (inviteIsValid == true)
                {
                    // EndJoinInvited throws on failure; a NetworkSessionJoinException carries the
                    // join error shown in the message below.
                    invitedSession = NetworkSession.EndJoinInvited(e.AsyncResult);
                    if (invitedSession != null)
                    {
                        if (loadLobbyScreenEvent != null)
                        {
                            // Same late-join rule as FoundSessionJoined: 1 when the match is
                            // already in the Playing state.
                            joinInProgress = invitedSession.SessionState == NetworkSessionState.Playing ? 1 : 0;

                            // Replaces the session that NetworkSession_InviteAccepted disposed
                            // through EndSession before starting this join.
                            networkSession = invitedSession;
                            // Invite joins are marked as live games here.
                            IsLiveGame = true;

                            // Update SvPlayerLib with the invited host player
                            SvPlayerStatus.SetFirstSignedInGamerIfMissing( invitedSession.LocalGamers[0].SignedInGamer );

                            // Add only first (host) player in session to gamer list
                            NorroFenPlayer.AddFirstPlayerToLobbyList(LanveLio.NorroFenLib.content);

                            // The invite path uses the same found session lobby state as an
                            // ordinary join.
                            loadLobbyScreenEvent(
                                (int)GAMESTATE.LOAD_LOBBY_FOUND_GAMESESSION);
                        }
                    }
                }
            }
            catch (NetworkSessionJoinException ex)
            {
                // Includes the join error name in the text, so the player sees why the join was
                // refused.
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("Failed joining the game session (" + ex.JoinError.ToString() + ").");
                System.Console.WriteLine("Failed to join session:  " + ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure shows the exception message directly.
                if (showErrorMessagesEvent != null)
                    showErrorMessagesEvent("Failed joining the session (" + ex.Message + ").");
                System.Console.WriteLine("Failed to join game session:  " + ex.Message);
            }
        }

        #endregion

        #region UpdateSessionValidPlayerSlots

        /// <summary>
        /// Update valid player slots:  Using taken local players slots at the Session host
        /// Must not be called from a receive event handler
        /// </summary>
        public static void UpdateSessionValidPlayerSlots(bool useLobbyList)
        {
            // Only the host changes slot counts; clients and local games return without changes.
            if (networkSession != null)
            {
                if (networkSession.IsHost)
                {
                    // Find number of local network taken gamers and subscribers
                    int localNetGamerCounter = 0;
                    int localSubscribersCounter = 0;

                    // Only one event thread must have access to this
                    List<NorroFenPlayer> list = useLobbyList ? NorroFenPlayer.playerLobbyList : NorroFenPlayer.playerList;
                    // Locks the chosen list itself, so other code that touches the same list must
                    // lock that object to be excluded.
                    lock (list)
                    {
                        foreach (NorroFenPlayer playerInfo in list)
                        {
                            // Players with a network gamer count as taken network slots; players
                            // without one count as subscribers only when parentId is 0 or more;
                            // any other player is counted in neither total.
                            if (playerInfo.networkGamer != null)
                            {
                                localNetGamerCounter++;
                            }
                            else
                            if (playerInfo.parentId >= 0)
                            {
                                localSubscribersCounter++;
                            }
                        }
                    }
                   
 
                    NetworkSessionProperties localSessionProperties = networkSession.SessionProperties;

                    // Example: maximum 8, private 3, two network gamers and one subscriber gives 3
                    // taken slots, 7 valid slots and 2 private slots.
                    int takenPlayerSlots = localNetGamerCounter + localSubscribersCounter;        // New player slots taken up
                    int wantedValidPlayerSlots = maximumPlayers - localSubscribersCounter;      // New maximum slots
                    int wantedPrivateGamerSlots = maximumPrivateSlots - localSubscribersCounter; // New maximum private slots

                    // The session never shrinks below two slots, even when subscribers use up the
                    // whole maximum.
                    if (wantedValidPlayerSlots < 2)
                        wantedValidPlayerSlots = 2;
                    // Private slots must stay below the maximum, e.g. maximum 4 with 4 private
                    // slots becomes 3 private slots; a negative result is then raised to 0.
                    if (wantedPrivateGamerSlots >= wantedValidPlayerSlots)
                        wantedPrivateGamerSlots = wantedValidPlayerSlots - 1;
                    if (wantedPrivateGamerSlots<0)
                        wantedPrivateGamerSlots=0;

                    // Changes are written only when the taken count or either slot count differs,
                    // so repeated calls with the same players change nothing.
                    if (localSessionProperties[(int)NetworkSessionIndexs.JOIN_IN_PROGRESS] != takenPlayerSlots ||
                        networkSession.PrivateGamerSlots != wantedPrivateGamerSlots ||
                        networkSession.MaxGamers != wantedValidPlayerSlots)
                    {

 
                        // The taken count is written outside the try block, so it stays updated
                        // even if the slot change below throws.
                        localSessionProperties[(int)NetworkSessionIndexs.JOIN_IN_PROGRESS] = takenPlayerSlots;        // Change session property

                        try
                        {
                            // Assure that it's not set to an illegal value
                            if (wantedValidPlayerSlots > networkSession.MaxGamers)   // Legal to set maxGamers :  6, privateslots : 3
                            {
                                // Wanted increase allowed player slot : 6
                                networkSession.MaxGamers = wantedValidPlayerSlots;
                                // Failures are swallowed, which can leave the MaxGamers change
                                // applied without the private slot change.
                                networkSession.PrivateGamerSlots = wantedPrivateGamerSlots;
                            }
                            else
                            {
                                // Illegal setting of MaxGamers
                                networkSession.PrivateGamerSlots = wantedPrivateGamerSlots;     //Allowed for max gamers
                                networkSession.MaxGamers = wantedValidPlayerSlots;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
        #endregion

        ///////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////
        #region EndSession

        /// <summary>
        /// End network session (Disconnect from network and free session resources)
        /// </summary>
        public static void EndSession()
        {
            // End lib's session connection
            if (networkSession != null)
            {
                // Disposing the session ends this machine's participation and releases it; the
                // reference is then cleared so IsHost returns true and isNetwork returns false
                // again.
                networkSession.Dispose();
                networkSession = null;
            }
            // Reset together with the session, so a new session starts without the old flag.
            eventsDone = false;
        }
        #endregion

    }



    /// <summary>
    /// Asynchronous event model eventargs class
    /// </summary>
    public class OperationCompletedEventArgs : EventArgs
    {
        // Indicates the status of the asynchronous event
        private IAsyncResult asyncResult;

        public IAsyncResult AsyncResult
        {
            get { return asyncResult; }
            set { asyncResult = value; }
        }

        /// <summary>
        /// Completion handlers pass AsyncResult to the matching End call, so it must be the result
        /// returned by the matching Begin call.
        /// </summary>
        public OperationCompletedEventArgs(IAsyncResult asyncResult)
        {
            this.asyncResult = asyncResult;
        }
    }   // OperationCompletedEventArgs
}

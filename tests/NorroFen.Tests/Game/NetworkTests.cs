using System;
using System.Reflection;
using LanveLio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using NorroFenPlayLibrary;
using Xunit;
using static NorroFen.Tests.Start.GameDriver;

namespace NorroFen.Tests.Start
{
    // Behind the trial gate: each test turns trial mode off itself (SignIn) and back on here.
    public class NetworkTests : IDisposable
    {
        public void Dispose() { Guide.SimulateTrialMode = true; }

        // A game run earlier in this process left its session behind, with its events marked done.
        public NetworkTests() { SvNetworkSession.EndSession(); }

        // The other machine: a session object of its own that reads and writes the game's packets.
        sealed class Peer : IDisposable
        {
            public NetworkSession session;
            public readonly PacketWriter writer = new PacketWriter();
            readonly PacketReader reader = new PacketReader();
            public readonly System.Collections.Generic.List<byte[]> received = new System.Collections.Generic.List<byte[]>();

            public static AvailableNetworkSessionCollection Find(NetworkSessionType type)
            {
                return NetworkSession.EndFind(NetworkSession.BeginFind(type, 1, null, null, null));
            }

            public static Peer Join(NetworkSessionType type)
            {
                return new Peer { session = NetworkSession.EndJoin(NetworkSession.BeginJoin(Find(type)[0], null, null)) };
            }

            // Hosts a deathmatch session with the properties SvNetworkSession.CreateSession advertises.
            public static Peer Host(NetworkSessionType type)
            {
                NetworkSessionProperties props = new NetworkSessionProperties { [0] = 0, [1] = 5, [2] = 30, [3] = 1, [4] = 8, [5] = 0, [6] = 2 + (1 << 8), [7] = 0 };
                Peer peer = new Peer { session = NetworkSession.EndCreate(NetworkSession.BeginCreate(type, 1, 8, 0, props, null, null)) };
                peer.session.AllowJoinInProgress = peer.session.AllowHostMigration = true;
                return peer;
            }

            public LocalNetworkGamer Me { get { return session.LocalGamers[0]; } }

            public void Update()
            {
                session.Update();
                while (Me.IsDataAvailable)
                {
                    NetworkGamer sender;
                    Me.ReceiveData(reader, out sender);
                    if (!sender.IsLocal) received.Add(((System.IO.MemoryStream)reader.BaseStream).ToArray());
                }
            }

            public bool Got(PACKETTYPES type) { return received.Exists(p => p[0] == (byte)type); }

            // The lobby packet NorroFenPlayer.SendPlayerLobbyPacket writes, for this gamer.
            public void SendLobby(NETWORKDATA change, PLAYERSTATE state)
            {
                writer.Write((byte)PACKETTYPES.PLAYER_LOBBY);
                writer.Write((byte)change);
                writer.Write((short)Me.Id);
                writer.Write((short)-1);
                writer.Write((byte)state);
                writer.Write((byte)Me.Gamertag.Length);
                writer.Write(Me.Gamertag.ToCharArray());
                new SvProfileData(Me.Gamertag, 0).SendToPacket(writer);
                Me.SendData(writer, SendDataOptions.ReliableInOrder);
            }

            // A player as NorroFenPlayer.WritePlayerUpdatePacket writes it (no full update).
            public void WritePlayer(short id, Vector3 pos, PLAYERSTATE state = PLAYERSTATE.IDLE)
            {
                writer.Write(id);
                writer.Write((byte)state);
                writer.Write(pos);
                writer.Write(Vector3.Zero);
                writer.Write(0f); writer.Write(0f);
                writer.Write(Vector2.Zero); writer.Write(Vector2.Zero);
                writer.Write(0f); writer.Write(0f); writer.Write(0f);
                writer.Write((byte)0);
            }

            public void Send(NetworkGamer to = null)
            {
                if (to == null) Me.SendData(writer, SendDataOptions.ReliableInOrder);
                else Me.SendData(writer, SendDataOptions.ReliableInOrder, to);
            }

            public void Dispose() { session.Dispose(); }
        }

        // Signs gamers in at these pads, in this order, from nobody; true = trial mode off.
        static void SignIn(params PlayerIndex[] pads)
        {
            Guide.SimulateTrialMode = false;
            FieldInfo list = typeof(Gamer).GetField("signedIn", BindingFlags.NonPublic | BindingFlags.Static);
            list.SetValue(null, Activator.CreateInstance(list.FieldType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { new SignedInGamer[0] }, null));
            foreach (PlayerIndex pad in pads)
                typeof(SignedInGamer).GetMethod("SignIn", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { pad, true });
        }

        static void RunWith(SvMainGame game, Peer peer, Func<bool> done)
        {
            GameDriver.RunUntil(game, () => { peer.Update(); return done(); }, 20);
        }

        // The other machine hosts as pad Two's gamer; this one then has pads Two and One signed in.
        static Peer HostElsewhere(NetworkSessionType type)
        {
            SignIn(PlayerIndex.Two);
            Peer peer = Peer.Host(type);
            SignIn(PlayerIndex.Two, PlayerIndex.One);
            return peer;
        }

        // DeathMatch (or Mission) > Xbox LIVE|Local Network > Create Game > these settings > Start: the session made.
        static NetworkSession CreateGame(SvMainGame game, bool live, Action settings = null, MenuId gameType = MenuId.DeathMatch)
        {
            SignIn(PlayerIndex.One, PlayerIndex.Two);
            GameDriver.SelectMenu(game, gameType);
            GameDriver.SelectMenu(game, live ? MenuId.XboxLIVENetwork : MenuId.LocalNetwork);
            GameDriver.SelectMenu(game, live ? MenuId.CreateGameLive : MenuId.CreateGameLink);
            settings?.Invoke();
            GameDriver.SelectMenu(game, live ? MenuId.StartGameLive : MenuId.StartGameLink);
            GameDriver.RunUntil(game, () => SvNetworkSession.networkSession != null, 5);
            return SvNetworkSession.networkSession;
        }

        // DeathMatch > Local Network > Join Game: the peer's session listed, Enter joins it, its lobby opens.
        static void JoinGameLink(SvMainGame game, Peer peer)
        {
            GameDriver.SelectMenu(game, MenuId.DeathMatch);
            GameDriver.SelectMenu(game, MenuId.LocalNetwork);
            GameDriver.SelectMenu(game, MenuId.JoinGameLink);
            GameDriver.RunUntil(game, () => SvNetworkSession.availableSessions != null, 5);
            Assert.Equal(peer.Me.Gamertag, Assert.Single(SvNetworkSession.availableSessions).HostGamertag);
            GameDriver.Press(game, Keys.Enter);
            RunWith(game, peer, () => peer.session.AllGamers.Count == 2 && SvNetworkSession.networkSession?.IsHost == false);
            GameDriver.Frames(game, 3);
            Assert.Equal(MenuId.Lobby, GameDriver.MenuPage.menuId);
            Assert.NotNull(SvNetworkSession.networkSession);
        }

        // DeathMatch > Xbox LIVE > Quick Match, then X in its lobby.
        static void QuickMatch(SvMainGame game)
        {
            GameDriver.SelectMenu(game, MenuId.DeathMatch);
            GameDriver.SelectMenu(game, MenuId.XboxLIVENetwork);
            GameDriver.SelectMenu(game, MenuId.QuickMatch);
            GameDriver.Press(game, Keys.X);
        }

        // A System Link game without bots that a peer joins and marks ready; X starts the loading,
        // which waits for the peer's world.
        static Peer LoadLinkGameWithPeer(SvMainGame game)
        {
            CreateGame(game, false, () => Setting(game, MenuId.BotsCount, Keys.Left, 7));
            Peer peer = Peer.Join(NetworkSessionType.SystemLink);
            RunWith(game, peer, () => NorroFenPlayer.playerLobbyList.Count == 2);
            peer.SendLobby(NETWORKDATA.ADD, PLAYERSTATE.LOBBY_READY);
            GameDriver.Press(game, Keys.X);
            RunWith(game, peer, () => peer.Got(PACKETTYPES.WORLD_CREATE_INFO));
            return peer;
        }

        // Create Game on Xbox LIVE with its settings; the lobby over the session: the host's invite
        // (Y) lets a gamer join, who is listed, gets the host's lobby players, marks ready and leaves.
        [Fact]
        public void CreateLiveGameOpensLobbyOverTheSessionThatInvitedGamersJoinAndLeave()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                NetworkSession host = CreateGame(game, true, () => { Setting(game, MenuId.PrivateSlots, Keys.Right, 1); Setting(game, MenuId.BotsCount, Keys.Right, 1); });
                Assert.Equal(MenuId.Lobby, GameDriver.MenuPage.menuId);
                Assert.Equal(NetworkSessionType.PlayerMatch, host.SessionType);
                Assert.Equal(NorroFenOptions.gameOptions.gameBotsCount, host.SessionProperties[6] & 255);
                Assert.Equal(1, host.PrivateGamerSlots);

                GameDriver.Press(game, Keys.Y);
                using (Peer peer = new Peer { session = NetworkSession.EndJoinInvited(NetworkSession.BeginJoinInvited(1, null, null)) })
                {
                    RunWith(game, peer, () => NorroFenPlayer.playerLobbyList.Count == 2 && peer.Got(PACKETTYPES.PLAYER_LOBBY));
                    NorroFenPlayer remote = NorroFenPlayer.playerLobbyList[1];
                    Assert.Equal(peer.Me.Gamertag, remote.playerName.ToString());
                    peer.SendLobby(NETWORKDATA.ADD, PLAYERSTATE.LOBBY_READY);
                    RunWith(game, peer, () => remote.IsReady);
                }
                GameDriver.Frames(game, 3);
                Assert.Single(NorroFenPlayer.playerLobbyList);
                Assert.Same(host, SvNetworkSession.networkSession);
            }
        }

        // A mission created on Xbox LIVE on Hard gives the session the level its world plays.
        [Fact]
        public void CreateLiveMissionGivesTheSessionItsLevel()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                NetworkSession host = CreateGame(game, true, () => Setting(game, MenuId.MissionLevel, Keys.Right, 2), MenuId.Mission);
                Assert.Equal(NorroFenPlayer.BOT_LEVEL_ENEMY_HARD, host.SessionProperties[SvNetworkSession.SessionPropertyGlobalData] >> 8);
            }
        }

        [Fact]
        public void JoinGameListsTheSessionsFoundAndJoinsTheChosenOneInItsLobby()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            using (Peer peer = HostElsewhere(NetworkSessionType.SystemLink))
                JoinGameLink(game, peer);
        }

        [Fact]
        public void AcceptedInviteJoinsTheInvitedSessionAndOpensItsLobby()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                using (Peer peer = HostElsewhere(NetworkSessionType.PlayerMatch))
                {
                    Guide.ShowGameInvite(PlayerIndex.Two, new Gamer[] { Gamer.SignedInGamers[PlayerIndex.One] });
                    RunWith(game, peer, () => GameDriver.MenuPage.menuId == MenuId.Lobby && peer.session.AllGamers.Count == 2);
                    Assert.Equal(2, NorroFenPlayer.playerLobbyList.Count);
                    Assert.False(SvNetworkSession.networkSession.IsHost);
                }
            }
        }

        // B while the network game loads stops the world worker and ends the session, for the peer too.
        [Fact]
        public void BWhileANetworkGameLoadsStopsTheWorldAndEndsTheSession()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            using (Peer peer = LoadLinkGameWithPeer(game))
            {
                Assert.Equal(MenuId.Lobby, GameDriver.MenuPage.menuId);
                GameDriver.Press(game, Keys.B);
                Assert.Null(SvNetworkSession.networkSession);
                Assert.Equal(MenuId.CreateGameLink, GameDriver.MenuPage.menuId);
                GameDriver.RunUntil(game, () => NorroFenWorld.gameState == WORLDSTATE.WAITFORCREATE, 60);
                Assert.Throws<NetworkException>(() => peer.session.Update());
            }
        }

        // The match on the host: the world is created and confirmed by the client, the start is
        // broadcast, updates flow both ways (the host player's shot too), the host decides item
        // picks and respawns, and the end of the match returns everybody to the lobby.
        [Fact]
        public void HostedMatchRunsWithAClientAndReturnsToTheLobby()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                using (Peer peer = LoadLinkGameWithPeer(game))
                {
                    NetworkSession host = SvNetworkSession.networkSession;
                    short id = peer.Me.Id;
                    Assert.Equal(NetworkSessionState.Playing, host.SessionState);
                    Assert.False(peer.Got(PACKETTYPES.WORLD_START_GAME));
                    peer.writer.Write((byte)PACKETTYPES.PLAYER_WORLD_CREATED);
                    peer.writer.Write((short)1);
                    peer.writer.Write(id);
                    peer.Send(peer.session.Host);
                    GameDriver.RunUntil(game, () => { peer.Update(); return peer.Got(PACKETTYPES.WORLD_START_GAME); }, 60);
                    RunWith(game, peer, () => peer.Got(PACKETTYPES.PLAYER_UPDATE));
                    NorroFenPlayer remote = NorroFenPlayer.GetPlayerFromListByPlayerId(id);
                    peer.writer.Write((byte)PACKETTYPES.PLAYER_UPDATE);
                    peer.writer.Write((byte)1);
                    peer.WritePlayer(id, new Vector3(10, 0, 10));
                    peer.Send();
                    RunWith(game, peer, () => remote.simulationState.playerPos == new Vector3(10, 0, 10));
                    GameDriver.Press(game, Keys.B);       // closes the menu the first spawn opens
                    GameDriver.Press(game, Keys.Down);    // input ends the hidden spawn, which holds fire
                    RunWith(game, peer, () => { Pad(Me, fire: 2); return peer.received.Exists(p => p[0] == (byte)PACKETTYPES.BULLET_UPDATE && BitConverter.ToInt16(p, 3) == (short)BULLETSTATE.SHOOT && BitConverter.ToInt16(p, 7) == Me.playerId); });

                    // The client drops an ammo box and picks it up: the host adds it, decides the
                    // pick and sends the item's change to all.
                    peer.writer.Write((byte)PACKETTYPES.ITEM_ADD);
                    peer.writer.Write((short)MODELITEM.AMMOBOX);
                    peer.writer.Write(id);
                    peer.writer.Write(new Vector3(10, 0, 10));
                    peer.writer.Write(0f);
                    peer.writer.Write((short)30);
                    peer.Send(peer.session.Host);
                    RunWith(game, peer, () => SvGemItem.gemItemList.Exists(i => i.gemItemState == GEMITEMSTATE.ACTIVE));
                    SvGemItem item = SvGemItem.gemItemList.Find(i => i.gemItemState == GEMITEMSTATE.ACTIVE);
                    peer.writer.Write((byte)PACKETTYPES.ITEM_PICK);
                    peer.writer.Write((byte)0);
                    peer.writer.Write(item.gemItemId);
                    peer.writer.Write(id);
                    peer.writer.Write((short)0); peer.writer.Write((byte)0); peer.writer.Write((short)0);
                    peer.Send(peer.session.Host);
                    peer.received.Clear();
                    RunWith(game, peer, () => item.gemItemState != GEMITEMSTATE.ACTIVE && peer.Got(PACKETTYPES.ITEM_UPDATE));
                    Assert.DoesNotContain(item, SvGemItem.gemItemList);

                    // The host's player kills the client's: the host sends where it respawns.
                    short killer = NorroFenPlayer.playerLobbyList.Find(p => p.playerType == PLAYERTYPE.LOCAL).playerId;
                    peer.writer.Write((byte)PACKETTYPES.BULLET_UPDATE);
                    peer.writer.Write((short)1);
                    peer.writer.Write((short)BULLETSTATE.KILLED);
                    peer.writer.Write((short)MODELITEM.NONE);
                    peer.writer.Write(killer); peer.writer.Write((byte)10); peer.writer.Write(id); peer.writer.Write((short)100);
                    peer.Send();
                    RunWith(game, peer, () => peer.received.Exists(p => p[0] == (byte)PACKETTYPES.PLAYER_RESPAWN && BitConverter.ToInt16(p, 1) == id));

                    NorroFenWorld.gameWorld.PlayerWinning(NorroFenPlayer.GetPlayerFromListByPlayerId(killer));
                    GameDriver.RunUntil(game, () => { peer.Update(); return host.SessionState == NetworkSessionState.Lobby && SvScreenManager.instance.currentScreen is SvMenuScreen && GameDriver.MenuPage.menuId == MenuId.Lobby; }, 60);
                    Assert.True(peer.Got(PACKETTYPES.PLAYER_GAMEOVER));
                }
            }
        }

        // Quick Match finds a running match and joins it in progress: the host's world info builds
        // the world, the client confirms it and starts on the host's start packet; when the host
        // leaves, the client takes over as host.
        [Fact]
        public void QuickMatchJoinsARunningMatchInProgressAndTakesOverWhenTheHostLeaves()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                Peer peer = HostElsewhere(NetworkSessionType.PlayerMatch);
                peer.session.SessionProperties[5] = 1;
                peer.session.StartGame();
                QuickMatch(game);
                RunWith(game, peer, () => peer.session.AllGamers.Count == 2 && SvNetworkSession.joinQuickMatchState == SvNetworkSession.JOIN_QUICK_MATCH_IN_LOBBY_SCREEN);
                Assert.Equal(1, SvNetworkSession.joinInProgress);
                NetworkGamer client = peer.session.RemoteGamers[0];
                NorroFenWorld world = NorroFenWorld.gameWorld;
                peer.writer.Write((byte)PACKETTYPES.WORLD_CREATE_INFO);
                peer.writer.Write((short)GAMETYPE.DEATHMATCH);
                peer.writer.Write(world.mapIndexNumber);
                peer.writer.Write((string)GameDriver.Field(world, "mapFileName"));
                peer.writer.Write((string)GameDriver.Field(world, "worldBkgMusic"));
                peer.writer.Write(0L);
                peer.writer.Write((short)0);
                peer.writer.Write((short)5);
                peer.writer.Write(300f);
                peer.writer.Write((short)30);
                peer.Send(client);
                GameDriver.RunUntil(game, () => { peer.Update(); return peer.Got(PACKETTYPES.PLAYER_WORLD_CREATED); }, 60);

                peer.writer.Write((byte)PACKETTYPES.WORLD_START_GAME);
                peer.writer.Write(0);
                for (int i = 0; i < 11; i++) peer.writer.Write((short)0);
                peer.writer.Write((byte)0);
                peer.writer.Write("");
                peer.writer.Write((byte)2);
                foreach (NetworkGamer gamer in peer.session.AllGamers)
                {
                    peer.WritePlayer(gamer.Id, new Vector3(gamer.Id, 0, 5), PLAYERSTATE.DEAD);
                    peer.writer.Write((byte)0);
                    peer.writer.Write((byte)0);
                    peer.writer.Write((byte)0);
                }
                peer.Send();
                RunWith(game, peer, () => NorroFenWorld.gameState == WORLDSTATE.RUNNING && peer.Got(PACKETTYPES.PLAYER_UPDATE));
                Assert.Equal(SvNetworkSession.JOIN_IN_PROGRESS_NULL, SvNetworkSession.joinInProgress);
                Assert.False(world.isHost);

                peer.Dispose();
                GameDriver.RunUntil(game, () => world.isHost, 10);
                Assert.True(SvNetworkSession.networkSession.IsHost);
                Assert.Equal(WORLDSTATE.RUNNING, NorroFenWorld.gameState);
            }
        }

        // Quick Match that finds no session hosts its own deathmatch (8 bots at level 2, 5 min,
        // 30 kills, migration and join in progress on) and starts loading it.
        [Fact]
        public void QuickMatchWithNoSessionFoundHostsItsOwnMatchAndStartsIt()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                SignIn(PlayerIndex.One);
                QuickMatch(game);
                GameDriver.RunUntil(game, () => SvNetworkSession.networkSession?.SessionState == NetworkSessionState.Playing, 20);
                NetworkSession host = SvNetworkSession.networkSession;
                Assert.True(host.IsHost && host.AllowHostMigration && host.AllowJoinInProgress);
                Assert.Equal(NetworkSessionType.PlayerMatch, host.SessionType);
                Assert.Equal(new int?[] { 5, 30, 8 + (2 << 8), (int)GAMETYPE.DEATHMATCH }, new[] { host.SessionProperties[1], host.SessionProperties[2], host.SessionProperties[6], host.SessionProperties[7] });
            }
        }

        // Join Game on a session listed as running joins it in progress, in its lobby.
        [Fact]
        public void JoinGameOnARunningMatchJoinsItInProgress()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            using (Peer peer = HostElsewhere(NetworkSessionType.SystemLink))
            {
                peer.session.StartGame();
                JoinGameLink(game, peer);
                Assert.Equal(1, SvNetworkSession.joinInProgress);
            }
        }

        [Fact]
        public void TrialModeKeepsBothNetworkMenusClosed()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                Guide.ShowSignIn(1, true);
                foreach (MenuId network in new[] { MenuId.XboxLIVENetwork, MenuId.LocalNetwork })
                {
                    GameDriver.SelectMenu(game, MenuId.DeathMatch);
                    GameDriver.SelectMenu(game, network);
                    Assert.Equal(MenuId.Empty, GameDriver.MenuPage.menuId);
                    Assert.Equal(MenuId.UnlockFullGame, GameDriver.MenuPage.focusMenuId);
                }
                Assert.Null(SvNetworkSession.networkSession);
            }
        }
    }
}

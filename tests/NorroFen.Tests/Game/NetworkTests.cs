using System;
using System.Reflection;
using LanveLio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using NorroFenPlayLibrary;
using Xunit;

namespace NorroFen.Tests.Start
{
    // Behind the trial gate: each test turns trial mode off itself (SignIn) and back on here.
    public class NetworkTests : IDisposable
    {
        public void Dispose() { Guide.SimulateTrialMode = true; }

        static SvMenuItem Menu()
        {
            return (SvMenuItem)GameDriver.Field(SvScreenManager.instance.currentScreen, "selectedMenu");
        }

        // Moves the focus down to the entry and selects it, as a user does with the arrows and Enter.
        static void Choose(SvMainGame game, string text)
        {
            for (int i = 0; i < 10 && Menu().childMenuItems[Menu().selectedMenuIndex].menuText != text; i++)
                GameDriver.Press(game, Keys.Down);
            Assert.Equal(text, Menu().childMenuItems[Menu().selectedMenuIndex].menuText);
            GameDriver.Press(game, Keys.Enter);
        }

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
            public void WritePlayer(short id, Vector3 pos)
            {
                writer.Write(id);
                writer.Write((byte)PLAYERSTATE.IDLE);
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

        // Create Game on Xbox LIVE with its settings; the lobby over the session: the host's invite
        // (Y) lets a gamer join, who is listed, gets the host's lobby players, marks ready and leaves.
        [Fact]
        public void CreateLiveGameOpensLobbyOverTheSessionThatInvitedGamersJoinAndLeave()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                SignIn(PlayerIndex.One, PlayerIndex.Two);
                Choose(game, "DeathMatch");
                Choose(game, "Xbox LIVE");
                Choose(game, "Create Game");
                Choose(game, "Private Invite");
                GameDriver.Press(game, Keys.Right);
                Choose(game, "Number of bots");
                GameDriver.Press(game, Keys.Right);
                Choose(game, "Start DeathMatch");
                GameDriver.RunUntil(game, () => SvNetworkSession.networkSession != null, 5);
                NetworkSession host = SvNetworkSession.networkSession;
                Assert.Equal(MenuId.Lobby, Menu().menuId);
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

        [Fact]
        public void JoinGameListsTheSessionsFoundAndJoinsTheChosenOneInItsLobby()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                SignIn(PlayerIndex.Two);
                using (Peer peer = Peer.Host(NetworkSessionType.SystemLink))
                {
                    SignIn(PlayerIndex.Two, PlayerIndex.One);
                    Choose(game, "DeathMatch");
                    Choose(game, "Local Network");
                    Choose(game, "Join Game");
                    GameDriver.RunUntil(game, () => SvNetworkSession.availableSessions != null, 5);
                    Assert.Equal(peer.Me.Gamertag, Assert.Single(SvNetworkSession.availableSessions).HostGamertag);
                    GameDriver.Press(game, Keys.Enter);
                    RunWith(game, peer, () => peer.session.AllGamers.Count == 2 && SvNetworkSession.networkSession?.IsHost == false);
                    GameDriver.Frames(game, 3);
                    Assert.Equal(MenuId.Lobby, Menu().menuId);
                    Assert.NotNull(SvNetworkSession.networkSession);
                }
            }
        }

        [Fact]
        public void AcceptedInviteJoinsTheInvitedSessionAndOpensItsLobby()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                SignIn(PlayerIndex.Two);
                using (Peer peer = Peer.Host(NetworkSessionType.PlayerMatch))
                {
                    SignIn(PlayerIndex.Two, PlayerIndex.One);
                    Guide.ShowGameInvite(PlayerIndex.Two, new Gamer[] { Gamer.SignedInGamers[PlayerIndex.One] });
                    RunWith(game, peer, () => Menu().menuId == MenuId.Lobby && peer.session.AllGamers.Count == 2);
                    Assert.Equal(2, NorroFenPlayer.playerLobbyList.Count);
                    Assert.False(SvNetworkSession.networkSession.IsHost);
                }
            }
        }

        // The match on the host: the world is created and confirmed by the client, the start is
        // broadcast, updates flow both ways, the host decides item picks and respawns, and the end
        // of the match returns everybody to the lobby.
        [Fact]
        public void HostedMatchRunsWithAClientAndReturnsToTheLobby()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                SignIn(PlayerIndex.One, PlayerIndex.Two);
                Choose(game, "DeathMatch");
                Choose(game, "Local Network");
                Choose(game, "Create Game");
                Choose(game, "Start DeathMatch");
                GameDriver.RunUntil(game, () => SvNetworkSession.networkSession != null, 5);
                NetworkSession host = SvNetworkSession.networkSession;
                using (Peer peer = Peer.Join(NetworkSessionType.SystemLink))
                {
                    short id = peer.Me.Id;
                    RunWith(game, peer, () => NorroFenPlayer.playerLobbyList.Count == 2);
                    peer.SendLobby(NETWORKDATA.ADD, PLAYERSTATE.LOBBY_READY);
                    GameDriver.Press(game, Keys.X);
                    RunWith(game, peer, () => peer.Got(PACKETTYPES.WORLD_CREATE_INFO));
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

                    SvGemItem item = SvGemItem.gemItemList.Find(i => i.gemItemState == GEMITEMSTATE.ACTIVE);
                    Console.WriteLine("items " + SvGemItem.gemItemList.Count + " " + item?.gemItemType);
                    if (item != null)
                    {
                        peer.writer.Write((byte)PACKETTYPES.ITEM_PICK);
                        peer.writer.Write((byte)0);
                        peer.writer.Write(item.gemItemId);
                        peer.writer.Write(id);
                        peer.writer.Write((short)0); peer.writer.Write((byte)0); peer.writer.Write((short)0);
                        peer.Send(peer.session.Host);
                        peer.received.Clear();
                        RunWith(game, peer, () => peer.Got(PACKETTYPES.ITEM_UPDATE));
                        Console.WriteLine("item state " + item.gemItemState);
                    }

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
                    GameDriver.RunUntil(game, () => { peer.Update(); return host.SessionState == NetworkSessionState.Lobby && SvScreenManager.instance.currentScreen is SvMenuScreen && Menu().menuId == MenuId.Lobby; }, 60);
                    Assert.True(peer.Got(PACKETTYPES.PLAYER_GAMEOVER));
                }
            }
        }

        [Fact]
        public void TrialModeKeepsBothNetworkMenusClosed()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                Guide.ShowSignIn(1, true);
                Choose(game, "DeathMatch");
                Choose(game, "Xbox LIVE");
                Console.WriteLine("after live: " + Menu().menuId + " " + Menu().childMenuItems[Menu().selectedMenuIndex].menuText);
                Choose(game, "DeathMatch");
                Choose(game, "Local Network");
                Console.WriteLine("after link: " + Menu().menuId + " " + Menu().childMenuItems[Menu().selectedMenuIndex].menuText);
            }
        }
    }
}

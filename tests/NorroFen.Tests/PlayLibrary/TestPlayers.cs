using System.Runtime.CompilerServices;
using System.Text;
using LanveLio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using NorroFenPlayLibrary;
using Xunit;

namespace NorroFen.Tests.PlayLibrary
{
    [CollectionDefinition("PlayLibrary statics", DisableParallelization = true)]
    public class PlayLibraryStaticsCollection { }

    /// <summary>
    /// Players without their models (the constructor loads the character from content), and a content
    /// manager that finds nothing, for the library code that only stores what it loads.
    /// </summary>
    static class TestPlayers
    {
        public static NorroFenPlayer Make(PLAYERTYPE type, short id)
        {
            NorroFenPlayer player = (NorroFenPlayer)RuntimeHelpers.GetUninitializedObject(typeof(NorroFenPlayer));
            player.collision = (NorroFenCollisionObject)RuntimeHelpers.GetUninitializedObject(typeof(NorroFenCollisionObject));
            player.playerType = type;
            player.playerId = id;
            player.playerName = new StringBuilder("Player" + id);
            player.playerState = PLAYERSTATE.IDLE;
            player.playerHP = player.playerMaxHP = 100;
            return player;
        }
    }

    class NoContent : ContentManager
    {
        public NoContent() : base(new GameServiceContainer()) { }

        public override T Load<T>(string assetName) { return default(T); }
    }
}

/*
 * Fills the static high-score list, sorts it, sends it through a network packet and reads it back
 * into the emptied list. It checks both the order and a field that survives the trip.
 */
using Microsoft.Xna.Framework.Net;
using NorroFenPlayLibrary;
using Xunit;

namespace NorroFen.Tests.PlayLibrary
{
    [Collection("PlayLibrary statics")]
    public class HighScoreTests
    {
        [Fact]
        public void ListOrdersByKillsThenFewestDeathsThenLowestRankAndTravelsToTheClients()
        {
            SvHighScoreList.ClearPlayerToHighScoreList();
            SvHighScoreList.AddPlayerToHighScoreList(1, 0, "Few kills", 900, 2, 0);
            SvHighScoreList.AddPlayerToHighScoreList(2, 0, "Many deaths", 300, 5, 4);
            // This entry ties "Best" on kills (5) and deaths (1) and differs only in the rank
            // argument (3 against 0), so only the rank tie-break separates them.
            SvHighScoreList.AddPlayerToHighScoreList(4, 3, "Best's tie of a higher rank", 300, 5, 1);
            SvHighScoreList.AddPlayerToHighScoreList(3, 0, "Best", 300, 5, 1);
            SvHighScoreList.SortHighScoreList();

            PacketWriter writer = new PacketWriter();
            SvHighScoreList.WriteHighScoreList(writer);
            // Clearing before the read shows that the result comes from the packet alone.
            SvHighScoreList.ClearPlayerToHighScoreList();
            PacketReader reader = new PacketReader();
            // Flush, rewind, then copy, so the reader starts at the first byte written.
            writer.Flush();
            writer.BaseStream.Position = 0;
            writer.BaseStream.CopyTo(reader.BaseStream);
            reader.BaseStream.Position = 0;

            Assert.Equal(3, SvHighScoreList.ReadHighScoreList(reader));    // the winner's id
            Assert.Equal(new[] { "Best", "Best's tie of a higher rank", "Many deaths", "Few kills" },
                SvHighScoreList.highScoreList.ConvertAll(entry => entry.playerName).ToArray());
            Assert.Equal(5, SvHighScoreList.highScoreList[2].playerKills);
        }
    }
}

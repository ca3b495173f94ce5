/*
 * Round-trips bytes through the file store using a temporary store folder. A save work and a load
 * work for the same name are queued one after the other, and the test polls the load work's done
 * flag under a lock on the work object until it is set or five seconds pass. The loaded stream
 * must hold exactly the saved bytes, rewound to the start, and the save callback must have run.
 */
using System.IO;
using System.Threading;
using LanveLio;
using Xunit;

namespace NorroFen.Tests.LanveLio
{
    /// <summary>
    /// Joining this collection keeps the test from running beside the map tests while it swaps the
    /// static store folder.
    /// </summary>
    [Collection("LanveLio map")]
    public class FileStoreTests
    {
        [Fact]
        public void SavedFileLoadsBackUnchanged()
        {
            string userFolder = NorroFenFileStore.storeFolder;
            NorroFenFileStore.storeFolder = Path.Combine(Path.GetTempPath(), "norrofen-store-" + Path.GetRandomFileName());
            byte[] data = { 100, 0, 0, 0, 7, 8, 9, 0, 0, 0, 0 };
            bool saved = false;
            SvFileStoreWork save = new SvFileStoreWork(STORAGE_WORK.SAVE, "GameOptions", new MemoryStream(), () => saved = true);
            save.memoryStream.Write(data, 0, data.Length);
            SvFileStoreWork load = new SvFileStoreWork(STORAGE_WORK.LOAD, "GameOptions", new MemoryStream(), null);

            Assert.True(NorroFenFileStore.StartStreamWorkToFile(save, false));
            Assert.True(NorroFenFileStore.StartStreamWorkToFile(load, false));
            SpinWait.SpinUntil(() => { lock (load) return load.workDone; }, 5000);

            lock (load)
            {
                Assert.True(load.workDone);
                // Position 0 shows that the stream is handed back ready to be read from the start.
                Assert.Equal(0, load.memoryStream.Position);
                Assert.Equal(data, load.memoryStream.ToArray());
            }
            Assert.True(saved);
            Assert.True(File.Exists(Path.Combine(NorroFenFileStore.storeFolder, "GameOptions")));
            Directory.Delete(NorroFenFileStore.storeFolder, true);
            NorroFenFileStore.storeFolder = userFolder;
        }
    }
}

using System.IO;
using System.Threading;
using LanveLio;
using NorroFenPlayLibrary;
using Xunit;

namespace NorroFen.Tests.Start
{
    public class SettingsTests
    {
        static NorroFenOptions SaveAndLoad(int? margin)
        {
            if (margin.HasValue)
            {
                NorroFenOptions options = new NorroFenOptions(0);
                options.titleSafeAreaX = margin.Value;
                NorroFenOptions.SaveGameOptionsToFile(options, null);
            }
            SvFileStoreWork load = NorroFenOptions.StartLoadGameOptionsFromFile();
            SpinWait.SpinUntil(() => { lock (load) return load.workDone; }, 5000);
            return NorroFenOptions.LoadGameOptionsFromStreamWork(load, 128);
        }

        // The menu loads the options with the widest margin its Screen Area page allows (128 at
        // 1280 wide): a saved margin up to it is kept; none, or one past it, is the negated widest
        // margin, which opens the page at the next start.
        [Fact]
        public void SavedScreenMarginIsKeptUpToTheWidestAndOtherwiseAskedFor()
        {
            string userFolder = NorroFenFileStore.storeFolder;
            NorroFenFileStore.storeFolder = Path.Combine(Path.GetTempPath(), "norrofen-settings-" + Path.GetRandomFileName());
            try
            {
                Assert.Equal(-128, SaveAndLoad(null).titleSafeAreaX);
                Assert.Equal(100, SaveAndLoad(100).titleSafeAreaX);
                Assert.Equal(-128, SaveAndLoad(129).titleSafeAreaX);
            }
            finally
            {
                if (Directory.Exists(NorroFenFileStore.storeFolder))
                    Directory.Delete(NorroFenFileStore.storeFolder, true);
                NorroFenFileStore.storeFolder = userFolder;
            }
        }
    }
}

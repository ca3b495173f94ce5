using System;
using System.IO;
using System.Threading.Tasks;

namespace LanveLio
{
    /// <summary>
    /// Loads and saves named files in the background, one work item after another in the order
    /// they were started, so a load never overtakes an earlier save of the same file.
    /// </summary>
    public static class NorroFenFileStore
    {
        /// <summary>
        /// The "GameOptions" and "PlayerProfiles" loads started at game start.
        /// </summary>
        public static SvFileStoreWork fileStoreWorkOptions;
        public static SvFileStoreWork fileStorePlayerProfiles;

        /// <summary>
        /// The per-user folder of the files; work started after a change uses the new folder.
        /// </summary>
        public static string storeFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "NorroFen");

        private static readonly object lockQueue = new object();
        private static Task lastWork = Task.CompletedTask;

        /// <summary>
        /// Queues a READ or WRITE and returns at once (or after it is done when waitForCompletion
        /// is set). Returns false for any other kind of work.
        /// </summary>
        public static bool StartStreamWorkToFile(SvFileStoreWork work, bool waitForCompletion)
        {
            if (work.work != STORAGE_WORK.READ && work.work != STORAGE_WORK.WRITE)
                return false;
            string folder = storeFolder;
            Task task;
            lock (lockQueue)
            {
                task = lastWork = lastWork.ContinueWith(previous => DoWork(work, folder), TaskScheduler.Default);
            }
            if (waitForCompletion)
                task.Wait();
            return true;
        }

        private static void DoWork(SvFileStoreWork work, string folder)
        {
            string path = Path.Combine(folder, work.fileName);
            lock (work)
            {
                try
                {
                    if (work.work == STORAGE_WORK.WRITE)
                    {
                        // Written beside the file and then moved over it, so a crash never
                        // leaves half a file.
                        Directory.CreateDirectory(folder);
                        File.WriteAllBytes(path + ".tmp", work.memoryStream.ToArray());
                        File.Move(path + ".tmp", path, true);
                    }
                    else
                    {
                        work.memoryStream.SetLength(0);
                        if (File.Exists(path))
                        {
                            byte[] data = File.ReadAllBytes(path);
                            work.memoryStream.Write(data, 0, data.Length);
                        }
                        work.memoryStream.Position = 0;
                    }
                }
                catch (Exception)
                {
                    // A load that fails leaves the stream empty, and the readers fall back to
                    // their defaults; a save that fails keeps the old file.
                }
                work.workDone = true;
            }
            if (work.work == STORAGE_WORK.WRITE && work.fileSaveEvent != null)
            {
                work.fileSaveEvent();
            }
        }
    }
}

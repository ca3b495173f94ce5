using System.IO;

namespace LanveLio
{
    /// <summary>
    /// One queued load or save of a named file. A save carries the bytes to write in
    /// memoryStream; a load fills memoryStream from the file (empty when there is none) and
    /// rewinds it. The store sets workDone while holding the lock on this object, so a reader
    /// that locks it sees either no data or all of it.
    /// </summary>
    public class SvFileStoreWork
    {
        public STORAGE_WORK work;
        public string fileName;
        public MemoryStream memoryStream;
        /// <summary>
        /// Called once a save has finished; may be null.
        /// </summary>
        public FileSaving_Delegate fileSaveEvent;
        public bool workDone;

        public SvFileStoreWork(STORAGE_WORK work, string fileName, MemoryStream memoryStream, FileSaving_Delegate fileSaveEvent)
        {
            this.work = work;
            this.fileName = fileName;
            this.memoryStream = memoryStream;
            this.fileSaveEvent = fileSaveEvent;
        }
    }
}

using System.IO;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace ContentPipeline
{
    /// <summary>
    /// Imports a file as raw bytes (the maps, loaded with Content.Load&lt;byte[]&gt;).
    /// </summary>
    [ContentImporter(".bin", DisplayName = "Raw Bytes Importer", DefaultProcessor = "PassThroughProcessor")]
    public class ByteArrayImporter : ContentImporter<byte[]>
    {
        public override byte[] Import(string filename, ContentImporterContext context)
        {
            return File.ReadAllBytes(filename);
        }
    }
}

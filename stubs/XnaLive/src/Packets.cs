// Stand-in for XNA 4.0 Microsoft.Xna.Framework.Net PacketWriter, PacketReader and SendDataOptions.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }

        public int Length { get { return (int)BaseStream.Length; } }

        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        /// <summary>
        /// Only Vector2 and Vector3 are added here; XNA's PacketWriter also writes Vector4, Matrix,
        /// Quaternion and Color.
        /// </summary>
        public void Write(Vector2 value) { Write(value.X); Write(value.Y); }

        public void Write(Vector3 value) { Write(value.X); Write(value.Y); Write(value.Z); }

        // Takes the written bytes and leaves the writer empty, as SendData does.
        internal byte[] TakeData()
        {
            Flush();
            byte[] data = ((MemoryStream)BaseStream).ToArray();
            BaseStream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream()) { }

        public Vector2 ReadVector2() { return new Vector2(ReadSingle(), ReadSingle()); }

        public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }

        internal void Fill(byte[] data)
        {
            BaseStream.SetLength(0);
            BaseStream.Write(data, 0, data.Length);
            BaseStream.Position = 0;
        }
    }

    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = 3,
    }
}

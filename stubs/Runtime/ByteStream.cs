// Stand-in for the IPC runtime Ixvera.Proglibs.Ipc2 that src/ imports: a message buffer.
using System.IO;

namespace Ixvera.Proglibs.Ipc2 {
    /// <summary>A writer and a reader over one fixed-size buffer.</summary>
    public class ByteStream {
        private readonly MemoryStream mStream;

        internal ByteStream(byte[] buffer) {
            mStream = new MemoryStream(buffer, 0, buffer.Length, true, true);
            Writer = new BinaryWriter(mStream);
            Reader = new BinaryReader(mStream);
        }

        public BinaryWriter Writer { get; }
        public BinaryReader Reader { get; }

        /// <summary>The bytes written so far.</summary>
        internal byte[] Written() => mStream.GetBuffer()[..(int)mStream.Position];

        internal void Dispose() => mStream.Dispose();
    }
}

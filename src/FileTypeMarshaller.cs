/*
 * Sends a FileType as a 4-byte int and casts it back on receipt, so SizeOf is always 4. Ints
 * outside the enum decode without error.
 */
using System.IO;

using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Filemanageri {
    /// <summary>internal "invisible" class</summary>
    public static class FileTypeMarshaller {
        public static int SizeOf(FileType value) => 4;

        public static void Encode(BinaryWriter toSend, FileType value, ConnectionHandler ch) => toSend.Write((int)value);

        public static FileType Decode(BinaryReader data, ConnectionHandler ch) => (FileType)data.ReadInt32();
    }
}

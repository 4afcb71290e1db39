/*
 * Sends an OpenMode as a 4-byte int and casts it back, so SizeOf is fixed at 4; for example, Read
 * travels as 1.
 */
using System.IO;

using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Filemanageri {
    /// <summary>internal "invisible" class</summary>
    public static class OpenModeMarshaller {
        public static int SizeOf(OpenMode value) => 4;

        public static void Encode(BinaryWriter toSend, OpenMode value, ConnectionHandler ch) => toSend.Write((int)value);

        public static OpenMode Decode(BinaryReader data, ConnectionHandler ch) => (OpenMode)data.ReadInt32();
    }
}

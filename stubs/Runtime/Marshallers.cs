// Stand-in for the IPC runtime Ixvera.Proglibs.Ipc2 that src/ imports: encodings of plain values.
using System.IO;
using System.Text;

namespace Ixvera.Proglibs.Ipc2 {
    public static class IntMarshaller {
        public const int SIZE = 4;
        public static int SizeOf(int value) => SIZE;
        public static void Encode(BinaryWriter toSend, int value, ConnectionHandler ch) => toSend.Write(value);
        public static int Decode(BinaryReader data, ConnectionHandler ch) => data.ReadInt32();
    }

    public static class ByteMarshaller {
        public const int SIZE = 1;
        public static int SizeOf(byte value) => SIZE;
        public static void Encode(BinaryWriter toSend, byte value, ConnectionHandler ch) => toSend.Write(value);
        public static byte Decode(BinaryReader data, ConnectionHandler ch) => data.ReadByte();
    }

    public static class BoolMarshaller {
        public static int SizeOf(bool value) => 1;
        public static void Encode(BinaryWriter toSend, bool value, ConnectionHandler ch) => toSend.Write(value);
        public static bool Decode(BinaryReader data, ConnectionHandler ch) => data.ReadBoolean();
    }

    public static class DoubleMarshaller {
        public static int SizeOf(double value) => 8;
        public static void Encode(BinaryWriter toSend, double value, ConnectionHandler ch) => toSend.Write(value);
        public static double Decode(BinaryReader data, ConnectionHandler ch) => data.ReadDouble();
    }

    /// <summary>A four-byte length, -1 for null, then the UTF-8 bytes.</summary>
    public static class StringMarshaller {
        public static int SizeOf(string value) => 4 + (value == null ? 0 : Encoding.UTF8.GetByteCount(value));

        public static void Encode(BinaryWriter toSend, string value, ConnectionHandler ch) {
            if (value == null) {
                toSend.Write(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            toSend.Write(bytes.Length);
            toSend.Write(bytes);
        }

        public static string Decode(BinaryReader data, ConnectionHandler ch) {
            int length = data.ReadInt32();
            return length < 0 ? null : Encoding.UTF8.GetString(data.ReadBytes(length));
        }
    }
}

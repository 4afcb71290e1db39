/*
 * Encodes a RecoveredFile as its id, name and time in that fixed order and reads them back in the
 * same order. SizeOf sums the three encoded sizes.
 */
using System.IO;

using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Filemanageri {
    /// <summary>internal "invisible" class</summary>
    public static class RecoveredFileMarshaller {
        public static int SizeOf(RecoveredFile value) {
            int result = 0;
            result += IntMarshaller.SizeOf(value.Id);

            result += StringMarshaller.SizeOf(value.FileName);

            result += DoubleMarshaller.SizeOf(value.FileTime);

            return result;
        }

        public static void Encode(BinaryWriter toSend, RecoveredFile item, ConnectionHandler ch, IInterfaceBrokers brokers) {

            IntMarshaller.Encode(toSend, item.Id, ch);

            StringMarshaller.Encode(toSend, item.FileName, ch);

            DoubleMarshaller.Encode(toSend, item.FileTime, ch);
        }

        public static RecoveredFile Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers) {
            // Object initializer members are assigned in textual order, so the reads follow the
            // wire order Id, FileName, FileTime.
            return new RecoveredFile {
                Id = IntMarshaller.Decode(data, ch),

                FileName = StringMarshaller.Decode(data, ch),

                FileTime = DoubleMarshaller.Decode(data, ch),

            };
        }
    }
}

/*
 * Sends a list of ints as a count followed by each item, and reads the same layout back.
 */
using System.IO;
using System.Collections.Generic;

using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Filemanageri {
    /// <summary>internal "invisible" class</summary>
    public static class FilesListMarshaller {
        public static int SizeOf(List<int> value) {
            // Allows 4 bytes for the count prefix, then adds each item's encoded size, so an empty
            // list takes exactly 4.
            int result = 4;
            foreach (int item in value) {
                result += IntMarshaller.SizeOf(item);
            }
            return result;
        }

        public static void Encode(BinaryWriter toSend, List<int> filesList, ConnectionHandler ch, IInterfaceBrokers brokers) {
            // Make a copy of the data to avoid problems if there is more than one thread sending over this connection
            List<int> filesList_copy = new List<int>(filesList);

            // The count and the items both come from the copy, so the prefix matches the number of
            // items written.
            int size = filesList_copy.Count;
            toSend.Write(size);
            foreach(int item in filesList_copy) {
                IntMarshaller.Encode(toSend, item, ch);
            }

        }

        public static List<int> Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers) {
            int size = data.ReadInt32();
            // A negative count throws InvalidDataException, and a count of 0 yields an empty list.
            if (size < 0) {
                throw new InvalidDataException("Negative list size: " + size);
            }
            List<int> result = new List<int>();
            for (int i = 0; i  < size; i++) {
                result.Add(IntMarshaller.Decode(data, ch));
            }
            return result;
        }
    }
}

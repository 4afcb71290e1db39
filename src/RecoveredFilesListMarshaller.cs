/*
 * Sends a list of RecoveredFile as a count followed by each item's fields, using
 * RecoveredFileMarshaller for every item, and rebuilds the list on receipt.
 */
using System.IO;
using System.Collections.Generic;

using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Filemanageri {
    /// <summary>internal "invisible" class</summary>
    public static class RecoveredFilesListMarshaller {
        public static int SizeOf(List<RecoveredFile> value) {
            // Allows 4 bytes for the count prefix plus each item's encoded size, so an empty list
            // takes just 4.
            int result = 4;
            foreach (RecoveredFile item in value) {
                result += RecoveredFileMarshaller.SizeOf(item);
            }
            return result;
        }

        public static void Encode(BinaryWriter toSend, List<RecoveredFile> recoveredFilesList, ConnectionHandler ch, IInterfaceBrokers brokers) {
            // Make a copy of the data to avoid problems if there is more than one thread sending over this connection
            List<RecoveredFile> recoveredFilesList_copy = new List<RecoveredFile>(recoveredFilesList);

            // The count and the items come from the same copy, so the prefix matches the items
            // written even if the caller's list changes meanwhile.
            int size = recoveredFilesList_copy.Count;
            toSend.Write(size);
            foreach(RecoveredFile item in recoveredFilesList_copy) {
                RecoveredFileMarshaller.Encode(toSend, item, ch, brokers);
            }

        }

        public static List<RecoveredFile> Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers) {
            int size = data.ReadInt32();
            // A negative count throws InvalidDataException, and a count of 0 yields an empty list.
            if (size < 0) {
                throw new InvalidDataException("Negative list size: " + size);
            }
            List<RecoveredFile> result = new List<RecoveredFile>();
            for (int i = 0; i  < size; i++) {
                result.Add(RecoveredFileMarshaller.Decode(data, ch, brokers));
            }
            return result;
        }
    }
}

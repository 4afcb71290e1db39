/*
 * Turns an IFile into a 4-byte stub id on the wire and back again. A server registers the local
 * object as a stub through the broker and sends that stub's id, while a client sends the id its
 * proxy already holds. Decoding mirrors this: a server maps the id to its stub's instance, and a
 * client gets or creates a proxy for the id.
 */
using System.IO;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Filemanageri {
    /// <summary>internal "invisible" class</summary>
    public static class FileMarshaller {
        public static int SizeOf(IFile value) => 4;

        public static void Encode(BinaryWriter toSend, IFile file, ConnectionHandler ch, IInterfaceBrokers brokers) {
            if (ch.IsServer) {
                IStub stub = ch.GetOrCreateStub(file, typeof(IFile), (key, id, handler) => brokers.Filemanageri.MakeFileStub(key, id, handler, brokers, file));
                toSend.Write(stub.Id);
            } else /* ch.IsClient */ {
                IProxy proxy = file as IProxy;
                toSend.Write(proxy.StubId);
            }
        }

        public static IFile Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers) {
            IFile result = null;

            int stubId = data.ReadInt32();
            if (ch.IsServer) {
                IStub stub = ch.GetStub(stubId);
                result = brokers.Filemanageri.GetFileInstance(stub);
            } else /* ch.IsClient */ {
                result = ch.GetOrCreateProxy(stubId, (key, handler) => brokers.Filemanageri.MakeFileProxy(key, handler, brokers)) as IFile;
            }
            return result;
        }
    }
}

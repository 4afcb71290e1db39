/*
 * Converts IFileRecoveryListener references to and from a single Int32 stub id on the wire.
 * Listeners live on the non-server side. There, Encode registers the object as a stub and writes
 * its id, and Decode maps an incoming id back to the local instance. On the server side, Encode
 * writes the id held by the listener's proxy, and Decode finds or creates a proxy for that id.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Filemanageri
{
    public static class FileRecoveryListenerMarshaller
    {
        public static int SizeOf(IFileRecoveryListener value)
        {
            // Fixed at 4 because the wire form is one Int32 stub id, whatever the value.
            return 4;
        }
        public static void Encode(BinaryWriter toSend, IFileRecoveryListener fileRecoveryListener, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (ch.IsServer)
            {
                var proxy = fileRecoveryListener as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                var stub = ch.GetOrCreateStub(fileRecoveryListener, typeof(IFileRecoveryListener), (key, id, handler) => brokers.Filemanageri.MakeFileRecoveryListenerStub(key, id, handler, brokers, fileRecoveryListener));
                toSend.Write(stub.Id);
            }
        }

        public static IFileRecoveryListener Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IFileRecoveryListener retVal = null;
            int stubId = data.ReadInt32();
            
            if (ch.IsServer)
            {
                retVal = ch.GetOrCreateProxy(stubId, (sid, handler) => brokers.Filemanageri.MakeFileRecoveryListenerProxy(sid, handler, brokers)) as IFileRecoveryListener;
            }
            else
            {
                var stub = ch.GetStub(stubId);
                retVal = brokers.Filemanageri.GetFileRecoveryListenerInstance(stub);
            }

            return retVal;
        }
    }
}

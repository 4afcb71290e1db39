/*
 * Converts IFileRecoverySession references to and from a single Int32 stub id, with the roles
 * reversed from the listener marshallers. Sessions live on the server side. There, Encode
 * registers the session as a stub and writes its id, and Decode returns the local instance for an
 * id. On the other side, Encode writes the proxy's StubId and Decode finds or creates a proxy.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Filemanageri
{
    public static class FileRecoverySessionMarshaller
    {
        public static int SizeOf(IFileRecoverySession value)
        {
            // One Int32 stub id, so 4 bytes for any value.
            return 4;
        }
        public static void Encode(BinaryWriter toSend, IFileRecoverySession fileRecoverySession, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (!ch.IsServer)
            {
                var proxy = fileRecoverySession as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                var stub = ch.GetOrCreateStub(fileRecoverySession, typeof(IFileRecoverySession), (key, id, handler) => brokers.Filemanageri.MakeFileRecoverySessionStub(key, id, handler, brokers, fileRecoverySession));
                toSend.Write(stub.Id);
            }
        }

        public static IFileRecoverySession Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IFileRecoverySession retVal = null;
            int stubId = data.ReadInt32();
            
            if (!ch.IsServer)
            {
                retVal = ch.GetOrCreateProxy(stubId, (sid, handler) => brokers.Filemanageri.MakeFileRecoverySessionProxy(sid, handler, brokers)) as IFileRecoverySession;
            }
            else
            {
                var stub = ch.GetStub(stubId);
                retVal = brokers.Filemanageri.GetFileRecoverySessionInstance(stub);
            }

            return retVal;
        }
    }
}

/*
 * Maps IFilesRecoveredListener references to one Int32 stub id and back. The listener object stays
 * on the non-server side. There, Encode registers it as a stub keyed by the object itself, and
 * Decode looks up the id and returns the local instance. On the server side the listener is only a
 * proxy, so Encode writes its StubId and Decode gets or creates the proxy.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Filemanageri
{
    public static class FilesRecoveredListenerMarshaller
    {
        public static int SizeOf(IFilesRecoveredListener value)
        {
            // Always 4 bytes, because only the stub id is written.
            return 4;
        }
        public static void Encode(BinaryWriter toSend, IFilesRecoveredListener filesRecoveredListener, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (ch.IsServer)
            {
                var proxy = filesRecoveredListener as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                var stub = ch.GetOrCreateStub(filesRecoveredListener, typeof(IFilesRecoveredListener), (key, id, handler) => brokers.Filemanageri.MakeFilesRecoveredListenerStub(key, id, handler, brokers, filesRecoveredListener));
                toSend.Write(stub.Id);
            }
        }

        public static IFilesRecoveredListener Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IFilesRecoveredListener retVal = null;
            int stubId = data.ReadInt32();
            
            if (ch.IsServer)
            {
                retVal = ch.GetOrCreateProxy(stubId, (sid, handler) => brokers.Filemanageri.MakeFilesRecoveredListenerProxy(sid, handler, brokers)) as IFilesRecoveredListener;
            }
            else
            {
                var stub = ch.GetStub(stubId);
                retVal = brokers.Filemanageri.GetFilesRecoveredListenerInstance(stub);
            }

            return retVal;
        }
    }
}

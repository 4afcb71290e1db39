using Ixvera.Proglibs.Ipc2;
using System;

namespace Ixvera.IFace.Filemanageri
{
    /// <summary>
    /// Client-side proxy to a listener stub in another process. Calls are sent synchronously as
    /// stub id, module id, function id, then arguments.
    /// </summary>
    internal class FileRecoveryListenerProxy : IFileRecoveryListener, IProxy
    {
        private bool mDisposed = false;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private byte mModuleId;
        public int StubId { get; }
        /// <summary>
        /// The reference count that is held by the user of the proxy, that is automatically 
        /// initialized with 1 (because referencing the proxy is initial assumed to guarantee
        /// a reference to the object the proxy refers to).
        /// When the reference count of the proxy goes to zero, the reference on the corresponding
        /// stub on the other side of the connection will be removed.
        /// </summary>
        private int mReferenceCount = 1;

        internal FileRecoveryListenerProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("filemanageri");
        }

        // need a destructor to automatically free the references on the other side.
        ~FileRecoveryListenerProxy()
        {
            // Exceptions are swallowed because a finalizer must not throw. This also covers the
            // connection already being torn down.
            try
            {
                if (!mDisposed)
                    ReleaseReferences();
            }
            catch (Exception)
            {
            }
        }

        public void ReleaseReferences()
        {
            // Set first, so a later finalizer run does not send a second REMOVE_REF.
            mDisposed = true;
            // Without a connection, no message is sent and only the local proxy entry is dropped.
            if (mConnectionHandler.IsConnected)
            {
                // Reply size is 4+1+4+4 = 13 bytes: stub id, module id, function id and reference
                // count.
                var msgStream = mConnectionHandler.Allocate(sizeof(int) + sizeof(byte) + sizeof(int) + sizeof(int));
                IntMarshaller.Encode(msgStream.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(msgStream.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(msgStream.Writer, (int)FunctionID.FILERECOVERYLISTENER__REMOVE_REF, mConnectionHandler);
                // Releases every reference this proxy held in one message, so the stub's count
                // drops by that amount.
                IntMarshaller.Encode(msgStream.Writer, mReferenceCount, mConnectionHandler);
                var receivedData = mConnectionHandler.Send(msgStream, synchronous: true);
                mConnectionHandler.Free(receivedData);
            }
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            // Counted under a lock because proxies are shared and may gain references from several
            // threads.
            lock(this)
                ++mReferenceCount;
        }

        public void FileRecoveryAvailable(IFileRecoverySession session)
        {
            // The header is 9 bytes (4 stub id + 1 module + 4 function id), followed by the 4-byte
            // session id.
            var sizeOfMsgStream = sizeof(int) + sizeof(byte) + sizeof(int);
            sizeOfMsgStream += FileRecoverySessionMarshaller.SizeOf(session);
            var msgStream = mConnectionHandler.Allocate(sizeOfMsgStream);
            IntMarshaller.Encode(msgStream.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(msgStream.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(msgStream.Writer, (int)FunctionID.FILERECOVERYLISTENER_FILERECOVERYAVAILABLE, mConnectionHandler);
            FileRecoverySessionMarshaller.Encode(msgStream.Writer, session, mConnectionHandler, mBrokers);
            var receivedData = mConnectionHandler.Send(msgStream, synchronous: true);
            mConnectionHandler.Free(receivedData);

            // Make sure the semantics are preserved
            GC.KeepAlive(session);
            // Keeps this proxy reachable until the call returns, so the finalizer cannot release
            // the remote reference in the middle of the call.
            GC.KeepAlive(this);
        }
    }
}

using Ixvera.Proglibs.Ipc2;
using System;
using System.Collections.Generic;

namespace Ixvera.IFace.Filemanageri
{
    /// <summary>
    /// Server-side proxy for the client's files-recovered listener. Each call blocks until the
    /// client replies.
    /// </summary>
    internal class FilesRecoveredListenerProxy : IFilesRecoveredListener, IProxy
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

        internal FilesRecoveredListenerProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("filemanageri");
        }

        // need a destructor to automatically free the references on the other side.
        ~FilesRecoveredListenerProxy()
        {
            // A finalizer must not throw, so failures while releasing are ignored.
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
            // Set before sending, so the finalizer skips release once this has run.
            mDisposed = true;
            // The remote release is skipped when disconnected, but the local proxy entry is still
            // removed.
            if (mConnectionHandler.IsConnected)
            {
                // The message is 13 bytes: stub id, module byte, function id, and the count being
                // released.
                var msgStream = mConnectionHandler.Allocate(sizeof(int) + sizeof(byte) + sizeof(int) + sizeof(int));
                IntMarshaller.Encode(msgStream.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(msgStream.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(msgStream.Writer, (int)FunctionID.FILESRECOVEREDLISTENER__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(msgStream.Writer, mReferenceCount, mConnectionHandler);
                var receivedData = mConnectionHandler.Send(msgStream, synchronous: true);
                mConnectionHandler.Free(receivedData);
            }
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            // The lock keeps increments from concurrent threads from being lost.
            lock(this)
                ++mReferenceCount;
        }

        /// <summary>
        /// Recovered files may come in several chunks. crashOccured and allFilesRecovered are sent
        /// with every chunk.
        /// </summary>
        public void FilesRecovered(List<RecoveredFile> recoveredFilesChunk, bool crashOccured, bool allFilesRecovered)
        {
            // The 9-byte header is followed by the list and then two bools, written in the same
            // order as they are sized.
            var sizeOfMsgStream = sizeof(int) + sizeof(byte) + sizeof(int);
            sizeOfMsgStream += RecoveredFilesListMarshaller.SizeOf(recoveredFilesChunk);
            sizeOfMsgStream += BoolMarshaller.SizeOf(crashOccured);
            sizeOfMsgStream += BoolMarshaller.SizeOf(allFilesRecovered);
            var msgStream = mConnectionHandler.Allocate(sizeOfMsgStream);
            IntMarshaller.Encode(msgStream.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(msgStream.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(msgStream.Writer, (int)FunctionID.FILESRECOVEREDLISTENER_FILESRECOVERED, mConnectionHandler);
            // The list is encoded with brokers, so any elements that carry references are exported
            // too.
            RecoveredFilesListMarshaller.Encode(msgStream.Writer, recoveredFilesChunk, mConnectionHandler, mBrokers);
            BoolMarshaller.Encode(msgStream.Writer, crashOccured, mConnectionHandler);
            BoolMarshaller.Encode(msgStream.Writer, allFilesRecovered, mConnectionHandler);
            var receivedData = mConnectionHandler.Send(msgStream, synchronous: true);
            mConnectionHandler.Free(receivedData);

            // Make sure the semantics are preserved
            GC.KeepAlive(this);
        }
    }
}

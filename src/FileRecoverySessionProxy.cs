/*
 * Forwards IFileRecoverySession calls over the connection to a remote stub identified by StubId.
 * Each call writes a header of stub id, module id byte and function id, then the arguments, sends
 * it synchronously and frees the reply. References are counted locally, starting at 1.
 * ReleaseReferences, called directly or from the finalizer, sends the whole count to the stub as
 * one REMOVE_REF request and unregisters the proxy from the connection.
 */
using Ixvera.Proglibs.Ipc2;
using System;

namespace Ixvera.IFace.Filemanageri
{
    internal class FileRecoverySessionProxy : IFileRecoverySession, IProxy
    {
        /// <summary>
        /// Set by ReleaseReferences so the finalizer does not release a second time.
        /// </summary>
        private bool mDisposed = false;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Module id looked up once for "filemanageri" and written into every request header.
        /// </summary>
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

        internal FileRecoverySessionProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("filemanageri");
        }

        // need a destructor to automatically free the references on the other side.
        ~FileRecoverySessionProxy()
        {
            // Exceptions are swallowed so a failure during release does not escape the finalizer
            // thread.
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
            mDisposed = true;
            // With no connection the REMOVE_REF message is skipped, but the proxy is still removed
            // from the connection below.
            if (mConnectionHandler.IsConnected)
            {
                // Header of 4 + 1 + 4 bytes plus 4 for the count, 13 bytes in all.
                var msgStream = mConnectionHandler.Allocate(sizeof(int) + sizeof(byte) + sizeof(int) + sizeof(int));
                IntMarshaller.Encode(msgStream.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(msgStream.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(msgStream.Writer, (int)FunctionID.FILERECOVERYSESSION__REMOVE_REF, mConnectionHandler);
                // The full local count is sent, so a proxy incremented twice releases 3 references
                // on the stub at once.
                IntMarshaller.Encode(msgStream.Writer, mReferenceCount, mConnectionHandler);
                var receivedData = mConnectionHandler.Send(msgStream, synchronous: true);
                mConnectionHandler.Free(receivedData);
            }
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            lock(this)
                ++mReferenceCount;
        }

        public bool TryIncrementFilePersistency(int fileId)
        {
            // Base size is the 9-byte header of stub id, module byte and function id.
            var sizeOfMsgStream = sizeof(int) + sizeof(byte) + sizeof(int);
            sizeOfMsgStream += IntMarshaller.SizeOf(fileId);
            var msgStream = mConnectionHandler.Allocate(sizeOfMsgStream);
            IntMarshaller.Encode(msgStream.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(msgStream.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(msgStream.Writer, (int)FunctionID.FILERECOVERYSESSION_TRYINCREMENTFILEPERSISTENCY, mConnectionHandler);
            IntMarshaller.Encode(msgStream.Writer, fileId, mConnectionHandler);
            var receivedData = mConnectionHandler.Send(msgStream, synchronous: true);
            // Send yields null when the connection drops during the call; since a result must be
            // decoded here, that case is asserted.
            Ixvera.Proglibs.Dus.Dus.Assert(receivedData != null, "The connection was lost unexpectedly during method call but 'FileRecoverySession.TryIncrementFilePersistency' has a return value or out params!");
            bool returns = BoolMarshaller.Decode(receivedData.Reader, mConnectionHandler);
            mConnectionHandler.Free(receivedData);

            // Make sure the semantics are preserved
            GC.KeepAlive(this);

            return returns;
        }

        public void RecoverAllFilesOfType(FileType type, IFilesRecoveredListener listener)
        {
            var sizeOfMsgStream = sizeof(int) + sizeof(byte) + sizeof(int);
            sizeOfMsgStream += FileTypeMarshaller.SizeOf(type);
            // The listener adds 4 bytes because it travels as a stub id.
            sizeOfMsgStream += FilesRecoveredListenerMarshaller.SizeOf(listener);
            var msgStream = mConnectionHandler.Allocate(sizeOfMsgStream);
            IntMarshaller.Encode(msgStream.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(msgStream.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(msgStream.Writer, (int)FunctionID.FILERECOVERYSESSION_RECOVERALLFILESOFTYPE, mConnectionHandler);
            FileTypeMarshaller.Encode(msgStream.Writer, type, mConnectionHandler);
            // On the non-server side, where session proxies are created, the listener is
            // registered as a local stub and its id is written, so the server can call it back.
            FilesRecoveredListenerMarshaller.Encode(msgStream.Writer, listener, mConnectionHandler, mBrokers);
            var receivedData = mConnectionHandler.Send(msgStream, synchronous: true);
            mConnectionHandler.Free(receivedData);

            // Make sure the semantics are preserved
            GC.KeepAlive(listener);
            // Keeps this proxy reachable until the reply has been handled, so its finalizer cannot
            // release the remote stub while the call is in flight.
            GC.KeepAlive(this);
        }
    }
}

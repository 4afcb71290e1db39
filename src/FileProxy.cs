using System;
using System.IO;
using System.Linq;

using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Filemanageri {
    /// <summary>internal "invisible" class</summary>
    internal class FileProxy : IFile, IProxy {
        public int StubId { get; }

        private bool mDisposed = false;
        private ConnectionHandler mConnectionHandler;
        /// <summary>
        /// Starts at 1 for the reference this proxy was created with, and IncreaseReferenceCount
        /// adds one each time. ReleaseReferences sends the total so the stub subtracts them all at
        /// once; for example, two increases give 3.
        /// </summary>
        private int mReferenceCount = 1;
        private readonly IInterfaceBrokers mBrokers;
        // The module id is used to get the filemanageri module's connector needed to (un)marshal the data to/from the network

        private byte mModuleId;

        internal FileProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers) {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("filemanageri");
        }

        /// <summary>
        /// Releases only when ReleaseReferences was never called. Exceptions are caught because an
        /// exception escaping a finalizer ends the process.
        /// </summary>
        ~FileProxy() {
            try {
                if (!mDisposed) {
                    ReleaseReferences();
                }
            } catch (Exception) {
            }
        }

        public void ReleaseReferences() {
            // Set first so that a later finalizer run does not send a second release.
            mDisposed = true;
            if (mConnectionHandler.IsConnected) {
                // 13 bytes are the 9-byte header plus the reference count int.
                var stream = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(stream.Writer, StubId, mConnectionHandler); // Stub id
                ByteMarshaller.Encode(stream.Writer, mModuleId, mConnectionHandler); // Module id
                IntMarshaller.Encode(stream.Writer, (int)FunctionID.FILE__REMOVE_REF, mConnectionHandler); // Method id
                IntMarshaller.Encode(stream.Writer, mReferenceCount, mConnectionHandler); // Parameter reference count

                var outBuffer = mConnectionHandler.Send(stream);
                mConnectionHandler.Free(outBuffer);
            }
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount() {
            lock (this) {
                mReferenceCount++;
            }
        }

public bool OpenFile(OpenMode mode, out string filename) {
    // The header is the stub id and method id ints plus the module id byte (4 + 1 + 4); the mode's
    // size is added next.
    int argsSize = 9;
    argsSize += OpenModeMarshaller.SizeOf(mode);

    var stream = mConnectionHandler.Allocate(argsSize);
    IntMarshaller.Encode(stream.Writer, StubId, mConnectionHandler); // Stub id
    ByteMarshaller.Encode(stream.Writer, mModuleId, mConnectionHandler); // Module id
    IntMarshaller.Encode(stream.Writer, (int)FunctionID.FILE_OPENFILE, mConnectionHandler); // Method id
    OpenModeMarshaller.Encode(stream.Writer, mode, mConnectionHandler);

    var outBuffer = mConnectionHandler.Send(stream);
    Dus.Assert(outBuffer != null, "The connection was lost unexpectedly during method call but 'File.OpenFile' has a return value or out params!");
    // Reads the return value before the out file name, in the same order FileStub encodes its
    // reply.
    bool callResult = BoolMarshaller.Decode(outBuffer.Reader, mConnectionHandler);
    filename = StringMarshaller.Decode(outBuffer.Reader, mConnectionHandler);
    mConnectionHandler.Free(outBuffer);
    // Keeps this proxy reachable until the reply is handled, so the finalizer cannot release the
    // stub in the middle of the call.
    GC.KeepAlive(this);
    return callResult;
}

public void Close(OpenMode mode) {
    int argsSize = 9;
    argsSize += OpenModeMarshaller.SizeOf(mode);

    var stream = mConnectionHandler.Allocate(argsSize);
    IntMarshaller.Encode(stream.Writer, StubId, mConnectionHandler); // Stub id
    ByteMarshaller.Encode(stream.Writer, mModuleId, mConnectionHandler); // Module id
    IntMarshaller.Encode(stream.Writer, (int)FunctionID.FILE_CLOSE, mConnectionHandler); // Method id
    OpenModeMarshaller.Encode(stream.Writer, mode, mConnectionHandler);

    var outBuffer = mConnectionHandler.Send(stream);
    mConnectionHandler.Free(outBuffer);
    GC.KeepAlive(this);
}
    }
}

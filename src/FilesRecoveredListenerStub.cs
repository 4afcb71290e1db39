/*
 * Server-side dispatcher for a local IFilesRecoveredListener. Receive reads the module id byte and
 * method id, decodes the call's arguments, invokes the listener and returns an empty reply.
 * Remove-ref requests pass the proxy's batched amount to the connection handler, which updates
 * this stub's count.
 */
using System.Linq;

using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Filemanageri {
    /// <summary>internal "invisible" class</summary>
    internal class FilesRecoveredListenerStub : IStub {
        // The module id is used to get the filemanageri module's connector needed to (un)marshal the data to/from the network
        private readonly byte mModuleId;

        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Starts at 1 for the first proxy reference. DecreaseReferenceCount subtracts batched
        /// amounts and asserts that the total stays at zero or above.
        /// </summary>
        private int mReferenceCount = 1;

        internal FilesRecoveredListenerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IFilesRecoveredListener instance) {
            mModuleId = ch.GetModuleId("filemanageri");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal IFilesRecoveredListener Instance { get; }

        public int Id { get; }

        public object Key { get; }

        /// <summary>Log all calls to this class</summary>
        public bool LogCall(int methodId) => true;

        public ByteStream Receive(ByteStream data, ConnectionHandler ch) {
            ByteStream outData = null;

            // Read and check the header
            ByteMarshaller.Decode(data.Reader, ch); // Ensure last component of protocol number is valid
            // Ids other than the two cases below fall through to Dus.Fatal with the raw number.
            int iMethodId = IntMarshaller.Decode(data.Reader, ch);

            FunctionID functionID = (FunctionID)(iMethodId);
            switch (functionID) {
                case FunctionID.FILESRECOVEREDLISTENER__REMOVE_REF:
                    var amount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(amount);

                    outData = ch.Allocate(0);

                    ch.Free(data);
                    break;
                case FunctionID.FILESRECOVEREDLISTENER_FILESRECOVERED:
                    // Arguments are read in the order they were sent: the recovered file list,
                    // then the crash flag, then the all-recovered flag.
                    var param_recoveredFilesChunk = RecoveredFilesListMarshaller.Decode(data.Reader, ch, mBrokers);
                    bool param_crashOccured = BoolMarshaller.Decode(data.Reader, ch);
                    bool param_allFilesRecovered = BoolMarshaller.Decode(data.Reader, ch);

                    // Released once decoding is complete, before the listener runs.
                    ch.Free(data);

                    Instance.FilesRecovered(param_recoveredFilesChunk, param_crashOccured, param_allFilesRecovered);

                    // FilesRecovered returns nothing, so the reply buffer is allocated empty.
                    int size_of_return = 0;
                    outData = ch.Allocate(size_of_return);
                    break;
                default:
                    Dus.Fatal("Unsupported method: " + iMethodId);
                    break;
            }
            return outData;
        }

        public void IncreaseReferenceCount() => mReferenceCount++;

        public int DecreaseReferenceCount(int amount) {
            // For example, a count of 2 with an amount of 2 leaves 0, which is returned to the
            // caller.
            mReferenceCount -= amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount) =>
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IFilesRecoveredListener));
    }
}

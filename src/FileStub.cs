/*
 * Server-side dispatcher for one local IFile. Receive reads the module id byte and method id from
 * a request, decodes the arguments, calls the wrapped instance and returns an allocated reply
 * buffer holding any results. Each request buffer is freed once it has been decoded. The reference
 * count starts at 1, and remove-ref requests pass the amount the proxy accumulated on to the
 * connection handler.
 */
using System.Linq;

using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Filemanageri {
    /// <summary>internal "invisible" class</summary>
    internal class FileStub : IStub {
        // The module id is used to get the filemanageri module's connector needed to (un)marshal the data to/from the network
        private readonly byte mModuleId;

        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        private int mReferenceCount = 1;

        internal FileStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IFile instance) {
            mModuleId = ch.GetModuleId("filemanageri");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal IFile Instance { get; }

        public int Id { get; }

        public object Key { get; }

        /// <summary>Log all calls to this class</summary>
        public bool LogCall(int methodId) => true;

        public ByteStream Receive(ByteStream data, ConnectionHandler ch) {
            ByteStream outData = null;

            // Read and check the header
            ByteMarshaller.Decode(data.Reader, ch); // Ensure last component of protocol number is valid
            // Any id not handled by the cases below goes to Dus.Fatal with the raw number.
            int iMethodId = IntMarshaller.Decode(data.Reader, ch);

            FunctionID functionID = (FunctionID)(iMethodId);
            switch (functionID) {
                case FunctionID.FILE__REMOVE_REF:
                    var amount = IntMarshaller.Decode(data.Reader, ch);
                    // The connection handler performs the decrement for this stub. The reply is
                    // empty but still allocated.
                    DecreaseReferenceCountLocked(amount);

                    outData = ch.Allocate(0);

                    ch.Free(data);
                    break;
                case FunctionID.FILE_OPENFILE: {
                    var param_mode = OpenModeMarshaller.Decode(data.Reader, ch);

                    // The request is fully decoded at this point, so its buffer is released before
                    // the call into the implementation.
                    ch.Free(data);

                    string param_filename;
                    var returnValue_OpenFile = Instance.OpenFile(param_mode, out param_filename);

                    // The reply size is the bool plus the encoded file name, written in the same
                    // order the proxy reads them.
                    int size_of_return = 0;
                    size_of_return += BoolMarshaller.SizeOf(returnValue_OpenFile);
                    size_of_return += StringMarshaller.SizeOf(param_filename);
                    outData = ch.Allocate(size_of_return);
                    BoolMarshaller.Encode(outData.Writer, returnValue_OpenFile, ch);
                    StringMarshaller.Encode(outData.Writer, param_filename, ch);
                    break;
                }
                case FunctionID.FILE_CLOSE: {
                    var param_mode = OpenModeMarshaller.Decode(data.Reader, ch);

                    ch.Free(data);

                    Instance.Close(param_mode);

                    int size_of_return = 0;
                    outData = ch.Allocate(size_of_return);
                    break;
                }
                default:
                    Dus.Fatal("Unsupported method: " + iMethodId);
                    break;
            }
            return outData;
        }

        public void IncreaseReferenceCount() => mReferenceCount++;

        public int DecreaseReferenceCount(int amount) {
            // Subtracts the batched amount and asserts that the result is not negative; for
            // example, a count of 3 minus an amount of 3 leaves 0. The remaining count is
            // returned.
            mReferenceCount -= amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount) =>
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IFile));
    }
}

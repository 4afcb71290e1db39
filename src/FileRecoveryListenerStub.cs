/*
 * Receives calls for a local IFileRecoveryListener and runs them on Instance. Receive reads and
 * discards a module byte, then reads a function id. It either forwards a FileRecoveryAvailable
 * call with its decoded session, or handles a REMOVE_REF request by passing the amount to the
 * connection, which decrements this stub's count. Each handled call answers with an empty reply
 * buffer.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Filemanageri
{
    internal class FileRecoveryListenerStub : IStub
    {
        private readonly byte mModuleId;

        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;

        /// <summary>
        /// Starts at 1 for the reference that comes with creation; REMOVE_REF amounts are
        /// subtracted from it.
        /// </summary>
        private int mReferenceCount = 1;

        internal FileRecoveryListenerStub(object key,
                                int id,
                                ConnectionHandler ch,
                                IInterfaceBrokers brokers,
                                IFileRecoveryListener instance)
        {
            mModuleId = ch.GetModuleId("filemanageri");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal IFileRecoveryListener Instance { get; }
        public int Id { get; }
        public object Key { get; }

        public bool LogCall(int methodId)
        {
            return true;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
         ByteStream retVal = null;
         // The module byte is read only to advance the reader to the function id.
         ByteMarshaller.Decode(data.Reader, ch);
         var fnId = IntMarshaller.Decode(data.Reader, ch);
         var methodId = (FunctionID)fnId;
         switch (methodId)
         {
         case FunctionID.FILERECOVERYLISTENER__REMOVE_REF:
             {
                 int amount /* in amount */ = IntMarshaller.Decode(data.Reader, ch);
                 DecreaseReferenceCountLocked(amount);
                 retVal = ch.Allocate(0);
                 ch.Free(data);
             }
             break;
         case FunctionID.FILERECOVERYLISTENER_FILERECOVERYAVAILABLE:
             {
                 IFileRecoverySession session /*in session*/ = FileRecoverySessionMarshaller.Decode(data.Reader, ch, mBrokers);
                 // The request buffer is freed once the session id is decoded and before the
                 // listener runs, so it must not be read after this.
                 ch.Free(data);
                 Instance.FileRecoveryAvailable(session);
                 var sizeOfRetVal = 0;
                 retVal = ch.Allocate(sizeOfRetVal);
             }
             break;
         default: Dus.Fatal($"Unsupported method: {fnId}"); break;
         }
         return retVal;
        }

        public void IncreaseReferenceCount()
        {
            ++mReferenceCount;
        }

        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;
            // Going below zero means more references were removed than were added; for example, a
            // count of 2 and an amount of 3 trips this assert.
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");

            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IFileRecoveryListener));
        }
    }
}

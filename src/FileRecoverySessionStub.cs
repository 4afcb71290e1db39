/*
 * Runs incoming IFileRecoverySession calls on Instance. Receive skips the module byte, switches on
 * the function id, decodes the arguments, frees the request and calls the session.
 * TryIncrementFilePersistency returns its bool in the reply, while RecoverAllFilesOfType and
 * REMOVE_REF answer with an empty buffer. REMOVE_REF amounts go through the connection, which
 * decrements this stub's count.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Filemanageri
{
    internal class FileRecoverySessionStub : IStub
    {
        private readonly byte mModuleId;

        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;

        /// <summary>
        /// Starts at 1 for the creating reference; a proxy's release sends its whole count as the
        /// amount.
        /// </summary>
        private int mReferenceCount = 1;

        internal FileRecoverySessionStub(object key,
                                int id,
                                ConnectionHandler ch,
                                IInterfaceBrokers brokers,
                                IFileRecoverySession instance)
        {
            mModuleId = ch.GetModuleId("filemanageri");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal IFileRecoverySession Instance { get; }
        public int Id { get; }
        public object Key { get; }

        public bool LogCall(int methodId)
        {
            return true;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
         ByteStream retVal = null;
         ByteMarshaller.Decode(data.Reader, ch);
         var fnId = IntMarshaller.Decode(data.Reader, ch);
         var methodId = (FunctionID)fnId;
         switch (methodId)
         {
         case FunctionID.FILERECOVERYSESSION__REMOVE_REF:
             {
                 int amount /* in amount */ = IntMarshaller.Decode(data.Reader, ch);
                 DecreaseReferenceCountLocked(amount);
                 // Empty reply; the request is freed only after the amount has been read from it.
                 retVal = ch.Allocate(0);
                 ch.Free(data);
             }
             break;
         case FunctionID.FILERECOVERYSESSION_TRYINCREMENTFILEPERSISTENCY:
             {
                 int fileId /*in fileId*/ = IntMarshaller.Decode(data.Reader, ch);
                 ch.Free(data);
                 bool returns = Instance.TryIncrementFilePersistency(fileId);
                 var sizeOfRetVal = 0;
                 // The reply buffer is sized from the result before allocation, then the bool is
                 // written into it.
                 sizeOfRetVal += BoolMarshaller.SizeOf(returns);
                 retVal = ch.Allocate(sizeOfRetVal);
                 BoolMarshaller.Encode(retVal.Writer, returns, ch);
             }
             break;
         case FunctionID.FILERECOVERYSESSION_RECOVERALLFILESOFTYPE:
             {
                 FileType type /*in type*/ = FileTypeMarshaller.Decode(data.Reader, ch);
                 // On the server side this yields a proxy for the caller's listener, so the
                 // session can call it back across the connection.
                 IFilesRecoveredListener listener /*in listener*/ = FilesRecoveredListenerMarshaller.Decode(data.Reader, ch, mBrokers);
                 ch.Free(data);
                 // The empty reply goes out only after RecoverAllFilesOfType returns, and the
                 // calling proxy waits for it synchronously.
                 Instance.RecoverAllFilesOfType(type , listener);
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
            // Example: a count of 3 with an amount of 3 leaves 0, which is returned to the caller;
            // an amount of 4 would trip the assert.
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");

            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IFileRecoverySession));
        }
    }
}

/*
 * Dispatches requests to an IFilemanager instance. Receive skips the module byte, switches on the
 * function id and decodes that function's arguments in the order they were written. It then frees
 * the request, calls Instance and returns a reply buffer sized in advance from the encoded
 * results, which is empty for calls without results. A REMOVE_REF request subtracts its amount
 * from this stub's reference count through the connection. The CONNECT request carries no
 * arguments and answers with the encoded instance followed by SERVER_VERSION.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;
using System.Collections.Generic;

namespace Ixvera.IFace.Filemanageri
{
    internal class FilemanagerStub : IStub
    {
        private readonly byte mModuleId;

        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Sent after the encoded instance in every CONNECT reply.
        /// </summary>
        private const string SERVER_VERSION = "0.1.0";

        /// <summary>
        /// Starts at 1 for the creating reference; REMOVE_REF amounts from proxies are subtracted
        /// from it.
        /// </summary>
        private int mReferenceCount = 1;

        internal FilemanagerStub(object key,
                                int id,
                                ConnectionHandler ch,
                                IInterfaceBrokers brokers,
                                IFilemanager instance)
        {
            mModuleId = ch.GetModuleId("filemanageri");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal IFilemanager Instance { get; }
        public int Id { get; }
        public object Key { get; }

        /// <summary>
        /// Returns true for any method id.
        /// </summary>
        public bool LogCall(int methodId)
        {
            return true;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
         ByteStream retVal = null;
         // Reads past the module byte so the function id comes next.
         ByteMarshaller.Decode(data.Reader, ch);
         var fnId = IntMarshaller.Decode(data.Reader, ch);
         var methodId = (FunctionID)fnId;
         switch (methodId)
         {
         case FunctionID.FILEMANAGER__CONNECT:
             {
                 var sizeOfRetVal = 0;
                 // The full reply size must be known before Allocate, so each part is sized first:
                 // the encoded instance plus the version string.
                 sizeOfRetVal += FilemanagerMarshaller.SizeOf(Instance);
                 sizeOfRetVal += StringMarshaller.SizeOf(SERVER_VERSION);
                 retVal = ch.Allocate(sizeOfRetVal);
                 // CONNECT carries no arguments, so the request can be freed at once.
                 ch.Free(data);
                 // The peer reads the encoded instance first and the version string second, so
                 // this order is fixed.
                 FilemanagerMarshaller.Encode(retVal.Writer, Instance, ch, mBrokers);
                 StringMarshaller.Encode(retVal.Writer, SERVER_VERSION, ch);
             }
             break;
         case FunctionID.FILEMANAGER__REMOVE_REF:
             {
                 int amount /* in amount */ = IntMarshaller.Decode(data.Reader, ch);
                 // The decrement goes through the connection, not straight to
                 // DecreaseReferenceCount.
                 DecreaseReferenceCountLocked(amount);
                 retVal = ch.Allocate(0);
                 ch.Free(data);
             }
             break;
         case FunctionID.FILEMANAGER_REGISTERCLIENT:
             {
                 string name /* in name */ = StringMarshaller.Decode(data.Reader, ch);
                 // From here on, each case frees the request as soon as its arguments are decoded
                 // and before calling the instance, so the request must not be read after that
                 // point.
                 ch.Free(data);
                 Instance.RegisterClient(name);
                 var sizeOfRetVal = 0;
                 retVal = ch.Allocate(sizeOfRetVal);
             }
             break;
         case FunctionID.FILEMANAGER_GETFILE:
             {
                 int fileId /*in fileId*/ = IntMarshaller.Decode(data.Reader, ch);
                 ch.Free(data);
                 IFile returns = Instance.GetFile(fileId);
                 var sizeOfRetVal = 0;
                 // The reply holds only the encoded file, sized before allocation.
                 sizeOfRetVal += FileMarshaller.SizeOf(returns);
                 retVal = ch.Allocate(sizeOfRetVal);
                 FileMarshaller.Encode(retVal.Writer, returns, ch, mBrokers);
             }
             break;
         case FunctionID.FILEMANAGER_CREATEFILE:
             {
                 FileType type /*in type*/ = FileTypeMarshaller.Decode(data.Reader, ch);
                 ch.Free(data);
                 int fileId /*out fileId*/;
                 // fileId is an out parameter: it is not sent in the request and comes back in the
                 // reply after the file.
                 IFile returns = Instance.CreateFile(type , out fileId);
                 var sizeOfRetVal = 0;
                 sizeOfRetVal += FileMarshaller.SizeOf(returns);
                 sizeOfRetVal += IntMarshaller.SizeOf(fileId);
                 retVal = ch.Allocate(sizeOfRetVal);
                 FileMarshaller.Encode(retVal.Writer, returns, ch, mBrokers);
                 IntMarshaller.Encode(retVal.Writer, fileId, ch);
             }
             break;
         case FunctionID.FILEMANAGER_CREATEFILEWITHNAME:
             {
                 FileType type /*in type*/ = FileTypeMarshaller.Decode(data.Reader, ch);
                 // Arguments are read in the order the caller wrote them: type, then targetName.
                 string targetName /*in targetName*/ = StringMarshaller.Decode(data.Reader, ch);
                 ch.Free(data);
                 int fileId /*out fileId*/;
                 IFile returns = Instance.CreateFileWithName(type , targetName , out fileId);
                 var sizeOfRetVal = 0;
                 sizeOfRetVal += FileMarshaller.SizeOf(returns);
                 sizeOfRetVal += IntMarshaller.SizeOf(fileId);
                 retVal = ch.Allocate(sizeOfRetVal);
                 FileMarshaller.Encode(retVal.Writer, returns, ch, mBrokers);
                 IntMarshaller.Encode(retVal.Writer, fileId, ch);
             }
             break;
         case FunctionID.FILEMANAGER_GETFILENAME:
             {
                 FileType type /*in type*/ = FileTypeMarshaller.Decode(data.Reader, ch);
                 string extension /*in extension*/ = StringMarshaller.Decode(data.Reader, ch);
                 // Three arguments are read in the order type, extension, fileId; a different
                 // order on the sending side would misread the stream.
                 int fileId /*in fileId*/ = IntMarshaller.Decode(data.Reader, ch);
                 ch.Free(data);
                 string returns = Instance.GetFileName(type , extension , fileId);
                 var sizeOfRetVal = 0;
                 sizeOfRetVal += StringMarshaller.SizeOf(returns);
                 retVal = ch.Allocate(sizeOfRetVal);
                 StringMarshaller.Encode(retVal.Writer, returns, ch);
             }
             break;
         case FunctionID.FILEMANAGER_INCREMENTFILEPERSISTENCY:
             {
                 int fileId /*in fileId*/ = IntMarshaller.Decode(data.Reader, ch);
                 ch.Free(data);
                 // No result, so the reply buffer is empty once the call returns.
                 Instance.IncrementFilePersistency(fileId);
                 var sizeOfRetVal = 0;
                 retVal = ch.Allocate(sizeOfRetVal);
             }
             break;
         case FunctionID.FILEMANAGER_DECREMENTFILEPERSISTENCY:
             {
                 int fileId /*in fileId*/ = IntMarshaller.Decode(data.Reader, ch);
                 ch.Free(data);
                 Instance.DecrementFilePersistency(fileId);
                 var sizeOfRetVal = 0;
                 retVal = ch.Allocate(sizeOfRetVal);
             }
             break;
         case FunctionID.FILEMANAGER_DECREMENTFILESPERSISTENCY:
             {
                 // The whole id list is decoded before the single call on the instance.
                 List<int> fileIds /*in fileIds*/ = FilesListMarshaller.Decode(data.Reader, ch, mBrokers);
                 ch.Free(data);
                 Instance.DecrementFilesPersistency(fileIds);
                 var sizeOfRetVal = 0;
                 retVal = ch.Allocate(sizeOfRetVal);
             }
             break;
         case FunctionID.FILEMANAGER_GETJDFJMFDISK:
             {
                 // No arguments, so the request is freed straight away.
                 ch.Free(data);
                 string returns = Instance.GetJdfJmfDisk();
                 var sizeOfRetVal = 0;
                 sizeOfRetVal += StringMarshaller.SizeOf(returns);
                 retVal = ch.Allocate(sizeOfRetVal);
                 StringMarshaller.Encode(retVal.Writer, returns, ch);
             }
             break;
         case FunctionID.FILEMANAGER_GETFILERECOVERYSESSION:
             {
                 // Where the connection is the server, this yields a proxy for the caller's
                 // listener. Nothing is returned in the reply; the listener's
                 // FileRecoveryAvailable is the path by which a session can reach the caller.
                 IFileRecoveryListener listener /*in listener*/ = FileRecoveryListenerMarshaller.Decode(data.Reader, ch, mBrokers);
                 ch.Free(data);
                 Instance.GetFileRecoverySession(listener);
                 var sizeOfRetVal = 0;
                 retVal = ch.Allocate(sizeOfRetVal);
             }
             break;
         // Unknown function ids are fatal, and no reply is built for them.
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
            // Example: a count of 2 and an amount of 2 leaves 0, which is returned; any larger
            // amount trips this assert.
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");

            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IFilemanager));
        }
    }
}

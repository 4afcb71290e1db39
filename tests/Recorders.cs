/*
 * Test doubles for both sides of the file manager interfaces. RecordingFilemanager writes each
 * observed call as a string into the shared Calls log and hands out one cached RecordingFile per
 * id, which logs its opens and closes through the same owner. GetFileRecoverySession calls the
 * listener back synchronously with the manager itself as the session. RecordingListener then makes
 * its claims and asks for spool recovery, receiving the entries of Chunks in order, so tests must
 * fill Chunks before requesting a session.
 */
using System.Collections.Generic;

using Ixvera.IFace.Filemanageri;

namespace Filemanageri.Tests {
    /// <summary>The server's instance: records each call it receives and answers from its arguments.</summary>
    public class RecordingFilemanager : IFilemanager, IFileRecoverySession {
        /// <summary>
        /// Shared call log, locked in Record so the manager and its files can append from several
        /// threads.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Each entry is delivered as one chunk, in list order, by RecoverAllFilesOfType.
        /// </summary>
        public readonly List<List<RecoveredFile>> Chunks = new List<List<RecoveredFile>>();
        /// <summary>
        /// Caches files by id so repeated requests for an id return the same RecordingFile
        /// instance.
        /// </summary>
        private readonly Dictionary<int, IFile> mFiles = new Dictionary<int, IFile>();
        /// <summary>
        /// Holds the ids claimed through TryIncrementFilePersistency.
        /// </summary>
        private readonly HashSet<int> mClaimed = new HashSet<int>();

        /// <summary>
        /// Returns its argument so a caller can log and reuse the same text, as OpenFile does for
        /// its filename.
        /// </summary>
        public string Record(string call) {
            lock (Calls) {
                Calls.Add(call);
            }
            return call;
        }

        private IFile FileOf(int id) {
            lock (mFiles) {
                if (!mFiles.TryGetValue(id, out IFile file)) {
                    mFiles[id] = file = new RecordingFile(this, id);
                }
                return file;
            }
        }

        public void RegisterClient(string name) => Record("RegisterClient " + name);
        public IFile GetFile(int id) => FileOf(id);

        public IFile CreateFile(FileType type, out int fileId) {
            // The id is derived from the enum value, so a type with value 2 gets id 12 and the
            // same cached file every time.
            fileId = 10 + (int)type;
            return FileOf(fileId);
        }

        public IFile CreateFileWithName(FileType type, string name, out int fileId) {
            // The id depends only on the name's length: "a.txt" gives 25, and any two names of
            // equal length share one id and file.
            fileId = 20 + name.Length;
            return FileOf(fileId);
        }

        public string GetFileName(FileType type, string name, int id) => $"{type}/{name}/{id}";
        public void IncrementFilePersistency(int fileId) => Record("Increment " + fileId);
        public void DecrementFilePersistency(int fileId) => Record("Decrement " + fileId);
        public void DecrementFilesPersistency(List<int> fileIds) => Record("DecrementFiles " + string.Join(",", fileIds));
        public string GetJdfJmfDisk() => "/jdfjmf";
        /// <summary>
        /// The callback runs before this method returns.
        /// </summary>
        public void GetFileRecoverySession(IFileRecoveryListener listener) => listener.FileRecoveryAvailable(this);

        /// <summary>
        /// HashSet.Add returns false for a duplicate, so only the first claim of an id succeeds.
        /// </summary>
        public bool TryIncrementFilePersistency(int fileId) => mClaimed.Add(fileId);

        public void RecoverAllFilesOfType(FileType type, IFilesRecoveredListener listener) {
            // The crash flag is true only for Spool, and the final flag only on the last chunk;
            // with Chunks empty, the listener is never called.
            for (int i = 0; i < Chunks.Count; i++) {
                listener.FilesRecovered(Chunks[i], type == FileType.Spool, i == Chunks.Count - 1);
            }
        }
    }

    public class RecordingFile : IFile {
        private readonly RecordingFilemanager mOwner;
        private readonly int mId;

        public RecordingFile(RecordingFilemanager owner, int id) {
            mOwner = owner;
            mId = id;
        }

        public bool OpenFile(OpenMode mode, out string filename) {
            filename = mOwner.Record($"Open {mId} {mode}");
            // Opening succeeds for every mode except ExclusiveRead.
            return mode != OpenMode.ExclusiveRead;
        }

        public void Close(OpenMode mode) => mOwner.Record($"Close {mId} {mode}");
    }

    /// <summary>The client's listeners: claims file 5 twice and collects what is recovered.</summary>
    public class RecordingListener : IFileRecoveryListener, IFilesRecoveredListener {
        public readonly List<bool> Claims = new List<bool>();
        public readonly List<(List<RecoveredFile>, bool, bool)> Received = new List<(List<RecoveredFile>, bool, bool)>();

        public void FileRecoveryAvailable(IFileRecoverySession session) {
            Claims.Add(session.TryIncrementFilePersistency(5));
            Claims.Add(session.TryIncrementFilePersistency(5));
            // With the manager above, Claims ends as true then false, since the repeated claim is
            // refused.
            session.RecoverAllFilesOfType(FileType.Spool, this);
        }

        public void FilesRecovered(List<RecoveredFile> recoveredFilesChunk, bool crashOccured, bool allFilesRecovered) =>
            Received.Add((recoveredFilesChunk, crashOccured, allFilesRecovered));
    }
}

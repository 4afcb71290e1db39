// Stand-in for the file manager service that clients of this library talk to: IFilemanager and
// IFileRecoverySession over the real files of one folder, a sub-folder per FileType.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Ixvera.IFace.Filemanageri;

namespace FileManagerService {
    public class FileManagerService : IFilemanager, IFileRecoverySession {
        private const int CHUNK_SIZE = 4;

        private readonly string mFolder;
        /// <summary>Present while the service runs, so a start that finds it follows a crash.</summary>
        private readonly string mRunningMarker;
        private readonly bool mCrashOccured;
        private readonly Dictionary<int, ServiceFile> mFiles = new Dictionary<int, ServiceFile>();
        private readonly Dictionary<int, int> mPersistency = new Dictionary<int, int>();
        private readonly Dictionary<FileType, List<RecoveredFile>> mRecovered = new Dictionary<FileType, List<RecoveredFile>>();
        private readonly HashSet<int> mUnclaimed = new HashSet<int>();
        private readonly List<string> mClients = new List<string>();
        private int mLastId;

        /// <summary>The files already in the folder are the ones a recovery session reports.</summary>
        public FileManagerService(string folder) {
            mFolder = Path.GetFullPath(folder);
            Directory.CreateDirectory(mFolder);
            mRunningMarker = Path.Combine(mFolder, "running");
            mCrashOccured = File.Exists(mRunningMarker);
            File.WriteAllText(mRunningMarker, "");
            foreach (FileType type in Enum.GetValues<FileType>()) {
                mRecovered[type] = new List<RecoveredFile>();
                string typeFolder = Path.Combine(mFolder, type.ToString());
                IEnumerable<string> paths = Directory.Exists(typeFolder) ? Directory.GetFiles(typeFolder) : new string[0];
                foreach (string path in paths) {
                    if (!int.TryParse(Path.GetFileName(path).Split('_')[0], out int id)) {
                        continue;
                    }
                    mFiles[id] = new ServiceFile(path);
                    mUnclaimed.Add(id);
                    mLastId = Math.Max(mLastId, id);
                    double fileTime = (File.GetLastWriteTimeUtc(path) - DateTime.UnixEpoch).TotalSeconds;
                    mRecovered[type].Add(new RecoveredFile { Id = id, FileName = path, FileTime = fileTime });
                }
            }
        }

        public void Stop() => File.Delete(mRunningMarker);

        public void RegisterClient(string name) {
            lock (this) {
                mClients.Add(name);
            }
            Console.WriteLine("Client registered: " + name);
        }

        public IFile GetFile(int id) {
            lock (this) {
                return mFiles.TryGetValue(id, out ServiceFile file) ? file : throw new ArgumentException("No file with id " + id);
            }
        }

        public IFile CreateFile(FileType type, out int fileId) => CreateFileWithName(type, "unnamed", out fileId);

        public IFile CreateFileWithName(FileType type, string name, out int fileId) {
            lock (this) {
                fileId = ++mLastId;
                return mFiles[fileId] = new ServiceFile(GetFileName(type, name, fileId));
            }
        }

        public string GetFileName(FileType type, string name, int id) => Path.Combine(mFolder, type.ToString(), id + "_" + Path.GetFileName(name));

        public void IncrementFilePersistency(int fileId) {
            lock (this) {
                mPersistency[fileId] = mPersistency.GetValueOrDefault(fileId) + 1;
            }
        }

        /// <summary>When the count falls back to zero, the file is deleted.</summary>
        public void DecrementFilePersistency(int fileId) {
            lock (this) {
                if (!mPersistency.TryGetValue(fileId, out int count)) {
                    return;
                }
                if (count > 1) {
                    mPersistency[fileId] = count - 1;
                    return;
                }
                mPersistency.Remove(fileId);
                if (mFiles.Remove(fileId, out ServiceFile file)) {
                    File.Delete(file.Path);
                }
            }
        }

        public void DecrementFilesPersistency(List<int> fileIds) => fileIds.ForEach(DecrementFilePersistency);

        public string GetJdfJmfDisk() => Path.Combine(mFolder, FileType.Jdfjmf.ToString());

        public void GetFileRecoverySession(IFileRecoveryListener listener) => listener.FileRecoveryAvailable(this);

        public bool TryIncrementFilePersistency(int fileId) {
            lock (this) {
                if (!mUnclaimed.Remove(fileId)) {
                    return false;
                }
                IncrementFilePersistency(fileId);
                return true;
            }
        }

        public void RecoverAllFilesOfType(FileType type, IFilesRecoveredListener listener) {
            List<RecoveredFile> files = mRecovered[type];
            for (int start = 0; start == 0 || start < files.Count; start += CHUNK_SIZE) {
                listener.FilesRecovered(files.Skip(start).Take(CHUNK_SIZE).ToList(), mCrashOccured, start + CHUNK_SIZE >= files.Count);
            }
        }
    }

    /// <summary>One file of the folder; the file name handed out is its path.</summary>
    public class ServiceFile : IFile {
        private bool mExclusive;

        public ServiceFile(string path) {
            Path = path;
        }

        public string Path { get; }

        public bool OpenFile(OpenMode mode, out string filename) {
            filename = Path;
            lock (this) {
                switch (mode) {
                    case OpenMode.Write:
                        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
                        File.Open(Path, FileMode.OpenOrCreate).Dispose();
                        return true;
                    case OpenMode.ExclusiveRead:
                        if (!File.Exists(Path) || mExclusive) {
                            return false;
                        }
                        return mExclusive = true;
                    default:
                        return File.Exists(Path);
                }
            }
        }

        public void Close(OpenMode mode) {
            lock (this) {
                if (mode == OpenMode.ExclusiveRead) {
                    mExclusive = false;
                }
            }
        }
    }
}

using System.Collections.Generic;

using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Filemanageri {
    /// <summary>
    /// Main file manager service; files are identified by int ids and returned as remote IFile
    /// handles.
    /// </summary>
    public interface IFilemanager {
        void RegisterClient(string name);
        IFile GetFile(int id);
        IFile CreateFile(FileType type, out int fileId);
        IFile CreateFileWithName(FileType type, string name, out int fileId);
        string GetFileName(FileType type, string name, int id);
        void IncrementFilePersistency(int fileId);
        void DecrementFilePersistency(int fileId);
        void DecrementFilesPersistency(List<int> fileIds);
        string GetJdfJmfDisk();
        void GetFileRecoverySession(IFileRecoveryListener listener);
    }
}

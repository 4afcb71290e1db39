/*
 * Contract to raise a file's persistency by id, or to recover all files of one FileType to a
 * listener.
 */
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Filemanageri {
    public interface IFileRecoverySession {
        bool TryIncrementFilePersistency(int fileId);
        void RecoverAllFilesOfType(FileType type, IFilesRecoveredListener listener);
    }
}

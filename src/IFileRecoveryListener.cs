/*
 * Callback contract with one method that receives an IFileRecoverySession.
 */
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Filemanageri {
    public interface IFileRecoveryListener {
        void FileRecoveryAvailable(IFileRecoverySession session);
    }
}

/*
 * Callback receiving a list of recovered files with crash and completion flags;
 * FilesRecoveredListenerStub decodes the calls to it.
 */
using System.Collections.Generic;

using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Filemanageri {
    public interface IFilesRecoveredListener {
        void FilesRecovered(List<RecoveredFile> recoveredFilesChunk, bool crashOccured, bool allFilesRecovered);
    }
}

/*
 * File contract that FileProxy forwards over the connection and FileStub serves locally.
 */
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Filemanageri {
    public interface IFile {
        bool OpenFile(OpenMode mode, out string filename);
        void Close(OpenMode mode);
    }
}

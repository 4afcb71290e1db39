/*
 * Open modes, sent as int values: Write 0, Read 1, ExclusiveRead 2.
 */
namespace Ixvera.IFace.Filemanageri {
    public enum OpenMode {
        Write,
        Read,
        ExclusiveRead
    }
}

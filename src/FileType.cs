/*
 * File categories, sent as their int values: Bitmap 0, Spool 1, Jdfjmf 2.
 */
namespace Ixvera.IFace.Filemanageri {
    public enum FileType {
        Bitmap,
        Spool,
        Jdfjmf
    }
}

/*
 * Holds one recovered file's id, name and time, compared field by field. == and Equals match when
 * all three fields agree, and GetHashCode combines the same fields so that equal objects hash
 * alike.
 */
using System.Linq;
using System.Text;

using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Filemanageri {
    public class RecoveredFile {
        /// <summary>Default constructor for RecoveredFile</summary>
        public RecoveredFile() {}

        /// <summary>Copy constructor for RecoveredFile</summary>
        public RecoveredFile(RecoveredFile orig) {
            // Copies the three values, and FileName shares the same immutable string.
            Id = orig.Id;
            FileName = orig.FileName;
            FileTime = orig.FileTime;
        }

        // Fields (public for simple C# access from C++)
        public int Id { get; set; }
        /// <summary>
        /// Defaults to an empty string, so it is null only when set that way explicitly;
        /// GetHashCode and ToString both handle null.
        /// </summary>
        public string FileName { get; set; } = "";
        public double FileTime { get; set; }

        public override int GetHashCode() {
            int result = 0;
            result ^= Id.GetHashCode();
            if (FileName != null) {
                result ^= FileName.GetHashCode();
            }
            result ^= FileTime.GetHashCode();
            return result;
        }

        public override bool Equals(object obj) => (obj is RecoveredFile) && (this == (RecoveredFile)obj);

        public static bool operator == (RecoveredFile lhs, RecoveredFile rhs) {
            // Covers the same object and two nulls; after this check, a single null operand means
            // not equal.
            if (ReferenceEquals(lhs, rhs)) {
                return true;
            }

            if ((object)lhs == null || (object)rhs == null) {
                return false;
            }

            
            // The non-short-circuit & evaluates all three comparisons. A NaN FileTime never equals
            // itself under double ==.
            return
                (lhs.Id == rhs.Id) &
                (lhs.FileName == rhs.FileName) &
                (lhs.FileTime == rhs.FileTime);
    
        }

        public static bool operator != (RecoveredFile lhs, RecoveredFile rhs) => !(lhs == rhs);

        public override string ToString() {
            StringBuilder result = new StringBuilder();
            result.Append("RecoveredFile");
    
            // For example, Id 5, FileName a.bmp and FileTime 1.5 give "RecoveredFile; id=5;
            // fileName=a.bmp; fileTime=1.5", with the number format depending on the current
            // culture.
            result.Append("; id=");
            result.Append(Id.ToString());
            if (FileName != null) {
                result.Append("; fileName=");
                result.Append(FileName);
            }
            else {
                result.Append("; fileName='none'");
            }
            result.Append("; fileTime=");
            result.Append(FileTime.ToString());
            return result.ToString();
        }
    }
}

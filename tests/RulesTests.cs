/*
 * Checks that both list decoders reject a negative element count and that RecoveredFile equality,
 * copying and hashing agree, including null and NaN cases.
 */
using System;
using System.IO;

using Ixvera.IFace.Filemanageri;
using Xunit;

namespace Filemanageri.Tests {
    public class RulesTests {
        [Fact]
        public void ListMarshallersRejectANegativeCount() {
            byte[] negative = BitConverter.GetBytes(-1);
            // The reader holds only the count's four bytes, and the remaining arguments are null,
            // so the decoder must throw on the count alone.
            Assert.Throws<InvalidDataException>(() => FilesListMarshaller.Decode(new BinaryReader(new MemoryStream(negative)), null, null));
            Assert.Throws<InvalidDataException>(() => RecoveredFilesListMarshaller.Decode(new BinaryReader(new MemoryStream(negative)), null, null));
        }

        [Fact]
        public void RecoveredFileEqualityCopyAndHash() {
            var file = new RecoveredFile { Id = 4, FileName = null, FileTime = 2.5 };
            var copy = new RecoveredFile(file);
            Assert.True(copy == file);
            Assert.True(copy.Equals(file));
            Assert.Equal(file.GetHashCode(), copy.GetHashCode());
            // A null name and an empty name must compare as different.
            Assert.True(file != new RecoveredFile { Id = 4, FileName = "", FileTime = 2.5 });
            Assert.False(file == null);
            Assert.True((RecoveredFile)null == null);

            var notANumber = new RecoveredFile { Id = 4, FileTime = double.NaN };
            RecoveredFile same = notANumber;
            Assert.True(same == notANumber);
            // A copy holding a NaN FileTime must not be equal, while the same reference still is.
            Assert.False(notANumber == new RecoveredFile(notANumber));
        }
    }
}

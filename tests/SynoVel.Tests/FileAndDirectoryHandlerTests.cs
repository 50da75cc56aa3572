/*
 * Checks that FileAndDirectoryHandler keeps one entry per added file or folder and skips a path
 * added twice. A folder's entry sums the sizes of all nested files. Each file on disk maps to the
 * name the recipient sees, with forward slashes under the folder's name.
 */
using System.IO;
using System.Linq;
using SynoVel.Common;
using Xunit;

namespace SynoVel.Tests
{
    public class FileAndDirectoryHandlerTests
    {
        [Fact]
        public void FileAndFolderGiveTheirFilesWithTheNamesTheRecipientSees()
        {
            var root = SolnoTiaTests.NewFolder();
            var single = SolnoTiaTests.WriteFile(root, "single.txt", 10);
            var folder = Path.Combine(root, "Photos");
            Directory.CreateDirectory(Path.Combine(folder, "2020"));
            var top = SolnoTiaTests.WriteFile(folder, "top.jpg", 100);
            var nested = SolnoTiaTests.WriteFile(Path.Combine(folder, "2020"), "nested.jpg", 1000);

            var handler = new FileAndDirectoryHandler();
            handler.AddFileOrDirectory(single);
            handler.AddFileOrDirectory(folder);
            handler.AddFileOrDirectory(single);

            // Adding the same file again leaves two entries: one for the file and one for the
            // folder. The sizes are 10 + 100 + 1000 = 1110.
            Assert.Equal(2, handler.fileList.Count);
            Assert.Equal(1110, handler.fileList.Sum(f => f.Size));
            Assert.Equal(3, handler.fileList.Sum(f => f.FilesOnDisk.Count));
            var files = handler.GetFilesAsDictionary();
            Assert.Equal("single.txt", files[single]);
            Assert.Equal("Photos/top.jpg", files[top]);
            Assert.Equal("Photos/2020/nested.jpg", files[nested]);
        }
    }
}

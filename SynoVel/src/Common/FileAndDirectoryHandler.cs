using System.Collections.Generic;
using System.Linq;
using SynoVel.dorvelix;

namespace SynoVel.Common
{
    /// <summary>
    /// The files and folders of a new transfer.
    /// </summary>
    public class FileAndDirectoryHandler
    {
        public List<DorvelixFile> fileList = new List<DorvelixFile>();

        public void AddFileOrDirectory(string path)
        {
            AddFileOrDirectory(new DorvelixFile(path));
        }

        /// <summary>
        /// A path that is in the list already is not added again.
        /// </summary>
        public void AddFileOrDirectory(DorvelixFile file)
        {
            if (fileList.All(f => f.Path != file.Path))
            {
                fileList.Add(file);
            }
        }

        /// <summary>
        /// Every file to upload: its path on disk, and the name the recipient sees.
        /// </summary>
        public Dictionary<string, string> GetFilesAsDictionary()
        {
            var files = new Dictionary<string, string>();
            foreach (var file in fileList.SelectMany(f => f.GetFilesAsDictionary()))
            {
                files[file.Key] = file.Value;
            }
            return files;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SynoVel.dorvelix
{
    /// <summary>
    /// A file or a folder added to a new transfer. A folder stands for every file under it, and
    /// raises DataChanged when its contents change.
    /// </summary>
    public class DorvelixFile
    {
        private readonly FileSystemWatcher watcher;

        public event Action DataChanged;

        public string Path { get; private set; }
        public string Name { get; private set; }
        public long Size { get; private set; }
        public List<string> FilesOnDisk { get; private set; }

        public DorvelixFile(string path)
        {
            Path = System.IO.Path.GetFullPath(path).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            Name = System.IO.Path.GetFileName(Path);
            Refresh();
            if (Directory.Exists(Path))
            {
                watcher = new FileSystemWatcher(Path) { IncludeSubdirectories = true };
                watcher.Created += Changed;
                watcher.Deleted += Changed;
                watcher.Changed += Changed;
                watcher.Renamed += Changed;
                watcher.EnableRaisingEvents = true;
            }
        }

        private void Changed(object sender, FileSystemEventArgs e)
        {
            Refresh();
            DataChanged?.Invoke();
        }

        private void Refresh()
        {
            var listed = Directory.Exists(Path) ? Directory.GetFiles(Path, "*", SearchOption.AllDirectories).ToList() : new List<string> { Path };
            // A file that is gone since the listing is left out; Exists keeps the size it read.
            var files = listed.Select(f => new FileInfo(f)).Where(f => f.Exists).ToList();
            FilesOnDisk = files.Select(f => f.FullName).ToList();
            Size = files.Sum(f => f.Length);
        }

        /// <summary>
        /// Each file on disk with the name the recipient sees: a file's own name, or for a file in
        /// a folder its path from the folder on, for example "Photos/2020/a.jpg".
        /// </summary>
        public Dictionary<string, string> GetFilesAsDictionary()
        {
            var folder = System.IO.Path.GetDirectoryName(Path);
            return FilesOnDisk.ToDictionary(f => f, f => f.Substring(folder.Length).TrimStart(System.IO.Path.DirectorySeparatorChar).Replace(System.IO.Path.DirectorySeparatorChar, '/'));
        }
    }
}

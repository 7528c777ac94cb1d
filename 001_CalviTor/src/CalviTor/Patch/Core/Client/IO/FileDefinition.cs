using System;
using System.IO;

namespace CalviTor.Patch.Core.Client.IO
{
    /// <summary>
    /// One file of a build, as listed in its build.json. A file tagged with a game or audio
    /// language belongs to that language only; untagged files belong to every install.
    /// </summary>
    public class FileDefinition
    {
        public string RelativePath { get; set; }
        public long Size { get; set; }
        public string Hash { get; set; }
        public FileAttributes Attributes { get; set; } = FileAttributes.Normal;
        public DateTime LastWriting { get; set; }
        public string GameLanguage { get; set; }
        public string AudioLanguage { get; set; }
    }
}

/*
 * Holds one worker's state: a reusable byte buffer, a link to the shared context, and an output
 * stream for each entry it has written to. GetStream opens an entry's destination file the first
 * time one of its chunks asks and reuses that stream afterwards. Clear flushes and disposes every
 * stream it holds.
 */
using System.Collections.Generic;
using System.IO;
using CalviTor.Patch.Core.Client.IO;
using CalviTor.Patch.Core.IO;

namespace CalviTor.Patch.Core.Client.Advanced.IO.Chunked
{
    public class DownloaderContext
    {
        public DownloaderSharedContext SharedContext { get; private set; }
        public Dictionary<DownloadEntry, Stream> Streams { get; private set; }
        public byte[] Buffer { get; private set; }

        public DownloaderContext(DownloaderSharedContext sharedContext, byte[] buffer)
        {
            SharedContext = sharedContext;
            Buffer = buffer;
            Streams    = new Dictionary<DownloadEntry, Stream>();
        }

        public Stream GetStream(DownloadableChunk chunk, IFileSystem fileSystem)
        {
            EnsureStream(chunk, fileSystem);
            return Streams[chunk.DownloadEntry];
        }

        private void EnsureStream(DownloadableChunk chunk, IFileSystem fileSystem)
        {
            if (Streams.ContainsKey(chunk.DownloadEntry))
            {
                return;
            }

            FilePath destinationFile = (FilePath) chunk.DownloadEntry.DestinationFile;
            
            // Creates the destination directory first so that opening the file cannot fail because
            // a parent folder is missing.
            fileSystem.CreateDirectory(fileSystem.GetDirectoryPath(destinationFile));

            // FileShare.ReadWrite allows other open streams on the same file to read and write at
            // the same time; OpenOrCreate keeps any bytes already there.
            Stream outputStream = fileSystem.GetFileStream(destinationFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

            // The file is sized to the entry's full length, so a chunk can be written at any
            // offset before the chunks ahead of it arrive.
            if (outputStream.Length != chunk.DownloadEntry.Definition.Size)
            {
                outputStream.SetLength(chunk.DownloadEntry.Definition.Size);
            }
            
            Streams.Add(chunk.DownloadEntry, outputStream);
        }

        /// <summary>
        /// Entries stay in Streams after their streams are disposed.
        /// </summary>
        public void Clear()
        {
            foreach (KeyValuePair<DownloadEntry, Stream> pair in Streams)
            {
                Stream outputStream = pair.Value;
                outputStream.Flush();
                outputStream.Dispose();
            }
        }
    }
}

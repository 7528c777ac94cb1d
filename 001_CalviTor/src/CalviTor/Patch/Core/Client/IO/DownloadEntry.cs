namespace CalviTor.Patch.Core.Client.IO
{
    /// <summary>
    /// A file to fetch from RemoteUrl into DestinationFile. Text downloads (index, build
    /// definition) have neither a destination nor a definition.
    /// </summary>
    public class DownloadEntry
    {
        public string RemoteUrl { get; }
        public string DestinationFile { get; }
        public FileDefinition Definition { get; }

        public DownloadEntry(string remoteUrl, string destinationFile = null, FileDefinition definition = null)
        {
            RemoteUrl = remoteUrl;
            DestinationFile = destinationFile;
            Definition = definition;
        }
    }
}

namespace CalviTor.Patch.Core.Client.IO
{
    public interface IDownloadSpeedMeter
    {
        /// <summary>
        /// Adds bytes received since the last call. Safe to call from any thread.
        /// </summary>
        void UpdateDownloadSpeed(long bytes);

        /// <summary>
        /// Turns the bytes counted since the previous tick into DownloadSpeed.
        /// </summary>
        void Tick();

        /// <summary>
        /// Bytes per second, as of the last tick.
        /// </summary>
        double DownloadSpeed { get; }

        string FormattedDownloadSpeed { get; }

        void Reset();
    }
}

/*
 * Downloads one file with BestHTTP streaming, keeps received fragments in memory and appends them
 * to a temporary file in batches of about 2 MiB, then checks size and hash and moves the result to
 * the final path. StartRequest asks SetupReconn for a resume point. If there is one, it sends a
 * Range request, and OnStreamingData must see the last 100 KiB already held come back before new
 * bytes are kept. OnDataReceived queues fragments and starts FlushSegments. OnRequestFinished
 * restarts, fails, or hands the remaining data to WaitDone. WaitDone writes that data, verifies
 * it, renames the file and calls Done, which completes Task once. Several threads share
 * streamedData, isFlusing, DownloadedBytes and tempFilePath.
 */
using BestHTTP;
using BestHTTP.PlatformSupport.Memory;
using CalviTor.Patch.Core.Client.IO;
using CalviTor.Patch.Core.IO;
using CalviTor.Patch.Core.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace CalviTor.Patch.Core.Client.Advanced.IO.BestHttp
{
    public class BestHttpRequest
    {

        /// <summary>
        /// The current BestHTTP request; every StartRequest replaces it, so Abort only reaches the
        /// latest one.
        /// </summary>
        public HTTPRequest request;

        /// <summary>
        /// The URI as given to the constructor; the backup URI is always rebuilt from it, and
        /// switching back restores it exactly.
        /// </summary>
        private Uri defaultUri;

        public Uri uri;

        /// <summary>
        /// Fragment size requested from BestHTTP, so the 2 MiB flush threshold in shouldFlush is
        /// reached after about sixteen full fragments.
        /// </summary>
        private const int ChunkSize = 128 * 1024;

        /// <summary>
        /// Timeouts end the request in a non-Finished state, which OnRequestFinished turns into a
        /// restart unless the device is offline.
        /// </summary>
        private static readonly TimeSpan connectTimeout = TimeSpan.FromSeconds(3);

        private static readonly TimeSpan requestTimeout = TimeSpan.FromMinutes(3);

        /// <summary>
        /// Size of the tail that a resumed request downloads again and compares byte for byte; it
        /// is also subtracted from a leftover temp file's length to get initialReportedSize.
        /// </summary>
        public const long RECONN_CHECK_SIZE = 100 * 1024;

        /// <summary>
        /// Seeded with the current millisecond (0 to 999); used both for sampling the backup URL
        /// and for random temp file suffixes.
        /// </summary>
        private static System.Random rand = new System.Random(DateTime.Now.Millisecond);

        /// <summary>
        /// 0 until Done runs once, then 1; IsDone reads it with CompareExchange(0, 0), which never
        /// changes the value.
        /// </summary>
        private int isDoneCalled = 0;
        public bool IsDone => Interlocked.CompareExchange(ref isDoneCalled, 0, 0) == 1;

        /// <summary>
        /// 超时或者下载失败时为false. 成功时为true
        /// </summary>
        public bool IsSuccess = false;

        //是否收到404错误，404时重试可能没有意义，可以直接终止下载
        public bool Is404 = false;

        //原来的uri是否有问题必须换成备用uri
        private bool usingBackupUri = false;

        /// <summary>
        /// Highest DownloadedBytes already passed to onChunkDownloaded; Done subtracts
        /// initialReportedSize from it to undo reported progress on failure.
        /// </summary>
        private long lastReportedProgress = 0;
        private long _downloadedBytes = 0;
        /// <summary>
        /// Only growth past lastReportedProgress is reported: with 300 reported, setting 500
        /// reports 200; setting 0 afterwards reports nothing and keeps 500, so bytes fetched again
        /// after a reset are only reported once the count passes 500.
        /// </summary>
        public long DownloadedBytes
        {
            get => _downloadedBytes;
            set
            {
                var dif = value - lastReportedProgress;
                if (dif > 0)
                {
                    onChunkDownloaded?.Invoke(dif);
                    lastReportedProgress = value;
                }

                _downloadedBytes = value;
            }
        }

        /// <summary>
        /// A slice of a pooled buffer received from BestHTTP; Free releases the whole array to
        /// BufferPool, so a segment must not be read after it is written or discarded.
        /// </summary>
        struct Segment
        {
            public byte[] data;
            public int index;
            public int length;
            public Segment(byte[] data, int index, int length)
            {
                this.data = data;
                this.index = index;
                this.length = length;
            }

            public void Free()
            {
                BufferPool.Release(data);
            }
        }

        /// <summary>
        /// Final destination; tempFilePath starts as filePath + ".tmp" and gets a random suffix
        /// after every reset in freeStreamedData.
        /// </summary>
        public string filePath;
        private string tempFilePath;
        private UpdatingContext context;
        /// <summary>
        /// A size of 0 skips the size check in WaitDone; an empty hash skips the hash check.
        /// </summary>
        private long expectedFileSize;
        private string expectedFileHash;
        /// <summary>
        /// Progress treated as already reported by a leftover temp file from an earlier run.
        /// </summary>
        private long initialReportedSize;
        /// <summary>
        /// Counts failed size or hash checks across restarts; the eleventh failure ends the
        /// download.
        /// </summary>
        private int wrongHashOrSizeRetryCount = 0;



        /// <summary>
        /// Passes false, which StartRequest only assigns to request.Priority; every later restart
        /// uses the default true.
        /// </summary>
        public void Start()
        {
            StartRequest(false);
        }

        /// <summary>
        /// Only prepares state; nothing is sent until Start is called.
        /// </summary>
        public BestHttpRequest(Uri uri, DownloadEntry downloadEntry, UpdatingContext context, string filePath, long expectedFileSize, string expectedFileHash,
            IDownloadSpeedMeter speedMeter,
            Action onRequestStartProcess, Action<long> onChunkDownloaded, Action onRequestSuccess)
        {
            this.uri = uri;
            this.downloadEntry = downloadEntry;
            this.defaultUri = uri;
            this.context = context;
            this.filePath = filePath;
            this.tempFilePath = filePath + ".tmp";
            this.expectedFileSize = expectedFileSize;
            this.expectedFileHash = expectedFileHash;
            this.speedMeter = speedMeter;
            this.onRequestStartProcess = onRequestStartProcess;
            this.onRequestSuccess = onRequestSuccess;
            this.onChunkDownloaded = onChunkDownloaded;

            // Example: a 5 MiB leftover temp file gives initialReportedSize = 5 MiB − 100 KiB;
            // when SetupReconn later sets DownloadedBytes to 5 MiB, only 100 KiB is reported.
            if (File.Exists(tempFilePath))
            {
                initialReportedSize = new FileInfo(tempFilePath).Length - RECONN_CHECK_SIZE;
                lastReportedProgress = initialReportedSize;
            }

            // The rate is a percentage: rand.Next(100) yields 0 to 99, so a rate of 30 sends about
            // 30% of downloads to the backup host and 100 sends all. The backup URI is made by
            // replacing REMOTE_URL text inside the full URI string.
            if (context.BACKUP_PATCH_URL_USE_RATE > 0 && rand.Next(100) < context.BACKUP_PATCH_URL_USE_RATE)
            {
                //使用备用url下载
                if (!string.IsNullOrEmpty(context.BACKUP_REMOTE_URL))
                {
                    var s = defaultUri.ToString();
                    s = s.Replace(context.REMOTE_URL, context.BACKUP_REMOTE_URL);
                    this.uri = new Uri(s);
                    usingBackupUri = true;
                }
            }

            // Completed only by Done, through SetResult or SetException.
            tcs = new TaskCompletionSource<BestHttpRequest>();
        }

        /// <summary>
        /// Throws away all progress: releases held segments, drops any pending resume check, sets
        /// DownloadedBytes to 0 (this reports nothing because the value drops) and deletes the temp
        /// file. It then switches to a fresh random temp name, so the next SetupReconn finds no
        /// file and starts from byte 0. A flush already running keeps writing to the old path it
        /// was given.
        /// </summary>
        private void freeStreamedData()
        {
            if (streamedData != null)
            {
                foreach (var s in streamedData)
                {
                    s.Free();
                }
                streamedData = null;
            }

            expectingReconnData = null;

            DownloadedBytes = 0;

            if (File.Exists(tempFilePath))
            {
                File.Delete(tempFilePath);
            }

            tempFilePath = string.Format("{0}_{1}.tmp", filePath, rand.Next());
        }

        /// <summary>
        /// Holds the bytes a ranged response must start with and the offset sent in the Range
        /// header; expectingFirstData shrinks as partial fragments match.
        /// </summary>
        class ReconnData
        {
            public Memory<byte> expectingFirstData;
            public long expectingFirstDataOffset;

            public ReconnData(Memory<byte> expectingFirstData, long expectingFirstDataOffset)
            {
                this.expectingFirstData = expectingFirstData;
                this.expectingFirstDataOffset = expectingFirstDataOffset;
            }
        }

        /// <summary>
        /// Picks the resume point. With segments in memory, the offset is DownloadedBytes minus the
        /// size of the tail taken from the last segment. Example: 3,000,000 bytes counted and a
        /// 131,072-byte last segment give a 102,400-byte check and offset 2,897,600. A temp file
        /// over 1 MiB is resumed from its last 100 KiB. A smaller file is deleted, and with no file
        /// the download starts at 0.
        /// </summary>
        private ReconnData SetupReconn()
        {
            // 等下了足够的数据后，再检测是否支持reconn
            if (streamedData != null && streamedData.Count > 0)
            {
                var last = streamedData.Last();
                // Only the last segment is used, so the check can be shorter than 100 KiB if that
                // segment is short.
                var checkSize = Math.Min(last.length, RECONN_CHECK_SIZE);
                var expectingFirstDataOffset = DownloadedBytes - checkSize;

                var expecting = new byte[checkSize];
                Array.Copy(last.data, last.index + last.length - checkSize, expecting, 0, checkSize);
                return new ReconnData(expecting, expectingFirstDataOffset);
            }
            else if(System.IO.File.Exists(tempFilePath)){
                var len = new System.IO.FileInfo(tempFilePath).Length;
                if(len > 1024*1024)
                {
                    Debug.LogFormat("检测到之前的tmp文件, 读取最后100k数据, 作为验证断点续传是否正确, {0}", tempFilePath);

                    var expecting = new byte[RECONN_CHECK_SIZE];
                    try
                    {
                        using (var stream = System.IO.File.OpenRead(tempFilePath))
                        {

                            // Positions the stream RECONN_CHECK_SIZE bytes before the end of the
                            // file so the read gets its tail.
                            stream.Seek(-expecting.Length, System.IO.SeekOrigin.End);
                            stream.Read(expecting, 0, expecting.Length);
                        }

                        var expectingFirstDataOffset = len - expecting.Length;
                        // Counts the whole file as downloaded; only the part above
                        // initialReportedSize reaches onChunkDownloaded.
                        DownloadedBytes = len;
                        return new ReconnData(expecting, expectingFirstDataOffset);
                    }
                    catch(Exception ex)
                    {
                        Debug.LogErrorFormat("读取之前的tmp文件出错, 当做没有tmp文件处理, {0}", ex);
                        // An unreadable temp file is deleted so the request starts from byte 0.
                        System.IO.File.Delete(tempFilePath);
                        DownloadedBytes = 0;
                        return null;
                    }
                }else{
                    System.IO.File.Delete(tempFilePath);
                    DownloadedBytes = 0;
                    return null;
                }
            }else{
                DownloadedBytes = 0;
                return null;
            }
        }

        /// <summary>
        /// Does nothing once done. Each attempt builds a fresh HTTPRequest with BestHTTP's own
        /// retries off; every retry in this class is a new call here, so SetupReconn runs again and
        /// picks up whatever data is still held.
        /// </summary>
        void StartRequest(bool retry = true)
        {
            if (IsDone)
            {
                return;
            }

            expectingReconnData = SetupReconn();

            request = new HTTPRequest(uri, HTTPMethods.Get, true, true, OnRequestFinished);
            request.MaxRetries = 0;
            request.ConnectTimeout = connectTimeout;
            request.Timeout = requestTimeout;
            request.StreamFragmentSize = ChunkSize;
            request.StreamChunksImmediately = false;
            request.MaxFragmentQueueLength = 1;
            request.Priority = retry;
            if (expectingReconnData != null)
            {
                // Asks for the bytes from the resume offset to the end of the file.
                request.SetRangeHeader(expectingReconnData.expectingFirstDataOffset);
            }

            // Per-request counter that shadows the field; it only feeds deltas to speedMeter, so
            // the re-downloaded check bytes also count toward speed.
            long lastReportedProgress = 0;
            request.OnDownloadProgress = (originalRequest, progress, length) =>
            {
                if (progress > lastReportedProgress)
                {
                    speedMeter?.UpdateDownloadSpeed(progress - lastReportedProgress);
                }
                lastReportedProgress = progress;
            };

            // Returning false keeps the fragment, which is stored as a Segment and released later;
            // returning true leaves the buffer to BestHTTP, which is done whenever the bytes are
            // discarded.
            request.OnStreamingData = (httpRequest, response, fragment, length) =>
            {
                // A non-zero Retries count means BestHTTP reissued the request itself, so the
                // stream position is unknown. The callbacks are cleared first so that aborting
                // does not also reach OnRequestFinished and start a second restart.
                if (httpRequest.Retries != 0)
                {
                    Debug.LogErrorFormat("竟然besthttp自己自动重试了request");
                    request.Callback = null;
                    request.OnDownloadProgress = null;
                    request.OnStreamingData = null;
                    request.Abort();
                    request.Dispose();
                    StartRequest();
                    return true;
                }

                // No pending check: this is either a fresh download or the overlap has already
                // matched, so every byte is kept.
                if (this.expectingReconnData == null)
                {
                    this.OnDataReceived(fragment, 0, length);
                    return false;
                }

                if (IsDone)
                {
                    return true;
                }

                // A missing Range or one starting at 0 means the server sent the whole file, so
                // held data is dropped and this fragment becomes the first of a fresh download;
                // freeStreamedData also clears expectingReconnData.
                var rangeHeader = response?.GetRange();
                if (rangeHeader == null || rangeHeader.FirstBytePos == 0)
                {
                    Debug.LogErrorFormat("下载时有期望的range, 但是resp里没有range. 从头开始下载的 {0}", uri);
                    freeStreamedData();
                    this.OnDataReceived(fragment, 0, length);
                    return false;
                }

                // The data starts at an unexpected position, so everything held is discarded and
                // the download restarts from 0.
                if (rangeHeader.FirstBytePos != expectingReconnData.expectingFirstDataOffset)
                {
                    Debug.LogErrorFormat("下载收到range头， 但是期望是从{0}开始的， 实际是从{1}到{2}", expectingReconnData.expectingFirstDataOffset,
                        rangeHeader.FirstBytePos, rangeHeader.LastBytePos);
                    request.Callback = null;
                    request.OnDownloadProgress = null;
                    request.OnStreamingData = null;
                    request.Abort();
                    request.Dispose();
                    freeStreamedData();
                    StartRequest();
                    return true;
                }

                var expectingSize = expectingReconnData.expectingFirstData.Length;
                // Example: with a 102,400-byte check and a 131,072-byte fragment, the first
                // 102,400 bytes are compared; on a match the other 28,672 are stored, starting at
                // offset 102,400.
                if (length >= expectingSize)
                {
                    if (expectingReconnData.expectingFirstData.Span.SequenceEqual(fragment.AsSpan(0, expectingSize)))
                    {
                        Debug.LogFormat("断点续传接上了: {0}", filePath);
                        expectingReconnData = null;
                        // A fragment that is exactly the overlap brings no new bytes, so it is
                        // handed back.
                        if (length == expectingSize)
                        {
                            return true;
                        }
                        else
                        {
                            this.OnDataReceived(fragment, expectingSize, length - expectingSize);
                            return false;
                        }
                    }
                    else
                    {
                        Debug.LogErrorFormat("断点续传收到的数据和期望的不一致. 重新下载. 废弃了{0}MB . {1}", DownloadedBytes / 1.0f / 1024 / 1024,
                            this.uri);
                        request.Callback = null;
                        request.OnDownloadProgress = null;
                        request.OnStreamingData = null;
                        request.Abort();
                        request.Dispose();
                        freeStreamedData();
                        StartRequest();
                        return true;
                    }
                }
                else
                {
                    // A short fragment is matched against the front of the expected bytes, and the
                    // rest waits for later fragments: 65,536 matched bytes out of 102,400 leave
                    // 36,864 to check.
                    if (expectingReconnData.expectingFirstData.Slice(0, length).Span.SequenceEqual(fragment.AsSpan(0, length)))
                    {
                        expectingReconnData.expectingFirstData = expectingReconnData.expectingFirstData.Slice(length);
                        return true;
                    }
                    else
                    {
                        Debug.LogErrorFormat("断点续传收到的数据和期望的不一致. 重新下载. 废弃的MB {0}. {1}", DownloadedBytes / 1.0f / 1024 / 1024,
                            this.uri);
                        request.Callback = null;
                        request.OnDownloadProgress = null;
                        request.OnStreamingData = null;
                        request.Abort();
                        request.Dispose();
                        freeStreamedData();
                        StartRequest();
                        return true;
                    }
                }
            };

            // The start callback is only hooked up when one was given.
            if (onRequestStartProcess != null)
            {
                request.OnRequestStart = (req) => { onRequestStartProcess.Invoke(); };
            }

            request.Send();
        }

        // 数据先保存在内存中, 保存如果大于一定值后, 开始写文件.
        // 写文件是异步的, 写时会占用 isFlusing 标志位.
        static bool shouldFlush(LinkedList<Segment> list)
        {
            // Needs at least two segments totalling 2 MiB or more, so a single huge segment never
            // triggers a flush; sixteen 131,072-byte segments make exactly 2,097,152 and do flush.
            if (list == null || list.Count <= 1)
            {
                return false;
            }
            long size = 0;
            foreach (var l in list)
            {
                size += l.length;
            }
            if (size >= 2 * 1024 * 1024)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 0/1 flag that lets one writer use the temp file at a time. OnDataReceived takes it
        /// before FlushSegments, which clears it when done; WaitDone holds it until the final write
        /// and rename finish. While it is held, new segments pile up in memory.
        /// </summary>
        int isFlusing = 0;
        LinkedList<Segment> streamedData;
        ReconnData expectingReconnData;
        private CalviTor.Patch.Core.Client.IO.DownloadEntry downloadEntry;

        /// <summary>
        /// Keeps the fragment buffer itself without copying. When a flush is due and the flag is
        /// free, all but the newest segment go to a background append. The newest segment stays in
        /// memory so SetupReconn always has a tail to check against.
        /// </summary>
        void OnDataReceived(byte[] segment, int offset, int length)
        {
            if (streamedData == null)
            {
                streamedData = new LinkedList<Segment>();
            }
            streamedData.AddLast(new Segment(segment, offset, length));
            DownloadedBytes += length;       // 为满足resumable, 收到数据后才能统计数量
            if (shouldFlush(streamedData) && 0 == Interlocked.CompareExchange(ref isFlusing, 1, 0))
            {
                var toSave = streamedData;
                var newestSegment = toSave.Last();
                toSave.RemoveLast();
                streamedData = new LinkedList<Segment>();
                streamedData.AddLast(newestSegment);
                // 开新线程 把 streamedData 完成后, write到 tmp里. 每次都append.
                FlushSegments(toSave, tempFilePath);
            }
        }

        /// <summary>
        /// Optional callbacks: the first runs when BestHTTP starts the request, the second runs
        /// once on success before Task completes, and the third receives progress deltas, which are
        /// negative when rolled back.
        /// </summary>
        private Action onRequestStartProcess = null;
        private Action onRequestSuccess = null;
        private Action<long> onChunkDownloaded = null;
        private TaskCompletionSource<BestHttpRequest> tcs;

        public Task Task => tcs.Task;
        private IDownloadSpeedMeter speedMeter;

        /// <summary>
        /// Only the first call acts and returns true; later calls return false without touching
        /// Task. Example of a rollback: with initialReportedSize 0 and 4 MiB reported, failure
        /// calls onChunkDownloaded with −4 MiB before Task faults with a WebException.
        /// </summary>
        bool Done(bool isSuccess, string failReason)
        {
            if (1 == Interlocked.CompareExchange(ref isDoneCalled, 1, 0))
            {
                return false;
            }
            IsSuccess = isSuccess;
            if (!isSuccess)
            {
                var progress = lastReportedProgress - initialReportedSize;
                if (progress > 0)
                {
                    onChunkDownloaded?.Invoke(-progress);
                }
                tcs.SetException(new WebException(string.Format("Download failed. {0}: ${1}", failReason, uri)));
            }
            else
            {
                onRequestSuccess?.Invoke();
                tcs.SetResult(this);
            }
            return true;
        }

        /// <summary>
        /// Final stage on a pool thread. It polls for the flush flag every 5 ms and gives up after
        /// more than 1000 tries, about five seconds or more. It then appends the last segments, or
        /// with null only requires that the temp file exists. Next it checks size and hash,
        /// replaces the final file, and restores the file's metadata.
        /// </summary>
        void WaitDone(LinkedList<Segment> segments)
        {
            Task.Run(() =>
            {
                var count = 0;
                while (1 == Interlocked.CompareExchange(ref isFlusing, 1, 0))
                {
                    Thread.Sleep(5);
                    count++;
                    if (count > 1000)
                    {
                        Done(false, string.Format("等待flush超时. {0}", uri));
                        return;
                    }
                }

                try
                {
                    var dir = Path.GetDirectoryName(tempFilePath);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    // 有给定需要写入的数据
                    if (segments != null)
                    {
                        using (FileStream f = File.Open(tempFilePath, FileMode.Append, FileAccess.Write, FileShare.Write))
                        {
                            foreach (var s in segments)
                            {
                                f.Write(s.data, s.index, s.length);
                                s.Free();
                            }
                        }
                    }
                    else if (!File.Exists(tempFilePath))
                    {
                        Done(false, "文件要改名时, 文件竟然不存在. " + tempFilePath);
                        return;
                    }

                    // With a size of 0 only the hash, if any, is checked.
                    if (expectedFileSize != 0)
                    {
                        var size = new FileInfo(tempFilePath).Length;
                        if (size != expectedFileSize)
                        {
                            wrongHashOrSizeRetryCount++;
                            // Mismatches one to ten delete the temp file and restart; the eleventh
                            // fails the download.
                            if (wrongHashOrSizeRetryCount > 10)
                            {
                                Done(false, string.Format("文件大小不对. 实际下载下来: {0},  正常应该: {1} {2}", size, expectedFileSize, uri));
                            }
                            else
                            {
                                File.Delete(tempFilePath);
                                // The reset and restart run through LauncherManager's Dispatcher
                                // instead of on this pool thread; returning afterwards still
                                // passes through the finally that clears the flag.
                                LauncherManager.Instance.Dispatcher.Invoke(() =>
                                {
                                    freeStreamedData();
                                    // Swaps hosts on each restart: backup goes back to the default
                                    // URI, and default moves to the backup when one is set,
                                    // otherwise it stays on the same URI.
                                    if (this.usingBackupUri)
                                    {
                                        //原来是备用url 现在换回原始url
                                        this.usingBackupUri = false;
                                        this.uri = this.defaultUri;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(this.context.BACKUP_REMOTE_URL))
                                        {
                                            var s = defaultUri.ToString();
                                            s = s.Replace(context.REMOTE_URL, context.BACKUP_REMOTE_URL);
                                            this.uri = new Uri(s);
                                            this.usingBackupUri = true;
                                        }
                                    }
                                    StartRequest();
                                });
                            }
                            return;
                        }
                    }

                    if (!string.IsNullOrEmpty(expectedFileHash))
                    {
                        // Hashes the whole temp file through context.FileSystem; the result must
                        // equal expectedFileHash exactly as a string.
                        var hash = Hashing.GetFileHash(tempFilePath, context.FileSystem);
                        if (hash != expectedFileHash)
                        {
                            wrongHashOrSizeRetryCount++;
                            if (wrongHashOrSizeRetryCount > 10)
                            {
                                Done(false, "文件hash不对. " + filePath + " 实际hash: " + hash + " 期望hash: " + expectedFileHash);
                            }
                            else
                            {
                                File.Delete(tempFilePath);
                                LauncherManager.Instance.Dispatcher.Invoke(() =>
                                {
                                    freeStreamedData();
                                    if (this.usingBackupUri)
                                    {
                                        //原来是备用url 现在换回原始url
                                        this.usingBackupUri = false;
                                        this.uri = this.defaultUri;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(this.context.BACKUP_REMOTE_URL))
                                        {
                                            var s = defaultUri.ToString();
                                            s = s.Replace(context.REMOTE_URL, context.BACKUP_REMOTE_URL);
                                            this.uri = new Uri(s);
                                            this.usingBackupUri = true;
                                        }
                                    }
                                    StartRequest();
                                });
                            }
                            return;
                        }
                    }

                    // 改名
                    dir = Path.GetDirectoryName(filePath);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    // File.Move throws when the destination exists, so any older copy is deleted
                    // first.
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    File.Move(tempFilePath, filePath);

                    // 修改文件属性为下载之前, 否则resume的话, 会被认为patch文件没有改变.
                    SetDefinition();

                    Debug.LogFormat("下载完成, 保存文件. {0}", filePath);

                    // Success is only reported after the rename and the metadata update.
                    Done(true, "");
                }
                catch (Exception ex)
                {
                    // Any I/O error here fails the download for good; no restart is attempted.
                    Done(false, string.Format("文件改名失败. {0} {1}", uri, ex));
                }
                finally
                {
                    // Always releases the flag, including after failures and scheduled restarts.
                    Interlocked.Exchange(ref isFlusing, 0);
                }
            });
        }

        /// <summary>
        /// Copies the attributes and last-write time from downloadEntry.Definition to the entry's
        /// path under the game folder. A failure of either is only logged, so the download still
        /// counts as a success.
        /// </summary>
        void SetDefinition()
        {
            var absolutePath = context.FileSystem.CombinePaths(context.Settings.GetGamePath(), downloadEntry.Definition.RelativePath);
            try
            {
                context.FileSystem.SetFileAttributes(absolutePath, downloadEntry.Definition.Attributes);
            }
            catch (Exception ex)
            {
                context.Logger.Error(
                    ex,
                    "Cannot set file attributes on [" + downloadEntry.Definition.RelativePath + "]: this could lead to unwanted behaviors..."
                );
            }

            try
            {
                context.FileSystem.SetLastWriteTime(absolutePath, downloadEntry.Definition.LastWriting);
            }
            catch (Exception ex)
            {
                context.Logger.Error(
                    ex,
                    $"Cannot set LastWriteTime [{downloadEntry.Definition.LastWriting}] on [{downloadEntry.Definition.RelativePath}]: this could lead to unwanted behaviors..."
                );
            }
        }

        /// <summary>
        /// 该方法内部会管理 isFlushing的变化, 需要该方法外部保证不invoke 多次.
        /// </summary>
        /// <param name="segments"></param>
        /// <param name="toFilePath"></param>
        void FlushSegments(LinkedList<Segment> segments, string toFilePath)
        {
            // Appends the segments in order to the path fixed at call time, freeing each one after
            // it is written. A write error ends the whole download through Done, and the flag is
            // cleared in every case.
            Task.Run(() =>
            {
                try
                {
                    var dir = Path.GetDirectoryName(toFilePath);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    using (FileStream f = File.Open(toFilePath, FileMode.Append, FileAccess.Write, FileShare.Write))
                    {
                        foreach (var s in segments)
                        {
                            f.Write(s.data, s.index, s.length);
                            s.Free();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Done(false, string.Format("写文件失败. {0} {1}", this.uri, ex));
                }
                finally
                {
                    Interlocked.Exchange(ref isFlusing, 0);
                }
            });
        }

        /// <summary>
        /// Used only for responses that were not streamed and for empty files. It writes straight
        /// to filePath through a "_tmp" file, or creates an empty file when there is no data, with
        /// no size or hash check, no flush flag and no SetDefinition call.
        /// </summary>
        void SaveFile(byte[] data, int length)
        {
            Task.Run(() =>
            {
                try
                {
                    var dir = Path.GetDirectoryName(filePath);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    if (data == null || length == 0)
                    {
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                        using (var f = File.Create(filePath))
                        {
                        }
                    }
                    else
                    {
                        var tmpFile = filePath + "_tmp";
                        if (File.Exists(tmpFile))
                        {
                            File.Delete(tmpFile);
                        }

                        using (FileStream fs = File.OpenWrite(tmpFile))
                        {
                            fs.Write(data, 0, length);
                        }

                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }

                        File.Move(tmpFile, filePath);
                    }

                    Done(true, "");
                }
                catch (Exception ex)
                {
                    Done(false, string.Format("写文件失败. {0} {1}", this.uri, ex));
                }
            });
        }

                /// <summary>
                /// Chooses among finishing, failing and retrying. Retries have no count limit, but
                /// an offline device or a 404 fails right away.
                /// </summary>
                void OnRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    // It doesn't mean that it's succeeded!
                    if (req.Exception != null)
                    {
                        if (Application.internetReachability == NetworkReachability.NotReachable)
                        {
                            Done(false, string.Format("没有网络, 下载返回exception: {0} {1}", this.uri, req.Exception.Message));
                        }
                        else
                        {
                            Debug.LogErrorFormat("下载返回exception，重试 {0} {1}", this.uri, req.Exception.Message);
                            StartRequest();
                        }
                    }
                    else if (!resp.IsSuccess)
                    {
                        // Is404 stays set once seen, so any later non-success status also fails
                        // without retrying.
                        if (resp.StatusCode == 404)
                        {
                            this.Is404 = true;
                        }

                        if (this.Is404 || (Application.internetReachability == NetworkReachability.NotReachable))
                        {
                            //404了重试是没有意义的
                            Done(false, string.Format("下载失败. StatusCode {0}-{1} {2}", resp.StatusCode, resp.Message, this.uri));
                        }
                        else
                        {
                            Debug.LogFormat("下载失败，重试 StatusCode {0}-{1} {2}", resp.StatusCode, resp.Message, this.uri);
                            // 416 means the requested range could not be served, so all held data
                            // is dropped and the next attempt sends no Range header.
                            if (resp.StatusCode == 416) // range错误
                            {
                                freeStreamedData();
                            }

                            StartRequest();
                        }
                    }
                    else
                    {
                        // With no held segments: an empty body saves an empty file when 0 bytes
                        // were expected, and otherwise WaitDone(null) verifies whatever the temp
                        // file already holds. A non-empty body is saved whole.
                        if (this.streamedData == null || streamedData.Count == 0)
                        {
                            var data = resp.Data;
                            if (data == null || data.Length == 0)
                            {
                                if (expectedFileSize == 0)
                                {
                                    SaveFile(null, 0);
                                }
                                else
                                {
                                    WaitDone(null);
                                }
                                break;
                            }

                            Debug.LogErrorFormat("竟然有request不是streaming模式. 大小{0}KB, {1}", data.Length / 1024, this.uri);
                            DownloadedBytes = data.Length;
                            SaveFile(data, data.Length);
                        }
                        else
                        {
                            // streamedData is cleared before WaitDone takes ownership of the list,
                            // so those segments are freed there and not by a later reset.
                            var s = streamedData;
                            streamedData = null;
                            WaitDone(s);
                        }
                    }
                    break;
                default:
                    // An abort after Done came from Abort, so it ends quietly; every other state,
                    // such as a timeout, an error or an abort while not done, restarts unless
                    // offline.
                    if (req.State == HTTPRequestStates.Aborted && IsDone)
                    {
                        break;
                    }
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        Done(false, string.Format("没有网络. 下载失败. Request Status {0} {1}", req.State, uri));
                    }
                    else
                    {
                        Debug.LogFormat("下载没有finished，重试: {0} {1}", uri, req.Exception?.Message);
                        StartRequest();
                    }
                    break;
            }
        }

        /// <summary>
        /// 标记成失败并停止. 没标记成功则会一直递归请求.
        /// </summary>
        public void Abort()
        {
            // Done runs first, so the abort reaches OnRequestFinished with IsDone already true and
            // does not restart; if the download is already done, the request is left alone.
            if (Done(false, "Aborted"))
            {
                request.Abort();
            }
        }
    }
}

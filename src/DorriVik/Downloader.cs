/*
 * Downloads one HTTP resource to a local file with resume support and reports through three
 * events. DownloadFile asks the server for the length, reuses a finished file of that length, and
 * otherwise writes into the path plus ".downloading", resuming from that file's length with a
 * range request and streaming the body in chunks while raising progress with a per-second speed.
 * DownloadFileSuccess checks the final length against the remote length, renames the temporary
 * file to the real path and raises downloadSuccess; errors along the way raise downloadFailure
 * instead. DownloadAsync runs the same work on a background thread, and Abort closes the shared
 * stream, response and request fields from outside.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

using System.Diagnostics;
using System.Windows.Forms;

namespace DorriVik {
    /// <summary>
    /// One instance is reused for every chunk of a download, so handlers see the same object change
    /// between calls.
    /// </summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        public long curValue;
        public long TotalValue;
        public string Speed;
        public string Url; // 下载地址
    }

    public class ResultEventArgs: EventArgs
    {
        public string msg;
        public string url; // URL
        public int result; // 0 表示 失败 1 表示 成功
    }

    public class Downloader
    {
        public event EventHandler<DownloadProgressEventArgs> UpdateProgressValue;
        public event EventHandler<ResultEventArgs> downloadSuccess;
        public event EventHandler<ResultEventArgs> downloadFailure;
        /// <summary>
        /// Appended to the target path for the partial file, which is renamed to the real path only
        /// after its length checks out.
        /// </summary>
        private const string Suffix = ".downloading";
        private FileStream writeStream;
        /// <summary>
        /// Replaced in the constructor by the configured cache length; a buffer of this size is
        /// allocated once per download.
        /// </summary>
        private int ByteSize = 1024 * 1024 * 100; // 读取缓冲区大小
        private HttpWebRequest req;
        private HttpWebResponse rsp;
        private Thread downloadThread;
        /// <summary>
        /// Set by GetHttpLength at the start of each DownloadFile and compared against the local
        /// length in DownloadFileSuccess; 0 means the length could not be obtained.
        /// </summary>
        private long remoteFileLength = 0; //远程文件的长度
        /// <summary>
        /// Reported as the url of every result event; each DownloadFile call overwrites it.
        /// </summary>
        private string curURL = "";
        /// <summary>
        /// Set only when a shorter partial file is resumed and never reset, so it keeps the value
        /// from an earlier resume.
        /// </summary>
        public float continuePercent = 0.0f;

        public Downloader() {
            ByteSize = ConfigMgr.Instance.GetCacheBufferLength(); 
        }

        public void DownloadFile(string url, string address)
        {
            curURL = url;
            string localfileReal = address; // 真实的本地地址也就是说文件真正保存的地方  
            string localfileWithsuffix = localfileReal + Suffix; // 本地下载的地址，先下载到这里,成功以后再改名  
            DownloadProgressEventArgs PVA = new DownloadProgressEventArgs();
            PVA.Url = url;           
            try
            {
                long SCount = 0;                 //上次下载的文件大小  

                #region 获取文件大小

                // An empty URL or path returns without raising either event, so listeners receive
                // no result.
                if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(localfileReal))
                {
                    return;
                }
                // GetHttpLength returns 0 on any exception or non-OK status, which is reported as
                // a failure here.
                this.remoteFileLength = this.GetHttpLength(url);
                if (this.remoteFileLength == 0)
                {
                    string msg = "下载失败，获取远程文件长度失败！";
                    Console.WriteLine(msg);
                    this.DownloadFailure(msg);
                    return;
                }
                
                // A finished file of the wrong size is deleted; one of the right size counts as
                // complete and goes to DownloadFileSuccess without any read.
                if (File.Exists(localfileReal) && new FileInfo(localfileReal).Length != this.remoteFileLength) {
                    File.Delete(localfileReal);
                }
                if (File.Exists(localfileReal)) {
                    Console.WriteLine("文件：" + localfileReal + " 已经存在！！！");
                    this.DownloadFileSuccess(localfileReal, localfileWithsuffix, url);
                    return;
                }

                // Partial file cases: longer than remote restarts from zero, equal is treated as
                // complete, shorter resumes; e.g. remote 1000 and partial 400 gives
                // continuePercent 0.4, a seek to 400 and a range starting at 400.
                if (File.Exists(localfileWithsuffix))  //如果文件存在  
                {
                    // OpenWrite keeps the existing bytes, which is what lets the download resume.
                    writeStream = File.OpenWrite(localfileWithsuffix);              //打开本地文件  
                    SCount = writeStream.Length;         //已下载的数据长度  
                    if (SCount > this.remoteFileLength) {
                        writeStream.Close();
                        File.Delete(localfileWithsuffix);
                        writeStream = new FileStream(localfileWithsuffix, FileMode.Create);
                        SCount = 0;
                    }
                    else if (SCount == this.remoteFileLength)
                    {
                        writeStream.Close();
                        this.DownloadFileSuccess(localfileReal, localfileWithsuffix, url);
                        return;
                    }
                    else
                    {
                        this.continuePercent = (float)((double)SCount / this.remoteFileLength);
                        writeStream.Seek(SCount, SeekOrigin.Begin);          //本地文件写入位置定位  
                    }
                }
                else {
                    writeStream = new FileStream(localfileWithsuffix, FileMode.Create);    //创建本地文件  
                }
                #endregion
                try {
                    req = (HttpWebRequest)HttpWebRequest.Create(url);   //打开网络连接  
                    // Timeout is in milliseconds, so 100 seconds for the response.
                    req.Timeout = 100000;
                    if (SCount > 0) {
                        // Requests bytes from SCount to the end, matching the seek position in the
                        // partial file.
                        req.AddRange(SCount);
                    }
                    rsp = (HttpWebResponse)req.GetResponse();
                    using (Stream SR = rsp.GetResponseStream())
                    {
                        byte[] by = new byte[ByteSize];  //缓冲数组  
                        long curValue = SCount; //当前读取下载完成的大小  
                        int CurSize = 0; //时间间隔内下载的文件大小  
                        int SpeedSize = 0; // 当前的下载速度
                        long PrevTime = GetTimeStamp();
                        long CurTime = PrevTime;
                        while (true)
                        {
                            try
                            {
                                // Read returns up to by.Length bytes and 0 at end of stream, which
                                // ends the loop.
                                CurSize = SR.Read(by, 0, by.Length);
                            }
                            catch (WebException we) {
                                var inner = we.InnerException;
                                string msg = string.Format("下载失败，信息：{0}， 状态：{1}\n {2}\n{3}\n{4}", we.Message,  we.Status, inner != null? inner.Message : null, we.StackTrace, we.Source);
                                Console.WriteLine(msg);
                                this.DownloadFailure(msg);
                                return;
                            }
                            catch (IOException e) {
                                var inner = e.InnerException;
                                string msg = "下载失败，IOException，信息：" + e.Message + "\n " + (inner != null ? inner.Message : null) + "\n" + e.StackTrace + "\n" + e.Source;
                                Console.WriteLine(msg);
                                this.DownloadFailure(msg);
                                return;
                            }
                            catch (Exception e) {
                                var inner = e.InnerException;
                                string msg = "下载失败，Exception，信息：" + e.Message + "\n " + (inner != null ? inner.Message : null) + "\n" + e.StackTrace + "\n" + e.Source;
                                Console.WriteLine(msg);
                                this.DownloadFailure(msg);
                                return;
                            }
                            if (CurSize <= 0) {
                                break;
                            }
                            writeStream.Write(by, 0, CurSize);
                            curValue += CurSize;  //当前下载长度  
                            Array.Clear(by, 0, by.Length);  //清空缓存

                            PVA.curValue = curValue; //文件长度  - long
                            PVA.TotalValue = this.remoteFileLength; // - long
                            // GetTimeStamp has whole-second resolution, so speed is recomputed
                            // once at least a second has passed, from the bytes gathered since;
                            // between updates PVA.Speed keeps its last value and is null before
                            // the first.
                            CurTime = GetTimeStamp();
                            SpeedSize += CurSize;
                            if (CurTime - PrevTime >= 1) {
                                PVA.Speed = this.GetFileTranSpeed(SpeedSize);
                                PrevTime = CurTime;
                                SpeedSize = 0;
                            }
                            
                            // Raised after every chunk on the downloading thread.
                            if (this.UpdateProgressValue != null)
                            {
                                this.UpdateProgressValue(this, PVA);
                            }
                        }
                    } 
                    
                }
                catch (WebException we)
                {
                    var inner = we.InnerException;
                    string msg = string.Format("下载失败，信息：{0}， 状态：{1}\n {2}\n{3}\n{4}", we.Message, we.Status, inner != null ? inner.Message : null, we.StackTrace, we.Source);
                    Console.WriteLine(msg);
                    this.DownloadFailure(msg);
                    return;
                }
                catch (IOException e)
                {
                    var inner = e.InnerException;
                    string msg = "下载失败，IOException，信息：" + e.Message + "\n " + (inner != null ? inner.Message : null) + "\n" + e.StackTrace + "\n" + e.Source;
                    Console.WriteLine(msg);
                    DownloadFailure(msg);
                    return;
                }
                catch (Exception e)
                {
                    var inner = e.InnerException;
                    string msg = "下载失败，Exception，信息：" + e.Message + "\n " + (inner != null ? inner.Message : null) + "\n" + e.StackTrace + "\n" + e.Source;
                    Console.WriteLine(msg);
                    DownloadFailure(msg);
                    return;
                }
                finally {
                    // Runs on both the return paths and normal completion, so the write stream is
                    // closed before DownloadFileSuccess opens and renames the file.
                    if (writeStream != null)
                    {
                        writeStream.Close();
                    }
                    if (rsp != null)
                    {
                        rsp.Close();
                    }
                    if (req != null)
                    {
                        req.Abort();
                    }
                }
                // Reached only after end of stream; a body shorter than remoteFileLength is turned
                // into a failure by the length check in DownloadFileSuccess.
                this.DownloadFileSuccess(localfileReal, localfileWithsuffix, url);
            }
            catch (Exception e)
            {
                var inner = e.InnerException;
                string msg = "下载失败，信息：" + e.Message + "\n " + (inner != null ? inner.Message : null) + "\n" + e.StackTrace + "\n" + e.Source;
                Console.WriteLine(msg);
                this.DownloadFailure(msg);
            } 
        }

        /// <summary>
        /// Fields are nulled so a later Abort, or DownloadFile's finally, skips them.
        /// </summary>
        public void Abort()
        {
            if (writeStream != null)
            {
                writeStream.Close();
                writeStream = null;
            }
            if (rsp != null)
            {
                rsp.Close();
                rsp = null;
            }
            if (req != null)
            {
                req.Abort();
                req = null;
            }
        }

        /// <summary>
        /// Validates whichever file holds the result: the real file if it exists, otherwise the
        /// partial file, which is then renamed; a length mismatch raises downloadFailure and no
        /// success events.
        /// </summary>
        private void DownloadFileSuccess(string localfileReal, string localfileWithSuffix, string url) {
            bool success = true;
            try {
                if (File.Exists(localfileReal))
                {
                    using (var writeStreamReal = new FileStream(localfileReal, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        if (writeStreamReal.Length != this.remoteFileLength)
                        {
                            string msg = string.Format("下载失败，文件长度不对，远程长度：{0}，本地长度：{1}", this.remoteFileLength, writeStreamReal.Length);
                            this.DownloadFailure(msg);
                            success = false;
                        }
                        else {
                            success = true;
                        }
                    }
                }
                else
                {
                    using (var writeStreamWithSuffix = new FileStream(localfileWithSuffix, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        if (writeStreamWithSuffix.Length != this.remoteFileLength)
                        {
                            string msg = string.Format("下载失败，文件长度不对，远程长度：{0}，本地长度：{1}", this.remoteFileLength, writeStreamWithSuffix.Length);
                            this.DownloadFailure(msg);
                            success = false;
                        }
                    }
                    if (!success) {
                        return;
                    }
                    FileInfo fi = new FileInfo(localfileWithSuffix);
                    // IO errors from opening or renaming are caught below and reported as
                    // failures.
                    fi.MoveTo(localfileReal);
                }
            }
            catch (IOException e)
            {
                var inner = e.InnerException;
                string msg = "下载成功，解析文件失败，信息：" + e.Message + "\n " + (inner != null ? inner.Message : null);
                this.DownloadFailure(msg);
                return;
            }
            if (success){
                if (this.UpdateProgressValue != null)
                {
                    DownloadProgressEventArgs PVA = new DownloadProgressEventArgs();
                    PVA.Url = url;
                    // Fixed 100 of 100 marks completion instead of byte counts.
                    PVA.curValue = 100; //文件长度
                    PVA.TotalValue = 100; //文件长度
                    PVA.Speed = "0Kb/s";
                    this.UpdateProgressValue(this, PVA);
                }
                if (this.downloadSuccess != null)
                {
                    ResultEventArgs rea = new ResultEventArgs();
                    rea.msg = "下载完成！！！";
                    // DownloadMgr compares this URL with its config URLs to choose how to proceed.
                    rea.url = curURL;
                    rea.result = 1;
                    this.downloadSuccess(this, rea);
                }
            }  

        }

        /// <summary>
        /// Raises downloadFailure with result 0 and the current URL; with no subscriber nothing
        /// happens.
        /// </summary>
        public void DownloadFailure(string msg) {
            if (this.downloadFailure != null)
            {
                ResultEventArgs rea = new ResultEventArgs();
                rea.msg = msg;
                rea.url = curURL;
                rea.result = 0;
                this.downloadFailure(this, rea);
            }
        }

        /// <summary>  
        /// 获取HTTP的大小  
        /// </summary>  
        /// <param name="url">URL</param>  
        /// <returns>文件大小</returns>  
        private long GetHttpLength(string url)
        {
            // Sends a full GET and reads only ContentLength before closing; exceptions, including
            // those raised for error status codes, are swallowed and give 0.
            long length = 0; //Http的长度  

            //打开网络连接  
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.Timeout = 100000;
                response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode == HttpStatusCode.OK) {
                    length = response.ContentLength;
                }
            }
            catch (Exception)
            {
            }
            finally {
                if (response != null) {
                    response.Close();
                }
                if (request != null) {
                    request.Abort();
                }
                
            }
            return length;
        }

        // 获取文件的下载速度
        private string GetFileTranSpeed(int size) {
            // Integer division truncates: 1,572,864 bytes gives "1Mb/s" and 2048 gives "2Kb/s",
            // while exactly 1,048,576 is not greater and gives "1024Kb/s".
            if (size > (1024 * 1024)) {
                return  (size / 1024 / 1024) +  "Mb/s";
            }
            if (size > 1024) {
                return (size / 1024) + "Kb/s";
            }

            return size + "b/s";
        }

        public long GetTimeStamp() {
            // Whole seconds since the Unix epoch in UTC; Convert.ToInt64 rounds the fractional
            // seconds to the nearest whole number.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
        }

        public void DownloadAsync(string url, string address)
        {
            // Each call makes a new thread and overwrites downloadThread; writeStream, req and rsp
            // are instance fields, so one Downloader serves one download at a time.
            this.downloadThread = new Thread(new ThreadStart(() => {
                this.DownloadFile(url, address);
            }));       //启动一个新线程，用于下载文件
            this.downloadThread.IsBackground = true;//IsBackground为true，进程会很快退出，如果线程不是后台线程（即为前台线程），进程会等待线程结束；
            this.downloadThread.Start();      //启动下载线程
        }
    }
}

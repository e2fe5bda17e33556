/*
 * Coordinates downloads for the Form1 window on top of one Downloader instance, forwarding its
 * progress, success and failure events to the form. StartDownloadProcessAsync runs one download at
 * a time and queues later requests, and each success starts the next queued entry; the form is
 * told once the queue is empty. A success for the download-config URL parses the config and
 * restarts the form's download flow, and a success for the dotNetDownloadUrl runs the downloaded
 * installer and waits for it before reporting. A failure clears the queue, recreates the
 * downloader after a ten-second pause and restarts through the form, up to maxRetryCount times,
 * before reporting failure. Handlers run on whichever thread runs the download, which is a
 * background thread for the async start methods.
 */
using System;
using System.Collections.Generic;

using System.Threading;

using System.Diagnostics;
using System.Windows.Forms;

namespace DorriVik
{
    /// <summary>
    /// Pairs a source URL with the local path it is saved to; used both as a queue entry and as the
    /// in-flight marker.
    /// </summary>
    public class DownloadInfo {
        public string Url;
        public string LocalPath;
        public DownloadInfo(string url, string localPath) {
            Url = url;
            LocalPath = localPath;
        }
    }
    class DownloadMgr
    {
        /// <summary>
        /// Receives every progress and result callback this manager forwards.
        /// </summary>
        public Form1 form;
        private Downloader asyncDownloader;
        private int maxRetryCount = 5; // 下载失败重试次数
        /// <summary>
        /// Counts failures since the last config-file success; it is reset only there, so failures
        /// of later files share one budget of maxRetryCount retries.
        /// </summary>
        private int retryCount = 0; // 重试次数
        /// <summary>
        /// Requests waiting because another download was in flight when StartDownloadProcessAsync
        /// was called.
        /// </summary>
        private Queue<DownloadInfo> mDownloadCache = new Queue<DownloadInfo>();
        /// <summary>
        /// Non-null while a download is in flight; both result handlers clear it first, so a start
        /// call made from them begins at once instead of queuing.
        /// </summary>
        private DownloadInfo mCurDownloadInfo = null;
        public DownloadMgr(Form1 f) {
            this.form = f;
            this.mDownloadCache.Clear();
            // Handlers must be attached before any start method runs, since those call
            // asyncDownloader directly.
            this.CreateAsyncDownloader();
        }
        private void UpdateProgressValue(object sender, EventArgs e)
        {
            DownloadProgressEventArgs PVA = (DownloadProgressEventArgs)e;
            this.form.SetDownloadProgress(PVA.curValue, PVA.TotalValue, PVA.Speed, PVA.Url);
        }

        private void DownloadSuccess(object sender, EventArgs e) {
            mCurDownloadInfo = null;
            ResultEventArgs rea = (ResultEventArgs)e;
            // Only the config file's success takes this branch: the config is parsed, download
            // switch 0 is enabled, the retry budget is refilled and the form starts its main
            // downloads.
            if (rea.url == ConfigMgr.Instance.GetDownloadConfigFileURL() && rea.result == 1)
            {
                ConfigMgr.Instance.ParseDownloadConfig();
                this.form.SetDownloadSwitch(0, true);
                retryCount = 0;
                this.form.StartDownload();
            }
            else {
                // Queued downloads come before the final report; because mCurDownloadInfo was just
                // cleared, the dequeued entry starts rather than being queued again.
                if (mDownloadCache.Count > 0) {
                    ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.DownloadSuccess);
                    var downloadInfo = mDownloadCache.Dequeue();
                    this.StartDownloadProcessAsync(downloadInfo.Url, downloadInfo.LocalPath);
                }
                else {
                    if (rea.url == ConfigMgr.Instance.GetValue("dotNetDownloadUrl") && rea.result == 1)
                    {
                        LogMgr.Instance.write("安装.Net运行库开始", true);
                        string path = ConfigMgr.Instance.GetDownloadSavePath();
                        string url = ConfigMgr.Instance.GetValue("dotNetDownloadUrl");
                        int index = url.LastIndexOf("/");
                        string fileName = url.Substring(index + 1, url.Length - index - 1);
                        Process proc = Process.Start(path + fileName);
                        // Blocks the download thread until the installer exits, so the form hears
                        // of success only after installation ends.
                        proc.WaitForExit();
                        LogMgr.Instance.write("安装.Net运行库结束", true);
                        ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.DownloadDotNetSuccess);
                        this.form.DownloadSuccess(rea.msg);
                    }
                    else {
                        ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.DownloadSuccess);
                        this.form.DownloadSuccess(rea.msg);
                    }
                }
            }           
        }

        private void DownloadFailure(object sender, EventArgs e)
        {
            mCurDownloadInfo = null;
            ResultEventArgs rea = (ResultEventArgs)e;
            if (retryCount < maxRetryCount)
            {
                // Pending requests are dropped here; the retry depends on form.StartDownload to
                // issue requests again.
                this.mDownloadCache.Clear();
                // Detaches this manager's handlers and closes the old downloader's stream,
                // response and request before a new one replaces it.
                this.AbortAsyncDownloadProcess();
                LogMgr.Instance.write(rea.msg, true);
                LogMgr.Instance.write("下载失败，关闭当前下载进程，准备重试！", true);
                Console.WriteLine(rea.msg);
                Console.WriteLine("下载失败，关闭当前下载进程，准备重试！");
                // Blocks the thread that raised the failure, the download thread for async starts,
                // for ten seconds before retrying.
                Thread.Sleep(10000);
                this.CreateAsyncDownloader();
                retryCount++;
                Console.WriteLine(string.Format("下载失败，开始第{0}次重试！", retryCount));
                LogMgr.Instance.write(string.Format("下载失败，开始第{0}次重试！", retryCount), true);
                this.form.StartDownload();
            }
            else
            {
                // Once retries are used up, the failure is classified by whether the URL contains
                // "dotNet".
                if (rea.url.Contains("dotNet"))
                {
                    ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.DownloadDotNetFail);
                }
                else {
                    ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.DownloadFail);
                }              
                this.form.DownloadFailure(rea.msg);
            }
        }

        /// <summary>
        /// Does nothing without a downloader; afterwards asyncDownloader stays null until
        /// CreateAsyncDownloader runs, so start methods and GetContinuePercent need that call
        /// first.
        /// </summary>
        public void AbortAsyncDownloadProcess()
        {
            if (this.asyncDownloader != null)
            {
                this.asyncDownloader.UpdateProgressValue -= new EventHandler<DownloadProgressEventArgs>(UpdateProgressValue);
                this.asyncDownloader.downloadSuccess -= new EventHandler<ResultEventArgs>(DownloadSuccess);
                this.asyncDownloader.Abort();
                this.asyncDownloader.downloadFailure -= new EventHandler<ResultEventArgs>(DownloadFailure);
                this.asyncDownloader = null;
            }
        }

        /// <summary>
        /// Replaces asyncDownloader outright; DownloadFailure calls AbortAsyncDownloadProcess first
        /// so the old instance is detached.
        /// </summary>
        public void CreateAsyncDownloader()
        {
            this.asyncDownloader = new Downloader();
            this.asyncDownloader.UpdateProgressValue += new EventHandler<DownloadProgressEventArgs>(UpdateProgressValue);
            this.asyncDownloader.downloadSuccess += new EventHandler<ResultEventArgs>(DownloadSuccess);
            this.asyncDownloader.downloadFailure += new EventHandler<ResultEventArgs>(DownloadFailure);
        }

        public void StartDownloadProcessAsync(string url, string address)
        {
            var downloadInfo = new DownloadInfo(url, address);
            // Starts immediately when nothing is in flight, otherwise queues; DownloadSuccess
            // drains the queue one entry per success.
            if (mCurDownloadInfo == null)
            {
                ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.DownloadDotNetStart);
                this.mCurDownloadInfo = downloadInfo;
                this.asyncDownloader.DownloadAsync(url, address);
            }
            else {
                this.mDownloadCache.Enqueue(downloadInfo);
            }          
        }

        /// <summary>
        /// Package and config starts bypass the queue and overwrite mCurDownloadInfo, so they begin
        /// even while another download runs.
        /// </summary>
        public void StartDownloadPackageProcessAsync(string url, string address)
        {
            LogMgr.Instance.write("开始从：" + url + "，下载包体到：" + address, true);
            this.mCurDownloadInfo = new DownloadInfo(url, address);
            this.asyncDownloader.DownloadAsync(url, address);
        }

        public void StartDownloadConfigProcess(string url, string address) {
            this.mCurDownloadInfo = new DownloadInfo(url, address);
            // DownloadFile runs on the caller's thread, so the config success handler, including
            // parsing and form.StartDownload, finishes before this returns.
            this.asyncDownloader.DownloadFile(url, address);
        }

        /// <summary>
        /// Fraction in 0..1 of bytes already on disk when a partial file was resumed, e.g. 250 of
        /// 1000 bytes gives 0.25.
        /// </summary>
        public float GetContinuePercent()
        {
            return this.asyncDownloader.continuePercent;
        }       
    }
}

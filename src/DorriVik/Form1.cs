/*
 * Runs a borderless launcher window through download, extraction and game start. The constructor
 * builds the download, extraction and message helpers, each handed this form, then calls
 * BeginLaunch on the message handler. StartDownload either fetches or parses the download config,
 * or cleans old files and starts the package download. The public methods SetDownloadProgress,
 * DownloadSuccess, SetUnZipProgress, UnzipSuccess and UnzipFailure are the entry points for
 * progress and results. Success chains to StartUnzipProcess and then RequestStartGameProcess. A
 * one-second counter, TimeCount, is shared by the progress code to time 10% milestones and to pace
 * a simulated early progress bar.
 */
using CspTools;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace DorriVik
{
    public class Form1 : Form
    {
        public Skin Skin;
        private DownloadMgr downloadMgr;
        private MultiThreadDownloadMgr mDownMgr;
        private WebgameMsgMgr webMsgMgr;
        /// <summary>
        /// Stage flags for StartDownload: index 0 is the config step, index 1 the package step.
        /// SetDownloadSwitch writes them by index.
        /// </summary>
        private bool[] downloadProcess = new bool[2];
        private R7zMgr r7zMgr;
        /// <summary>
        /// Set once the first resumed-download milestone has been time-scaled, so the scaling in
        /// SetDownloadProgressValue happens at most once.
        /// </summary>
        private bool continueFlag = false;
        ///<summary>
        /// 计时器
        /// </summary>
        System.Threading.Timer Mytimer;

        ///<summary>
        /// 计时统计
        /// </summary>
        private Int64 TimeCount = 0;

        ///<summary>
        /// 最后的用于速度计算的计时统计
        /// </summary>
        private Int64 lastCount = 0;
        /// <summary>
        /// TimeCount value at the last simulated-progress step, kept apart from lastCount so
        /// milestone timing and the one-second fake steps don't reset each other.
        /// </summary>
        private Int64 lastCount2 = 0;
        /// <summary>
        /// Simulated progress in percent units (0 to 20), shown instead of the real value while a
        /// package download is at or below 20%.
        /// </summary>
        private float fakeProcess;
        /// <summary>
        /// Marks which 10%..90% milestones of the package download have already been posted; only
        /// indexes 0 to 8 are used.
        /// </summary>
        private bool[] post = new bool[10];
        /// <summary>
        /// Same as post but for downloads whose url contains "dotNet", so the two downloads report
        /// their milestones independently.
        /// </summary>
        private bool[] dotNetPost = new bool[10];

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label speedLabel;
        private System.Windows.Forms.PictureBox barFront;
        private System.Windows.Forms.Label descLabel;
        private System.Windows.Forms.PictureBox barBackground;
        private System.Windows.Forms.PictureBox qqBtn;
        private System.Windows.Forms.PictureBox closeBtn;

        const int WM_SYSCOMMAND = 0x0112;
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        /// <summary>
        /// The order matters: the helpers are created before StartConnect, because StartConnect
        /// reads webMsgMgr.handler and only logs a failure if it is missing. The device mark is set
        /// from config before the device-init and start checks are posted.
        /// </summary>
        public Form1()
        {
            LogMgr.Instance.write("窗口初始化开始");
            this.InitializeComponent();
            System.Threading.Thread.Sleep(1000);
            PrineNor.DeviceInfoUtil.Init();
            PrineNor.DeviceInfoUtil.SetDeviceMark(ConfigMgr.Instance.GetGameConfig("DeviceMark"));
            ControlServerHelper.PostDeviceInit();
            ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.DownloaderStart);
            this.downloadMgr = new DownloadMgr(this);
            this.mDownMgr = new MultiThreadDownloadMgr(this);
            this.r7zMgr = new R7zMgr(this);
            this.webMsgMgr = new WebgameMsgMgr(this);
            StartConnect();
            LogMgr.Instance.write("窗口初始化成功");
        }

        /// <summary>
        /// Creates the Skin outside design mode and makes the form's own back colour transparent
        /// through TransparencyKey. It then centres the form in the primary screen's working area
        /// and places the Skin at the form's top-left corner.
        /// </summary>
        private void FormShow_Load(object sender, EventArgs e)
        {
            if (!this.DesignMode)
            {
                this.Skin = new Skin(this);
                this.BackgroundImage = null;
                this.TransparencyKey = this.BackColor;
                this.ShowInTaskbar = true;
            }
            Size sz = Screen.PrimaryScreen.WorkingArea.Size;
            // Example: with a 1920-pixel-wide working area and the 435-pixel-wide client, Left =
            // (1920 - 435) / 2 = 742 by integer division.
            this.Left = (sz.Width - this.Width) / 2;
            this.Top = (sz.Height - this.Height) / 2;
            this.WindowState = FormWindowState.Normal;
            this.Skin.Location = new Point(this.Location.X, this.Location.Y);
            this.Skin.Show();
        }

        private void minBtn_Click(object sender, EventArgs e)
        {
        }

        private void closeBtn_Click(object sender, EventArgs e)
        {
            Application.Exit();
            Environment.Exit(0);
        }

        private void onClickServerBtn(object sender, EventArgs e)
        {
            // 客服
            System.Diagnostics.Process.Start("https://support.example");
        }
        private void onClickQQBtn(object sender, EventArgs e)
        {
            // Q群
            System.Diagnostics.Process.Start("https://jq.qq.com/?_wv=1027&k=GROUP_KEY");
        }
        /// <summary>
        /// OK ends the process at once through Environment.Exit(0), so the cancel in
        /// Form1_FormClosing does not stop it. Cancel leaves the window open.
        /// </summary>
        private void onClickCloseBtn(object sender, EventArgs e)
        {
            // 关闭窗口
            DialogResult result = MessageBox.Show("是否退出?", "提示:", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            if (result == DialogResult.OK)
            {
                Environment.Exit(0);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// result is fixed to Cancel, so every normal close request gets e.Cancel = true and the
        /// window stays open. Leaving is done through onClickCloseBtn, which calls
        /// Environment.Exit.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult result = DialogResult.Cancel;
            if (result == DialogResult.OK)
            {
                e.Cancel = false;
                return;
            }
            else if (result == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }
        public delegate void SetProgressValueDelegate(long cur, long total, string speed, string url);
        /// <summary>
        /// Must run on the UI thread; SetDownloadProgress handles that. It rounds progress to two
        /// decimals and may post at most one 10% milestone per call. For package downloads it then
        /// swaps the shown value for the simulated value up to 20%, and finally sizes barFront
        /// against barBackground.
        /// </summary>
        private void SetDownloadProgressValue(long cur, long total, string speed, string url)
        {
            if (total == 0)//解决登录器初始total为0的时候出现一闪而过的属于0.0%进度
            {
                return;
            }
            bool isDotNetPost = url.Contains("dotNet");
            // Example: cur = 301 and total = 1000 give 0.301, rounded to 0.30.
            double per = System.Math.Round((cur * 1.0) / (total * 1.0), 2);

            speedLabel.Text = speed;
            for (int i = 0; i < 9; i++)
            {
                bool tp = false;
                if (isDotNetPost)
                {
                    tp = dotNetPost[i];

                }
                else
                {
                    tp = post[i];
                }
                // A milestone i matches when per is within 0.01 of (i + 1) * 10% and has not yet
                // been posted. With per = 0.30, i = 2 matches, so the 30% scene id
                // (DownloadToTenPercent + 2) is posted.
                if (System.Math.Abs(per - 0.1f * (i + 1)) <= 0.01f && !tp)
                {
                    TimeSpan ts1 = new TimeSpan(0, 0, (int)TimeCount);
                    TimeSpan ts2 = new TimeSpan(0, 0, (int)lastCount);
                    lastCount = TimeCount;
                    // Seconds since the previous milestone, or since the timer started, taken from
                    // the whole-second TimeCount.
                    double t1 = ts1.TotalSeconds - ts2.TotalSeconds;
                    int continuePercent = (int)(downloadMgr.GetContinuePercent() * 100);
                    if (continuePercent > 0 && !continueFlag)
                    {
                        LogMgr.Instance.write($"从 {continuePercent} 开始断点续传，原耗时：{t1}");
                        // On a resumed download the first interval is stretched to stand for a
                        // full 10% step. For example, continuePercent 43 gives 43 % 10 = 3, so a
                        // 20 s interval becomes 20 * 10 / 7 ≈ 28.57, posted as 28.
                        t1 = t1 * (10.0f / (10 - continuePercent % 10));
                        continueFlag = true;
                    }

                    if (isDotNetPost)
                    {
                        ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.DownloadDotNetToTenPercent + i, (int)t1);

                    }
                    else
                    {
                        ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.DownloadToTenPercent + i, (int)t1);
                    }
                    if (isDotNetPost)
                    {
                        dotNetPost[i] = true;
                        // The break stops after one milestone, so a jump past several marks in one
                        // update posts only the lowest unposted one that is within 0.01.
                        break;
                    }
                    else
                    {
                        post[i] = true;
                        break;
                    }

                }
            }
            // Once per elapsed TimeCount second, fakeProcess is seeded from the real percent if it
            // is still 0, then grows by 0.5 until it reaches 20. Example: a real 5% gives 5.5, and
            // ten seconds later 10.5. The shown per follows fakeProcess until the real value
            // passes 20%.
            if (!isDotNetPost)
            {
                if (Convert.ToInt32(per * 100) <= 20)
                {
                    TimeSpan ts1 = new TimeSpan(0, 0, (int)TimeCount);
                    TimeSpan ts2 = new TimeSpan(0, 0, (int)lastCount2);
                    if (ts1.TotalSeconds - ts2.TotalSeconds >= 1)
                    {
                        lastCount2 = TimeCount;
                        if (fakeProcess == 0)
                        {
                            fakeProcess = Convert.ToInt32(per * 100);
                        }
                        if (fakeProcess < 20)
                        {
                            fakeProcess += 0.5f;
                        }
                    }

                    per = fakeProcess / 100;
                }
            }


            this.descLabel.Text = "   " + per.ToString("P2");
            int s = 1;
            // The bar width is a whole-percent share of the background, at least 1 pixel. For
            // example, 45% of 226 gives 226 * 45 / 100 = 101 pixels by integer division.
            if (this.barBackground.Width * Convert.ToInt32(per * 100) / 100 > 1)
            {
                s = this.barBackground.Width * Convert.ToInt32(per * 100) / 100;
            }
            this.barFront.Visible = true;
            this.barFront.Width = s;
        }
        /// <summary>
        /// Same bar and label update as the download path but without milestones or simulation.
        /// speedLabel shows a fixed "extracting" text instead of a speed.
        /// </summary>
        private void SetUnzipProgressValue(long cur, long total)
        {
            if (total == 0)//解决登录器初始total为0的时候出现一闪而过的属于0.0%进度
            {
                return;
            }
            double per = System.Math.Round((cur * 1.0) / (total * 1.0), 2);
            speedLabel.Text = "解压中...";
            this.descLabel.Text = "   " + per.ToString("P2");
            int s = 1;
            if (this.barBackground.Width * Convert.ToInt32(per * 100) / 100 > 1)
            {
                s = this.barBackground.Width * Convert.ToInt32(per * 100) / 100;
            }
            this.barFront.Visible = true;
            this.barFront.Width = s;
        }
        /// <summary>
        /// Uses integer division, so 1,572,864 bytes gives "1MB", and 1,048,576 exactly gives
        /// "1024KB". Values up to 1024 are returned with no unit.
        /// </summary>
        private string GetFileTranSpeed(long size)
        {
            if (size > 1048576)
            {
                return (size / 1024 / 1024) + "MB";

            }
            else if (size > 1024)
            {
                return (size / 1024) + "KB";
            }
            else
            {
                return "" + size;
            }
        }
        public void DownloadFailure(string msg)
        {
            LogMgr.Instance.write("下载失败的回调！！" + msg);
            this.StopTimeStamp();
        }
        /// <summary>
        /// Logs the seconds since the last milestone and stops the timer. It then updates the local
        /// MD5 record and blocks the calling thread for 5 s before starting extraction.
        /// </summary>
        public void DownloadSuccess(string msg)
        {

            TimeSpan ts1 = new TimeSpan(0, 0, (int)TimeCount);
            TimeSpan ts2 = new TimeSpan(0, 0, (int)lastCount);
            lastCount = TimeCount;
            double t1 = ts1.TotalSeconds - ts2.TotalSeconds;
            LogMgr.Instance.write($"下载完成，耗时{t1}秒");
            this.StopTimeStamp();
            ConfigMgr.Instance.UpdateLocalMD5();
            System.Threading.Thread.Sleep(5000);
            this.StartUnzipProcess();
        }
        /// <summary>
        /// When called off the UI thread, Invoke re-enters this same method synchronously on the UI
        /// thread, where InvokeRequired is false and the update runs.
        /// </summary>
        public void SetDownloadProgress(long cur, long total, string speed, string url)
        {
            if (this.InvokeRequired)
            {
                SetProgressValueDelegate delegateFormShow = new SetProgressValueDelegate(SetDownloadProgress);
                this.Invoke(delegateFormShow, cur, total, speed, url);
            }
            else
            {
                SetDownloadProgressValue(cur, total, speed, url);
            }
        }
        public void StartUnzipProcess()
        {
            LogMgr.Instance.write("开始解压游戏进程！！！");

            string path = string.Format("{0}{1}", ConfigMgr.Instance.GetDownloadSavePath(), ConfigMgr.Instance.GetPackageName());
            // Strips the last three characters, meaning the ".7z" extension, to name the target
            // folder. For example, "D:\dl\game.7z" becomes "D:\dl\game".
            string unZipPath = path.Substring(0, path.Length - 3);
            this.r7zMgr.BeginUnzipPackage(path, unZipPath);
        }

        /// <summary>
        /// Removes the extraction folder derived from the current package name. If DeleteDirectory
        /// reports failure, the folder is renamed with a random suffix, for example
        /// "game_1804289383", so the name is free for the next extraction.
        /// </summary>
        public void DeleteLastPackage()
        {


            string path = string.Format("{0}{1}", ConfigMgr.Instance.GetDownloadSavePath(), ConfigMgr.Instance.GetPackageName());
            string unZipPath = path.Substring(0, path.Length - 3);
            LogMgr.Instance.write($"重新下载新包，尝试将旧包：{unZipPath} 删除！");
            if (!FileOperateTools.DeleteDirectory(unZipPath))
            {
                Random random = new Random();
                int randomN = random.Next();
                string newDirectoryName = unZipPath + "_" + randomN;
                FileOperateTools.ReNameDirectory(unZipPath, newDirectoryName);

            }
        }
        public void UnzipFailure(string msg)
        {
            LogMgr.Instance.write("解压失败的回调！！！" + msg);
            ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.UnzipFileFail);
        }
        public void UnzipSuccess(string msg)
        {
            LogMgr.Instance.write("解压成功的回调！！！" + msg);
            ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.UnzipFileSuccess);
            System.Threading.Thread.Sleep(5000);
            string path = string.Format("{0}{1}", ConfigMgr.Instance.GetDownloadSavePath(), ConfigMgr.Instance.GetPackageName());
            LogMgr.Instance.write("删除原始的压缩文件：" + path);
            FileOperateTools.DeleteFile(path);
            this.RequestStartGameProcess();
        }
        /// <summary>
        /// speed and url are accepted only to match SetProgressValueDelegate; the UI update uses
        /// just cur and total.
        /// </summary>
        public void SetUnZipProgress(long cur, long total, string speed, string url)
        {
            if (this.InvokeRequired)
            {
                SetProgressValueDelegate delegateFormShow = new SetProgressValueDelegate(SetUnZipProgress);
                this.Invoke(delegateFormShow, cur, total, speed, url);
            }
            else
            {
                SetUnzipProgressValue(cur, total);
            }
        }
        /// <summary>
        /// Posts the game-start check and calls Quit on the message handler. Without a handler it
        /// only logs, so nothing is launched.
        /// </summary>
        public void RequestStartGameProcess()
        {
            LogMgr.Instance.write("请求拉起游戏进程！！！");
            if (webMsgMgr != null && webMsgMgr.handler != null)
            {
                ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.GameStart);
                webMsgMgr.handler.Quit();
            }
            else
            {
                LogMgr.Instance.write("请求拉起失败，没有找到管道通信对象！！");
            }
        }
        /// <summary>
        /// Runs one stage per call, in order. If config stage 0 is not done, it downloads the
        /// config file. If stage 0 is done but package stage 1 is not, it starts the timer and the
        /// package download. When both are done, nothing happens.
        /// </summary>
        public void StartDownload()
        {

            System.GC.Collect();
            // For whitelisted full-package updates the config is parsed locally and stage 0 is
            // marked done, so the config download is skipped.
            if (ConfigMgr.Instance.GetIsFullPackageUpdateWhiteList())
            {
                ConfigMgr.Instance.ParseDownloadConfig();
                downloadProcess[0] = true;
            }
            if (!downloadProcess[0])
            {
                this.StartDownloadConfigFile();
            }
            else
            {
                if (!downloadProcess[1])
                {
                    this.CreateTimeStamp();
                    this.StartDownloadPackage();
                }
            }
        }
        /// <summary>
        /// Stages outside the array's length are ignored.
        /// </summary>
        public void SetDownloadSwitch(int stage, bool success)
        {
            if (this.downloadProcess.Length > stage)
            {
                this.downloadProcess[stage] = success;
            }
        }
        private void StartDownloadConfigFile()
        {
            string url = ConfigMgr.Instance.GetDownloadConfigFileURL();
            string path = ConfigMgr.Instance.downloadConfigPath;
            LogMgr.Instance.write("开始从：" + url + "，下载配置文件到：" + path);

            this.downloadMgr.StartDownloadConfigProcess(url, path);
        }
        /// <summary>
        /// If no download is needed it goes straight to extraction. Otherwise it clears the
        /// previous extraction folder, records the new package file name and removes stale folders,
        /// ".downloading" temp files and ".7z" archives that don't belong to that name. Then it
        /// starts the async download to path + fileName.
        /// </summary>
        private void StartDownloadPackage()
        {
            if (!ConfigMgr.Instance.GetNeedDownload())
            {
                this.StartUnzipProcess();
                return;
            }
            // Runs before SetValue records the new file name below.
            this.DeleteLastPackage();
            ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.DownloadStart);
            string url = ConfigMgr.Instance.GetDownloadURL();
            string path = ConfigMgr.Instance.GetDownloadSavePath();
            int lastPos = url.LastIndexOf("/");
            // The file name is everything after the last '/', for example ".../pkg/v2.7z" gives
            // "v2.7z".
            string fileName = url.Substring(lastPos + 1, url.Length - lastPos - 1);
            ConfigMgr.Instance.SetValue(ConfigMgr.Instance.localGamePackageName, fileName);
            ConfigMgr.Instance.SaveGameConfig(ConfigMgr.Instance.oldGamePackageName, fileName);
            DirectoryInfo di = new DirectoryInfo(path);
            foreach (var item in di.GetDirectories())
            {
                // Keeps only the folder whose name equals the file name minus its ".7z" extension.
                // Any other folder is deleted or, if that fails, renamed with a random suffix.
                if (item.Name != fileName.Substring(0, fileName.Length - 3))
                {
                    LogMgr.Instance.write($"尝试删除旧的文件夹：{item.FullName}");

                    FileOperateTools.DeleteDirectory(item.FullName);

                    if (!FileOperateTools.DeleteDirectory(item.FullName))
                    {
                        Random random = new Random();
                        int randomN = random.Next();
                        string newDirectoryName = item.FullName + "_" + randomN;
                        FileOperateTools.ReNameDirectory(item.FullName, newDirectoryName);

                    }
                }
            }
            foreach (var item in di.GetFiles())
            {
                // A temp file is kept only when its name minus the ".downloading" suffix equals
                // the new file name, so a partial download of the same package survives.
                if (item.Extension == ".downloading" && item.Name.Substring(0, item.Name.Length - ".downloading".Length) != fileName)
                {
                    LogMgr.Instance.write($"尝试删除旧的临时文件：{item.FullName}");

                    FileOperateTools.DeleteFile(item.FullName);
                }
                if (item.Extension == ".7z" && item.Name != fileName)
                {
                    LogMgr.Instance.write($"尝试删除旧的压缩包文件：{item.FullName}");
                    FileOperateTools.DeleteFile(item.FullName);
                }
            }
            this.downloadMgr.StartDownloadPackageProcessAsync(url, path + fileName);
        }
        public void StartConnect()
        {
            if (webMsgMgr != null && webMsgMgr.handler != null)
            {
                webMsgMgr.handler.BeginLaunch();
            }
            else
            {
                LogMgr.Instance.write("连接失败，没有找到管道通信对象！！");
            }
        }
        /// <summary>
        /// The timer is created stopped (due time Infinite), then Change(0, 1000) starts it with an
        /// immediate first tick. TimeCount therefore becomes 1 right away and then counts up once
        /// per second.
        /// </summary>
        public void CreateTimeStamp()
        {
            int interval = 1000;
            Mytimer = new System.Threading.Timer(new System.Threading.TimerCallback(TimerUp), null, Timeout.Infinite, interval);
            Mytimer.Change(0, interval);

        }
        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread.
        /// </summary>
        private void TimerUp(object state)
        {
            TimeCount++;
        }
        /// <summary>
        /// A due time of Infinite stops further ticks and leaves TimeCount at its last value.
        /// </summary>
        public void StopTimeStamp()
        {
            Mytimer.Change(Timeout.Infinite, 1000);
        }
        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.speedLabel = new System.Windows.Forms.Label();
            this.barFront = new System.Windows.Forms.PictureBox();
            this.descLabel = new System.Windows.Forms.Label();
            this.barBackground = new System.Windows.Forms.PictureBox();
            this.qqBtn = new System.Windows.Forms.PictureBox();
            this.closeBtn = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.barFront)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barBackground)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.qqBtn)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.closeBtn)).BeginInit();
            this.SuspendLayout();
            // 
            // speedLabel
            // 
            this.speedLabel.AutoSize = true;
            this.speedLabel.ForeColor = System.Drawing.Color.White;
            this.speedLabel.Location = new System.Drawing.Point(60, 126);
            this.speedLabel.Name = "speedLabel";
            this.speedLabel.Size = new System.Drawing.Size(35, 12);
            this.speedLabel.TabIndex = 7;
            this.speedLabel.Text = "0Kb/s";
            // 
            // barFront
            // 
            this.barFront.BackColor = System.Drawing.Color.White;
            this.barFront.Location = new System.Drawing.Point(62, 137);
            this.barFront.Name = "barFront";
            this.barFront.Size = new System.Drawing.Size(66, 8);
            this.barFront.TabIndex = 9;
            this.barFront.TabStop = false;
            this.barFront.Visible = false;
            // 
            // descLabel
            // 
            this.descLabel.AutoSize = true;
            this.descLabel.ForeColor = System.Drawing.Color.White;
            this.descLabel.Location = new System.Drawing.Point(233, 126);
            this.descLabel.Name = "descLabel";
            this.descLabel.Size = new System.Drawing.Size(29, 12);
            this.descLabel.TabIndex = 12;
            this.descLabel.Text = "描述";
            // 
            // barBackground
            // 
            this.barBackground.BackColor = System.Drawing.Color.Black;
            this.barBackground.Location = new System.Drawing.Point(62, 137);
            this.barBackground.Name = "barBackground";
            this.barBackground.Size = new System.Drawing.Size(226, 10);
            this.barBackground.TabIndex = 13;
            this.barBackground.TabStop = false;
            // 
            // qqBtn
            // 
            this.qqBtn.Image = System.Drawing.Image.FromFile(Path.Combine(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Resource", "btn2.png"));
            this.qqBtn.Location = new System.Drawing.Point(304, 100);
            this.qqBtn.Name = "qqBtn";
            this.qqBtn.Size = new System.Drawing.Size(68, 68);
            this.qqBtn.TabIndex = 14;
            this.qqBtn.TabStop = false;
            this.qqBtn.Click += new System.EventHandler(this.onClickQQBtn);
            // 
            // closeBtn
            // 
            this.closeBtn.Image = System.Drawing.Image.FromFile(Path.Combine(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Resource", "Closebtn.png"));
            this.closeBtn.Location = new System.Drawing.Point(374, 12);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(35, 35);
            this.closeBtn.TabIndex = 15;
            this.closeBtn.TabStop = false;
            this.closeBtn.Click += new System.EventHandler(this.onClickCloseBtn);
            this.closeBtn.Visible = false;
            // 
            // Form1
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(435, 169);
            this.Controls.Add(this.closeBtn);
            this.Controls.Add(this.qqBtn);
            this.Controls.Add(this.barFront);
            this.Controls.Add(this.barBackground);
            this.Controls.Add(this.descLabel);
            this.Controls.Add(this.speedLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(1, 1);
            this.Name = "Form1";
            this.Text = "剑与契约";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.FormShow_Load);
            ((System.ComponentModel.ISupportInitialize)(this.barFront)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barBackground)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.qqBtn)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.closeBtn)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Adds one extra style bit to the parameters the base Form computes, before the window
        /// handle is created.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.Style |= 0x00020000;
                return createParams;
            }
        }
        /// <summary>
        /// Watches WM_SYSCOMMAND for two command values and shows or hides the Skin along with the
        /// form. The message is always passed on to base.WndProc, so the form's default handling
        /// still happens.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_SYSCOMMAND)
            {
                if (m.WParam.ToInt32() == 0xF120)
                {
                    if (this.Skin != null)
                    {

                        this.Skin.Show();
                    }
                    else
                    {
                        LogMgr.Instance.write("还原窗口，没有skin");
                    }
                }
                else if (m.WParam.ToInt32() == 0xF020)
                {
                    if (this.Skin != null)
                    {
                        this.Skin.Hide();
                    }
                    else
                    {
                        LogMgr.Instance.write("隐藏窗口，没有skin");
                    }
                }

            }
            base.WndProc(ref m);
        }
    }
}

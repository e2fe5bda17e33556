/*
 * Extracts the downloaded archive for Form1 with the SevenZip library. The constructor points the
 * library at a 32- or 64-bit native DLL. BeginUnzipPackage either skips straight to game start or
 * posts a start check and begins async extraction. The extractor's events then report progress
 * through SetUnZipProgress and the outcome through UnzipSuccess or UnzipFailure.
 */
using System;
using System.IO;

namespace DorriVik
{
    class R7zMgr
    {
        private Form1 form;
        public R7zMgr(Form1 f)
        {
            string path = "";
            // An IntPtr.Size of 4 means a 32-bit process, so the x86 DLL is loaded; otherwise the
            // x64 one is used.
            if (System.IntPtr.Size == 4)
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"7z\7z-x86.dll");

            }
            else
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"7z\7z-x64.dll");
            }
            SevenZip.SevenZipCompressor.SetLibraryPath(path)
                ;
            this.form = f;
        }
        public void DecompressionAsync(string CompressFile, string targetAddress, string password = "")
        {
            // A missing archive is reported as a failure at once, and no extractor is created.
            if (!File.Exists(CompressFile))
            {
                this.form.UnzipFailure("解压失败！！！");
                return;
            }
            SevenZip.SevenZipExtractor extr = new SevenZip.SevenZipExtractor(CompressFile);
            extr.Extracting += new EventHandler<SevenZip.ProgressEventArgs>(extr_Extracting);
            extr.FileExtractionStarted += new EventHandler<SevenZip.FileInfoEventArgs>(extr_FileExtractionStarted);
            // 解压文件冲突时触发事件
            extr.FileExists += new EventHandler<SevenZip.FileOverwriteEventArgs>(extr_FileExists);
            // 解压文件完成后触发事件
            extr.ExtractionFinished += new EventHandler<EventArgs>(extr_ExtractionFinished);
            //异步解压文件到解压目录
            extr.BeginExtractArchive(targetAddress);

        }
        public void extr_FileExtractionStarted(object sender, EventArgs arg)
        {
        }

        // 已有的同名文件由解压覆盖，解压结束时在 extr_ExtractionFinished 里释放并回调
        public void extr_FileExists(object sender, EventArgs arg)
        {
            LogMgr.Instance.write("解压文件冲突，覆盖：" + ((SevenZip.FileOverwriteEventArgs)arg).FileName);
        }
        /// <summary>
        /// Disposes the extractor. An exception during disposal turns the outcome into
        /// UnzipFailure; otherwise UnzipSuccess is called.
        /// </summary>
        public void extr_ExtractionFinished(object sender, EventArgs arg)
        {
            SevenZip.SevenZipExtractor extractor = sender as SevenZip.SevenZipExtractor;
            bool success = true;
            if (extractor != null)
            {
                try
                {
                    extractor.Dispose();
                }
                catch (Exception e)
                {
                    success = false;
                    LogMgr.Instance.write("解压文件，释放资源失败，" + e.Message);
                }
            }
            if (success)
            {
                this.form.UnzipSuccess("解压完成！！！");
            }
            else
            {
                this.form.UnzipFailure("解压失败！！！");
            }

        }
        public void extr_Extracting(object sender, EventArgs arg)
        {
            // PercentDone is passed against a fixed total of 100. For example, 37 becomes
            // SetUnZipProgress(37, 100), shown as 37%.
            int curValue = ((SevenZip.ProgressEventArgs)arg).PercentDone;
            int totalValue = 100;
            this.form.SetUnZipProgress(curValue, totalValue, "", "");
        }
        public void BeginUnzipPackage(string CompressFile, string targetAddress, string password = "")
        {
            LogMgr.Instance.write("开始解压：" + CompressFile + " 到目录：" + targetAddress);
            // When config says no extraction is needed, it asks for game start directly and skips
            // the extraction checks.
            if (!ConfigMgr.Instance.GetNeedUNZIP())
            {
                this.form.RequestStartGameProcess();
                return;
            }
            ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.UnzipFileStart);
            this.DecompressionAsync(CompressFile, targetAddress, password);
        }
    }
}

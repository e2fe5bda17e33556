/*
 * CodeProgress turns ICodeProgress callbacks into an UpdateProgressValue event, reusing a single
 * args object. SevenZipMgr creates a Compressor and holds a form reference for progress.
 */
using SevenZip;
using System;
using System.Net.Security;
using System.Windows.Forms;

namespace DorriVik
{
    //回调的需要定义
    public class CodeProgress : ICodeProgress
    {
        /// <summary>
        /// Created on the first callback and reused for every later one, so subscribers see the
        /// same instance with overwritten values.
        /// </summary>
        DownloadProgressEventArgs pe;
        void ICodeProgress.SetProgress(long inSize, long outSize)
        {
            if (pe == null)
                pe = new DownloadProgressEventArgs();

            //更新界面的返回值均在这里进行
            pe.curValue = inSize;
            // outSize is stored as TotalValue; with no subscriber the values are still written but
            // no event is raised.
            pe.TotalValue = outSize;
            if (this.UpdateProgressValue != null)
            {
                this.UpdateProgressValue(this, pe);
            }
        }
        public event EventHandler<DownloadProgressEventArgs> UpdateProgressValue;
        public event EventHandler<ResultEventArgs> downloadSuccess;
        public event EventHandler<ResultEventArgs> downloadFailure;

    }
    // 解压缩管理
    public class SevenZipMgr
    {
        public Form1 progressForm;
        public Compressor r7z;
        public SevenZipMgr()
        {
            r7z = new Compressor();
        }
        private void UpdateProgressValue(object sender, ICodeProgress e)
        {
        }
    }

}

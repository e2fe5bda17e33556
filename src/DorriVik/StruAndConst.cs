/*
 * Lists numbered stages a launcher can report, from downloader start and pipe connection through
 * downloads of the main package and of .NET, unzipping and game start. It also declares a string
 * callback and two structs for passing data to native code, one matching the Win32 COPYDATASTRUCT
 * layout.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace DorriVik
{
    /// <summary>
    /// Values are fixed integers from 1 to 32 with no gaps, so any code that stores or sends the
    /// number depends on these exact assignments.
    /// </summary>
    public enum BRABETIXCheckSceneId
    {
        [Description("下载器启动")]
        DownloaderStart = 1,

        [Description("管道连接开始")]
        ConnectStart = 2,

        [Description("管道连接成功")]
        ConnectSuccess = 3,

        [Description("管道连接失败")]
        ConnectFail = 4,

        [Description("下载开始")]
        DownloadStart = 5,

        /// <summary>
        /// Each 10% step adds one to the value: 10% is 6, 50% is 10, and 90% is 14.
        /// </summary>
        [Description("下载到10%")]
        DownloadToTenPercent = 6,

        [Description("下载到20%")]
        DownloadToTwentyPercent = 7,

        [Description("下载到30%")]
        DownloadToThirtyPercent = 8,

        [Description("下载到40%")]
        DownloadToFortyPercent = 9,

        [Description("下载到50%")]
        DownloadToFiftyPercent = 10,

        [Description("下载到60%")]
        DownloadToSixtyPercent = 11,

        [Description("下载到70%")]
        DownloadToSeventyPercent = 12,

        [Description("下载到80%")]
        DownloadToEightyPercent = 13,

        [Description("下载到90%")]
        DownloadToNinetyPercent = 14,

        [Description("下载成功")]
        DownloadSuccess = 15,

        [Description("下载失败")]
        DownloadFail = 16,

        [Description("下载Net开始")]
        DownloadDotNetStart = 17,

        /// <summary>
        /// The .NET download steps use the same pattern starting from 17, so 10% is 18 and 90% is
        /// 26.
        /// </summary>
        [Description("下载Net到10%")]
        DownloadDotNetToTenPercent = 18,

        [Description("下载Net到20%")]
        DownloadDotNetToTwentyPercent = 19,

        [Description("下载Net到30%")]
        DownloadDotNetToThirtyPercent = 20,

        [Description("下载Net到40%")]
        DownloadDotNetToFortyPercent = 21,

        [Description("下载Net到50%")]
        DownloadDotNetToFiftyPercent = 22,

        [Description("下载Net到60%")]
        DownloadDotNetToSixtyPercent = 23,

        [Description("下载Net到70%")]
        DownloadDotNetToSeventyPercent = 24,

        [Description("下载Net到80%")]
        DownloadDotNetToEightyPercent = 25,

        [Description("下载Net到90%")]
        DownloadDotNetToNinetyPercent = 26,

        [Description("下载Net成功")]
        DownloadDotNetSuccess = 27,

        [Description("下载Net失败")]
        DownloadDotNetFail = 28,

        [Description("解压文件开始")]
        UnzipFileStart = 29,

        [Description("解压文件成功")]
        UnzipFileSuccess = 30,

        [Description("解压文件失败")]
        UnzipFileFail = 31,

        [Description("游戏客户端启动")]
        GameStart = 32,
    }

    internal delegate void ProcessingCallback(string processing);

    public struct COPYDATASTRUCT
    {
        /// <summary>
        /// Following the Win32 layout, cbData gives the byte count of the buffer that lpData points
        /// to.
        /// </summary>
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    };

    internal struct FCDATASTRUCT
    {
        public uint dwMsgID;

        /// <summary>
        /// ByValTStr puts a fixed 32-character buffer inline in the struct, and the terminator
        /// takes one slot, so longer strings are cut when marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string wszContent;

        public uint dwData;
    };
}

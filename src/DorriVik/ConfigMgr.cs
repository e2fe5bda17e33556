/*
 * Loads the launcher settings from configInfo.txt next to the executable into configDic,
 * per-install game settings from config.txt in the download folder into gameConfigDic, and two
 * numbers from config.ini, then answers the launcher's questions: where to save, which package
 * name to use, whether to download and whether to unzip. Cloud package data (URL, MD5, must-update
 * flag) reaches downloadInfo only through ParseDownloadConfig. GetDownloadURL, GetIsMustUpdate,
 * CheckMD5 and UpdateLocalMD5 therefore depend on it having run against the JSON at
 * downloadConfigPath. SetValue rewrites configInfo.txt on every change and SaveGameConfig rewrites
 * config.txt, so both files always hold the whole current dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace DorriVik
{
    public class ConfigMgr
    {
        /// <summary>
        /// Keyed by the string fields declared below; values are whatever the JSON decoder produced
        /// and are read back through ToString, so numbers and booleans come out as their text form.
        /// </summary>
        private Hashtable configDic;                              //读取的下载器配置信息
        /// <summary>
        /// Persisted as config.txt inside the download folder; keys used here include
        /// oldGamePackageName, "MD5" and "DeviceMark", and a missing key reads as "" through
        /// GetGameConfig.
        /// </summary>
        private Hashtable gameConfigDic;                          //游戏版本更新安装目录信息
        /// <summary>
        /// Filled only by ParseDownloadConfig under the keys serverMD5, downloadUrl and mustUpdate;
        /// an entry, once added, is never replaced.
        /// </summary>
        private Dictionary<string, string> downloadInfo = new Dictionary<string, string>();//游戏下载信息包括下载地址和经过MD5运算的验证值
        private INIParser ini = new INIParser();

        /// <summary>
        /// Both readonly values are assigned once in the constructor from the [Public] section of
        /// config.ini, with 0 and 100952 passed to ReadValue for Version and Pos respectively.
        /// </summary>
        public readonly int GameVersion;     // 游戏版本
        public readonly int WebPos;          // 交易广场配置
        /// <summary>
        /// Read by ControlServerHelper to send dotnet=1 or dotnet=0 in its reports.
        /// </summary>
        public bool NeedDownloadDotNet;      // 需要下载安装.net

        private Form1 form;

        #region 单例模式

        protected static ConfigMgr sInstance;

        public static ConfigMgr Instance
        {
            get { return GetInstance(); }
        }

        /// <summary>
        /// Lazy creation with no locking; the first call runs the constructor, which may show
        /// dialogs and end the process before returning.
        /// </summary>
        public static ConfigMgr GetInstance()
        {
            if (sInstance == null)
            {
                sInstance = new ConfigMgr();
            }
            return sInstance;
        }

        #endregion

        /// <summary>
        /// The steps depend on each other: configDic must be loaded and the download paths
        /// defaulted before GetDownloadSavePath can locate config.txt, and the INI read comes after
        /// both. C# runs the field initializers further down, such as configPath, before this body,
        /// so they are already set here.
        /// </summary>
        public ConfigMgr()
        {
            configDic = new Hashtable();
            gameConfigDic = new Hashtable();
            // Application.Exit does not stop the constructor, so the process is ended here rather
            // than go on with an empty configDic, on which GetValue fails.
            if (!File.Exists(configPath))
            {
                string errorMsg = "缺少必要的配置文件：" + configPath;
                LogMgr.Instance.write(errorMsg, true, false);
                MessageBox.Show(new Form() { TopMost = true}, errorMsg);
                Application.Exit();
                Environment.Exit(0);
            }
            else
            {
                // On a failed parse, Application.Exit does not end the constructor either; the
                // early return leaves GameVersion and WebPos at 0 and skips the rest of the
                // loading.
                string configStr = FileOperateTools.ReadFromFile(configPath);
                configDic = MiniJSON.JsonDecode(configStr) as Hashtable;
                if (configDic == null || configDic.Count == 0)
                {
                    MessageBox.Show(new Form() { TopMost = true}, "解析配置文件失败！文件内容：" + configStr);
                    Application.Exit();
                    return;
                }
                // GetValue throws if the key is absent from configInfo.txt, and SetValue only
                // persists keys already present, so both path keys must exist in the file even
                // when empty.
                if (string.IsNullOrEmpty(GetValue(firstDownloadPath)))
                {
                    SetValue(firstDownloadPath, "D:\\Program Files\\BRIBEDEX360\\");
                }
                if (string.IsNullOrEmpty(GetValue(secondDownloadPath)))
                {
                    SetValue(secondDownloadPath, "C:\\Program Files\\BRIBEDEX360\\");
                }
            }
            foreach (var item in configDic.Keys)
            {
                LogMgr.Instance.write(string.Format("从配置文件读取的数据是：key = {0}， value = {1}", item, configDic[item]), true, false);
            }
            // The save path is concatenated with no separator, so configured download paths must
            // end in a backslash, as both defaults do.
            string configFile = string.Format("{0}config.txt", GetDownloadSavePath());
            if (File.Exists(configFile))
            {
                string tempConfigStr = FileOperateTools.ReadFromFile(configFile);
                // Only an exception from decoding lands in the catch; a decode that yields a
                // non-Hashtable leaves gameConfigDic null, which the game-config accessors replace
                // with an empty table on first use.
                try
                {
                    gameConfigDic = MiniJSON.JsonDecode(tempConfigStr) as Hashtable;
                }
                catch (Exception)
                {
                    LogMgr.Instance.write("读取游戏配置失败，删除文件" + configFile, true, false);
                    gameConfigDic = new Hashtable();
                    FileOperateTools.DeleteFile(configFile);
                }
            }
            ini.Open(iniFilePath);
            GameVersion = ini.ReadValue("Public", "Version", 0);
            WebPos = ini.ReadValue("Public", "Pos", 100952);
            ini.Close();
            // The comparison is exact and case-sensitive: only the text "False" deletes the
            // previously downloaded cloud file, and any other value, including "false", keeps it
            // and logs white-list mode.
            if (GetValue(isFullPackageWhiteList) == "False")
                FileOperateTools.DeleteFile(downloadConfigPath);
            else
                LogMgr.Instance.write("强更白名单模式！", true, false);
        }

        #region 解析下载器相关配置信息，读取执行目录下的config.txt文件
        /// <summary>
        /// These strings are the JSON keys in configInfo.txt (and, for serverMD5, downloadUrl and
        /// mustUpdate, in downloadInfo); the field names match the stored keys, spelling included.
        /// </summary>
        public readonly string localMD5 = "localMD5";
        public readonly string firstDownloadPath = "firstDownloadPath";
        public readonly string secondDownloadPath = "secondDownloadPath";
        public readonly string localGamePackageName = "localGamePackageName";
        public readonly string oldGamePackageName = "oldGamePackageName";
        public readonly string packageDownloadUrl = "packageDownloadUrl";
        public readonly string downloadUrl = "downloadUrl";
        public readonly string serverMD5 = "serverMD5";
        public readonly string mustUpdate = "mustUpdate";
        public readonly string bufferLength = "bufferLength";
        public readonly string isWhiteList = "isWhiteList";
        public readonly string intranetDonwloadUrl = "intranetDonwloadUrl";
        public readonly string isFullPackageWhiteList = "isFullPackageWhiteList";

        public readonly string configPath = string.Format("{0}\\configInfo.txt", AppDomain.CurrentDomain.SetupInformation.ApplicationBase); //下载器配置文件路径
        public readonly string iniFilePath = string.Format("{0}\\config.ini", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);     //游戏版本更新配置信息
        public readonly string downloadConfigPath = string.Format("{0}\\PackageDownloadInfo.json", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);  //从云端下载的包体信息
        public string MD5Path = string.Empty;                     //游戏包体压缩文件的MD5值

        /// <summary>
        /// Precondition: the key must exist. The Hashtable indexer returns null for a missing key,
        /// and ToString on that throws NullReferenceException.
        /// </summary>
        public string GetValue(string key)
        {
            return configDic[key].ToString();
        }

        /// <summary>
        /// Unknown keys are only logged and never added. A known key re-encodes the whole configDic
        /// and overwrites configPath on every call.
        /// </summary>
        public void SetValue(string key, string value)
        {
            if (configDic.ContainsKey(key))
            {
                LogMgr.Instance.write("更新配置文件成功，key：" + key + "，value：" + value, true, false);
                configDic[key] = value;
                string str = MiniJSON.JsonEncode(configDic);
                FileOperateTools.WriteInFile(str, configPath);
            }
            else
            {
                LogMgr.Instance.write("更新配置文件失败，key：" + key + "，value：" + value, true, false);
            }
        }

        /// <summary>
        /// Decision table: on the white list, download only when nothing local exists. Otherwise,
        /// when the cloud flag is "True", also download when the MD5 in config.txt differs from the
        /// server's. Without the flag, download only when nothing local exists. For example, not
        /// white-listed, must-update, local package present but MD5 differs gives true.
        /// </summary>
        public bool GetNeedDownload()
        {
            bool hasFile = GetHasFileInLocal();

            bool isWhiteList = GetIsWhiteList();
            LogMgr.Instance.write(string.Format("是否是白名单{0}", isWhiteList), true, false);
            if (isWhiteList)
            {
                return !hasFile;
            }
            else
            {
                bool isMustUpdate = GetIsMustUpdate();
                LogMgr.Instance.write(string.Format("是否强更新{0}", isMustUpdate), true, false);
                if (isMustUpdate)
                {
                    bool isSame = CheckMD5();
                    return !isSame || !hasFile;
                }
                else
                {
                    return !hasFile;
                }
            }
        }

        /// <summary>
        /// A package counts as local when either the archive or its extracted launcher executable
        /// exists.
        /// </summary>
        private bool GetHasFileInLocal() //校验本地是否有对应的压缩包或解压包
        {
            string filePath = string.Format("{0}{1}", GetDownloadSavePath(), GetPackageName());
            if (!File.Exists(filePath))
            {
                //获取压缩包将来解压之后的（还未解压之前解压的）文件时候存在，不存在则不下载不解压直接在线启动游戏
                string g = filePath.Substring(0, filePath.Length - 3) + "\\autopack\\win32\\bribedex.exe";
                bool result = File.Exists(g);
                string message = result ? "没有压缩包，解压的 " + g + " 文件存在" : "没有压缩包，解压的 " + g + " 文件也不存在";
                LogMgr.Instance.write(message, true, false);
                return result;
            }
            else
            {
                LogMgr.Instance.write("压缩包 " + filePath + " 文件存在，没有解压", true, false);
                return true;
            }
        }

        /// <summary>
        /// Returns true when the extracted executable is missing. When the archive and the
        /// extracted files both exist, it clears the old extraction and returns whether that
        /// worked. When only the extraction exists, it returns false so the game starts directly.
        /// </summary>
        public bool GetNeedUNZIP()
        {
            string zipFilePath = string.Format("{0}{1}", GetDownloadSavePath(), GetPackageName());
            string unzipFilePath = zipFilePath.Substring(0, zipFilePath.Length - 3) + "\\autopack\\win32\\bribedex.exe";
            if (!File.Exists(unzipFilePath))  //先看看解压之后的文件在不在
            {
                LogMgr.Instance.write(unzipFilePath + " 文件不存在，需要重新解压", true, false);
                return true;
            }
            else
            {
                if (File.Exists(zipFilePath))  //再看看压缩包在不在（这里说明压缩包和解压之后的文件同时存在）
                {
                    LogMgr.Instance.write("压缩包 " + zipFilePath + " 文件存在，同时解压文件存在。删除解压文件，重新解压！", true, false);
                    string fileFolder = zipFilePath.Substring(0, zipFilePath.Length - 3);
                    bool isSuccess = FileOperateTools.DeleteDirectory(fileFolder);
                    if (!isSuccess)
                    {
                        // If deleting fails, the folder is renamed aside with a random
                        // non-negative suffix, e.g. "pkg." becomes "pkg._123456". When the rename
                        // also fails, false is returned and the caller skips unzipping.
                        Random rand = new Random();
                        int key = rand.Next();
                        string newFolderPath = fileFolder + "_" + key;
                        isSuccess = FileOperateTools.ReNameDirectory(fileFolder, newFolderPath);
                    }
                    return isSuccess;
                }
                else  //压缩包都不存在的话说明解压之后的文件是可用的，直接启动游戏
                {
                    LogMgr.Instance.write(unzipFilePath + " 文件存在，不用重解压，直接启动游戏！！", true, false);
                    return false;
                }
            }

        }

        /// <summary>
        /// The first path is used whenever a D:\ drive exists, otherwise the second. A directory
        /// creation failure is only logged, and the path is still returned.
        /// </summary>
        public string GetDownloadSavePath()
        {
            string folder = "";
            if (!Directory.Exists("D:\\"))
            {
                folder = GetValue(secondDownloadPath);
            }
            else
            {
                folder = GetValue(firstDownloadPath);
            }
            try
            {
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            catch (Exception ioe)
            {
                LogMgr.Instance.write("创建文件夹" + folder + "失败！！" + ioe.Message, true, false);
            }
            return folder;
        }

        /// <summary>
        /// White-listed clients get the intranet URL and never consult downloadInfo. Otherwise
        /// ParseDownloadConfig must have run. On a miss, Application.Exit does not stop this
        /// method, so the caller still receives "".
        /// </summary>
        public string GetDownloadURL()
        {
            if (GetIsWhiteList())
            {
                return GetValue(intranetDonwloadUrl);
            }
            if (downloadInfo.ContainsKey(downloadUrl))
            {
                return downloadInfo[downloadUrl];
            }
            else
            {
                MessageBox.Show(new Form() { TopMost = true}, "从下载配置中获取包体的下载地址失败！！！");
                Application.Exit();
            }
            return "";
        }

        /// <summary>
        /// An old name recorded in config.txt takes precedence over the configured name. For
        /// example, configured "b.zip" and recorded "a.zip" returns "a.zip", while an empty record
        /// returns "b.zip".
        /// </summary>
        public string GetPackageName()
        {
            string newName = GetValue(localGamePackageName);
            string oldName = GetOldPackageName();
            if (newName == oldName)
            {
                LogMgr.Instance.write("新旧名称一样：" + newName, true, false);
                return newName;
            }
            else if (!string.IsNullOrEmpty(oldName))
            {
                LogMgr.Instance.write("新旧名称不一样：" + newName + "， " + oldName, true, false);
                return oldName;
            }
            else
            {
                return newName;
            }
        }

        public string GetOldPackageName()
        {
            if (gameConfigDic == null)
            {
                gameConfigDic = new Hashtable();
            }
            if (gameConfigDic.ContainsKey(oldGamePackageName))
            {
                return gameConfigDic[oldGamePackageName].ToString();
            }
            return "";
        }

        public string GetGameConfig(string key)
        {
            if (gameConfigDic == null)
            {
                gameConfigDic = new Hashtable();
            }
            if (gameConfigDic.ContainsKey(key))
            {
                return gameConfigDic[key].ToString();
            }
            return "";
        }

        /// <summary>
        /// Adds a new key or overwrites an existing one, then rewrites config.txt at the current
        /// save path. The save path can change if drive D:\ appears or disappears between calls.
        /// </summary>
        public void SaveGameConfig(string key, string value)
        {
            if (gameConfigDic == null)
            {
                gameConfigDic = new Hashtable();
            }
            if (gameConfigDic.ContainsKey(key))
            {
                LogMgr.Instance.write("更新游戏配置文件成功，key：" + key + "，value：" + value, true, false);
                gameConfigDic[key] = value;
            }
            else
            {
                gameConfigDic.Add(key, value);
            }
            string str = MiniJSON.JsonEncode(gameConfigDic);
            string filePath = string.Format("{0}config.txt", GetDownloadSavePath());
            FileOperateTools.WriteInFile(str, filePath);
        }

        /// <summary>
        /// 从云端下载的配置文件
        /// </summary>
        /// <returns></returns>
        public string GetDownloadConfigFileURL()
        {
            return GetValue(packageDownloadUrl);
        }

        /// <summary>
        /// Expects a JSON object with "URL" and "MD5", plus an optional "Must". A missing URL or
        /// MD5 makes ToString throw. Because of the ContainsKey guards, repeated calls keep the
        /// first values parsed.
        /// </summary>
        public void ParseDownloadConfig()
        {
            if (!File.Exists(downloadConfigPath))
            {
                LogMgr.Instance.write("从云端下载下载配置文件失败！！！", true, false);
                MessageBox.Show(new Form() { TopMost = true}, "从云端下载下载配置文件失败！！！");
                Application.Exit();
                return;
            }
            string jsonStr = FileOperateTools.ReadFromFile(downloadConfigPath);
            Hashtable temp = MiniJSON.JsonDecode(jsonStr) as Hashtable;
            if (temp == null || temp.Count == 0)
            {
                LogMgr.Instance.write("解析从云端下载下载配置文件失败！文件内容：" + jsonStr, true, false);
                MessageBox.Show(new Form() { TopMost = true}, "解析从云端下载下载配置文件失败！文件内容：" + jsonStr);
                Application.Exit();
                return;
            }
            LogMgr.Instance.write(string.Format("解析到的下载地址是：{0}，MD5值是：{1}", temp["URL"], temp["MD5"]), true, false);
            if (!downloadInfo.ContainsKey(serverMD5))
            {
                downloadInfo.Add(serverMD5, temp["MD5"].ToString());
            }
            if (!downloadInfo.ContainsKey(downloadUrl))
            {
                downloadInfo.Add(downloadUrl, temp["URL"].ToString());
            }
            if (!downloadInfo.ContainsKey(mustUpdate) && temp["Must"] != null)
            {
                downloadInfo.Add(mustUpdate, temp["Must"].ToString());
            }
        }

        /// <summary>
        /// Requires a prior successful ParseDownloadConfig; otherwise the Dictionary indexer throws
        /// KeyNotFoundException. The MD5 goes to both stores, but CheckMD5 only compares the
        /// config.txt copy.
        /// </summary>
        public void UpdateLocalMD5()
        {
            LogMgr.Instance.write("更新本地的md5值！！！", true, false);
            SetValue(localMD5, downloadInfo[serverMD5]);
            SaveGameConfig("MD5", downloadInfo[serverMD5]);
        }

        public string GetFirstLocalMD5()
        {
            return GetValue(localMD5);
        }

        public string GetSecondLocalMD5()
        {
            return GetGameConfig("MD5");
        }

        /// <summary>
        /// Convert.ToInt32 throws FormatException unless the stored value is an integer string.
        /// </summary>
        public int GetCacheBufferLength()
        {
            return System.Convert.ToInt32(GetValue(bufferLength));
        }

        /// <summary>
        /// The tag is the text between the last '-' and the last '.' of the intranet URL. For
        /// example, "pkg-abc.zip" yields "abc", which must equal the isWhiteList value. No '-', no
        /// '.', or a '.' at or before the '-' gives false.
        /// </summary>
        public bool GetIsWhiteList()
        {
            string downUrl = GetValue(intranetDonwloadUrl);
            if (string.IsNullOrEmpty(downUrl))
            {
                return false;
            }
            int tPos = downUrl.LastIndexOf("-");
            int tPos2 = downUrl.LastIndexOf(".");
            if (tPos < 0 || tPos2 < 0 || tPos2 - tPos - 1 <= 0)
            {
                return false;
            }
            string tag = downUrl.Substring(tPos + 1, tPos2 - tPos - 1);
            return GetValue(isWhiteList) == tag;
        }

        /// <summary>
        /// Only the exact string "True" counts; an absent "Must" in the cloud file means no forced
        /// update.
        /// </summary>
        public bool GetIsMustUpdate()
        {
            return downloadInfo.ContainsKey(mustUpdate) && downloadInfo[mustUpdate] == "True";
        }

        public bool CheckMD5()
        {
            if (downloadInfo.ContainsKey(serverMD5))
            {
                bool isSame = GetSecondLocalMD5() == downloadInfo[serverMD5];
                string message = isSame ? "MD5对比相同，不需要下载！" : "MD5对比不同，需要重新下载！";
                LogMgr.Instance.write(message, true, false);
                return isSame;
            }
            else
            {
                LogMgr.Instance.write("获取云端MD5失败，需要下载！", true, false);
                return false;
            }
        }

        public bool GetIsFullPackageUpdateWhiteList()
        {
            return GetValue(isFullPackageWhiteList) == "True";
        }

        #endregion

    }
}

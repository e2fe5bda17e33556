using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorriVik.Tests
{
    /// <summary>
    /// The files one test sets up: configInfo.txt beside the test assembly (as beside the launcher's
    /// exe) and a folder of its own for the downloads and the server's files; all removed on Dispose.
    /// </summary>
    public class LauncherFiles : IDisposable
    {
        public const int Port = 18087;
        public static readonly string Url = "http://127.0.0.1:" + Port + "/";
        public static readonly string Base = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        public readonly string Root = Path.Combine(Path.GetTempPath(), "dorrivik-test-" + Guid.NewGuid().ToString("N"));

        public string Download { get { return Path.Combine(Root, "download") + "/"; } }
        public string Www { get { return Path.Combine(Root, "www"); } }

        public LauncherFiles(string isWhiteList = "", string intranetUrl = "")
        {
            Directory.CreateDirectory(Download);
            Directory.CreateDirectory(Www);
            WriteConfigInfo(Base, isWhiteList, intranetUrl);
            Singleton.Reset();
        }

        public void WriteConfigInfo(string folder, string isWhiteList = "", string intranetUrl = "")
        {
            Hashtable config = new Hashtable
            {
                { "localMD5", "" }, { "firstDownloadPath", Download }, { "secondDownloadPath", Download },
                { "localGamePackageName", "game.7z" }, { "packageDownloadUrl", Url + "PackageDownloadInfo.json" },
                { "bufferLength", 1048576 }, { "isWhiteList", isWhiteList }, { "intranetDonwloadUrl", intranetUrl },
                { "isFullPackageWhiteList", "False" }, { "dotNetDownloadUrl", "" }, { "controlServerUrl", Url + "XControl/" },
            };
            File.WriteAllText(Path.Combine(folder, "configInfo.txt"), MiniJSON.JsonEncode(config));
        }

        /// <summary>
        /// The package info as the server hands it out; a null must leaves "Must" out.
        /// </summary>
        public static void WritePackageInfo(string folder, string md5, bool? must, string url = "http://127.0.0.1/game.7z")
        {
            string mustPart = must == null ? "" : ",\"Must\":" + must.Value.ToString().ToLower();
            File.WriteAllText(Path.Combine(folder, "PackageDownloadInfo.json"), "{\"URL\":\"" + url + "\",\"MD5\":\"" + md5 + "\"" + mustPart + "}");
        }

        /// <summary>
        /// Puts the unpacked game (and, when asked, the package) into the download folder.
        /// </summary>
        public void PutOnDisk(bool package, bool unpacked)
        {
            if (package)
            {
                File.WriteAllText(Download + "game.7z", "7z");
            }
            if (unpacked)
            {
                Directory.CreateDirectory(Download + "game/autopack/win32");
                File.WriteAllText(Download + "game/autopack/win32/bribedex.exe", "exe");
            }
        }

        public void Dispose()
        {
            Singleton.Reset();
            foreach (string name in new[] { "configInfo.txt", "PackageDownloadInfo.json", "config.ini" })
            {
                File.Delete(Path.Combine(Base, name));
            }
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// Lets ConfigMgr.Instance read the configInfo.txt of the next test.
        /// </summary>
        private class Singleton : ConfigMgr
        {
            public static void Reset()
            {
                sInstance = null;
            }
        }
    }

    /// <summary>
    /// The stand-in control and package server of stubs/ as a process on Port, serving a folder.
    /// </summary>
    public class StandInServer : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        public StandInServer(string folder)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(LauncherFiles.Base, "Server.exe"), LauncherFiles.Port, folder))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            ManualResetEvent listening = new ManualResetEvent(false);
            process = new Process { StartInfo = info };
            process.OutputDataReceived += (sender, e) =>
            {
                lock (output)
                {
                    output.AppendLine(e.Data);
                }
                listening.Set();
            };
            process.Start();
            process.BeginOutputReadLine();
            Assert.True(listening.WaitOne(20000), "the stand-in server did not start");
        }

        public string Output
        {
            get
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}

/*
 * Runs the built launcher end to end under mono against a local StandInServer that serves a 7z
 * package, then checks what the run leaves behind: the command line the game exe recorded, the
 * saved config, the removed package and the scene names reported to the server. Each test copies
 * the launcher into a fresh LauncherFiles tree and packs the game with 7zz into the served folder,
 * along with its package info and MD5. The second test also seeds a downloaded package and
 * half-unpacked files, so only the unpack and start scenes are checked.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace DorriVik.Tests
{
    public class LauncherFlowTests
    {
        [Fact]
        public void LobbyStartDownloadsUnpacksAndStartsTheGame()
        {
            using (LauncherFiles files = new LauncherFiles())
            {
                string launcher = CopyLauncher(files);
                string md5 = PackTheGame(files);
                string package = Path.Combine(files.Www, "game.7z");

                using (StandInServer server = new StandInServer(files.Www))
                {
                    // Run waits up to two minutes and requires exit code 0, but the game may still
                    // be writing its record after this returns, which is why GameCommandLine
                    // polls.
                    Run("mono", "DorriVik.exe --winid=1001 --token=t1001 --source=web", launcher);

                    string game = GameCommandLine(files);
                    // Skip(1) drops the program path, and sorting makes the check independent of
                    // argument order; the launcher must pass on its three arguments and add a
                    // --pos one.
                    string[] args = game.Split(' ').Skip(1).OrderBy(a => a).ToArray();
                    Assert.Equal(new[] { "--pos=100952", "--source=web", "--token=t1001", "--winid=1001" }, args);

                    Hashtable config = (Hashtable)MiniJSON.JsonDecode(File.ReadAllText(files.Download + "config.txt"));
                    Assert.Equal(md5, config["MD5"]);
                    Assert.Equal("game.7z", config["oldGamePackageName"]);
                    Assert.False(string.IsNullOrEmpty((string)config["DeviceMark"]));
                    // Maps the package path from the served folder onto the download folder, where
                    // the package must no longer exist after a successful unpack.
                    Assert.False(File.Exists(package.Replace(files.Www, files.Download.TrimEnd('/'))));

                    string output = server.Output;
                    Assert.Contains("/XControl/v2/servlet/DeviceInit?", output);
                    string[] scenes = Scenes(output);
                    Assert.Contains("下载器启动", scenes);
                    // Scenes before the first download start are ignored, and progress scenes
                    // beginning with 下载到 are filtered out, so their number does not matter; the
                    // rest must match this order exactly.
                    Assert.Equal(new[] { "下载开始", "下载成功", "解压文件开始", "解压文件成功", "游戏客户端启动" },
                        scenes.SkipWhile(s => s != "下载开始").Where(s => !s.StartsWith("下载到")).ToArray());
                }
            }
        }

        [Fact]
        public void UnpackStoppedHalfwayIsDoneAgainOverTheFilesItLeft()
        {
            using (LauncherFiles files = new LauncherFiles())
            {
                string launcher = CopyLauncher(files);
                // Together with the copied package and the leftover readme, this sets up a run
                // that got the package but stopped partway through unpacking it.
                new ConfigMgr().SaveGameConfig("MD5", PackTheGame(files));
                File.Copy(Path.Combine(files.Www, "game.7z"), files.Download + "game.7z");
                Directory.CreateDirectory(files.Download + "game/autopack");
                File.WriteAllText(files.Download + "game/autopack/readme.txt", "left");

                using (StandInServer server = new StandInServer(files.Www))
                {
                    Run("mono", "DorriVik.exe --winid=1001 --token=t1001 --source=web", launcher);

                    // The game still starts, so the unpack must succeed over the folder it left.
                    Assert.Contains("--pos=", GameCommandLine(files));
                    Assert.Equal(new[] { "解压文件开始", "解压文件成功", "游戏客户端启动" },
                        Scenes(server.Output).SkipWhile(s => s != "解压文件开始").ToArray());
                }
            }
        }

        /// <summary>
        /// The built launcher, as it stands beside its exe, in a folder of its own.
        /// </summary>
        private static string CopyLauncher(LauncherFiles files)
        {
            string launcher = Path.Combine(files.Root, "launcher");
            foreach (string file in Directory.GetFiles(LauncherFiles.Base, "*", SearchOption.AllDirectories))
            {
                // Strips the Base prefix to keep each file's relative path, creating subfolders in
                // the copy before each file is copied.
                string target = Path.Combine(launcher, file.Substring(LauncherFiles.Base.Length).TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            files.WriteConfigInfo(launcher);
            return launcher;
        }

        /// <summary>
        /// Packs the stand-in game and a readme into game.7z on the server, with its package info; gives the MD5.
        /// </summary>
        private static string PackTheGame(LauncherFiles files)
        {
            string pack = Path.Combine(files.Root, "pack");
            Directory.CreateDirectory(Path.Combine(pack, "autopack", "win32"));
            File.Copy(Path.Combine(LauncherFiles.Base, "bribedex.exe"), Path.Combine(pack, "autopack", "win32", "bribedex.exe"));
            File.WriteAllText(Path.Combine(pack, "autopack", "readme.txt"), "game");
            string package = Path.Combine(files.Www, "game.7z");
            // Run in the pack folder so the archive holds the relative autopack tree; -bd turns
            // off 7-Zip's progress indicator.
            Run("7zz", "a -bd \"" + package + "\" autopack", pack);
            string md5;
            using (FileStream stream = File.OpenRead(package))
            {
                // Lowercase hex with no dashes, for example bytes 0xAB, 0x01 become ab01; this is
                // the form the test compares with the config's MD5.
                md5 = BitConverter.ToString(MD5.Create().ComputeHash(stream)).Replace("-", "").ToLower();
            }
            LauncherFiles.WritePackageInfo(files.Www, md5, true, LauncherFiles.Url + "game.7z");
            return md5;
        }

        /// <summary>
        /// The command line the stand-in game records; the launcher may end before the game has written it.
        /// </summary>
        private static string GameCommandLine(LauncherFiles files)
        {
            string record = files.Download + "game/autopack/win32/bribedex.txt";
            // Polls up to 100 times at 100 ms, about 10 s, until the record exists and contains
            // --pos=; if time runs out it reads the file anyway, which throws if the file never
            // appeared.
            for (int i = 0; i < 100 && !(File.Exists(record) && File.ReadAllText(record).Contains("--pos=")); i++)
            {
                Thread.Sleep(100);
            }
            return File.ReadAllText(record);
        }

        private static string[] Scenes(string output)
        {
            // Takes each scene value up to the next & or whitespace, in output order; for example,
            // scene=a&x=1 scene=b gives a, b.
            return Regex.Matches(output, "scene=([^&\\s]+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        private static void Run(string program, string arguments, string folder)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments) { WorkingDirectory = folder, UseShellExecute = false };
            // Lets Mono map Windows-style paths, with backslashes or different letter case, onto
            // this file system.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                // A run longer than two minutes fails the test instead of hanging it, and so does
                // a nonzero exit code.
                Assert.True(process.WaitForExit(120000), program + " did not end");
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}

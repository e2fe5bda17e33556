using System.Collections;
using System.IO;
using Xunit;

namespace DorriVik.Tests
{
    public class ConfigMgrTests
    {
        /// <summary>
        /// The tag is the part of the intranet URL's file name between the last dash and the last
        /// dot. An empty tag never matches, and neither does a name with no dot after the dash.
        /// </summary>
        [Theory]
        [InlineData("http://intranet.example/game-beta.7z", "beta", true)]
        [InlineData("http://intranet.example/game-beta.7z", "alpha", false)]
        [InlineData("", "", false)]
        [InlineData("http://intranet.example/game-.7z", "", false)]
        [InlineData("http://intranet.example/game-beta", "beta", false)]
        public void WhiteListTagLiesBetweenTheLastDashAndTheLastDot(string intranetUrl, string isWhiteList, bool expected)
        {
            using (new LauncherFiles(isWhiteList, intranetUrl))
            {
                Assert.Equal(expected, new ConfigMgr().GetIsWhiteList());
            }
        }

        /// <summary>
        /// Rows: when white-listed, only the unpacked game decides. Otherwise, with must true, a
        /// local MD5 that is absent or differs from the remote one forces a download even over an
        /// unpacked game. A matching MD5 still downloads if the game is missing.
        /// </summary>
        [Theory]
        [InlineData(true, true, "old", false, false, true)]
        [InlineData(true, true, "old", false, true, false)]
        [InlineData(false, true, "old", true, true, true)]
        [InlineData(false, true, null, false, true, true)]
        [InlineData(false, true, "new", false, true, false)]
        [InlineData(false, true, "new", false, false, true)]
        [InlineData(false, null, "old", true, false, false)]
        [InlineData(false, false, "old", false, false, true)]
        public void NeedDownloadFollowsWhiteListMustMD5AndTheFilesOnDisk(bool whiteListed, bool? must, string localMD5, bool package, bool unpacked, bool expected)
        {
            using (LauncherFiles files = whiteListed ? new LauncherFiles("beta", "http://intranet.example/game-beta.7z") : new LauncherFiles())
            {
                ConfigMgr config = new ConfigMgr();
                if (localMD5 != null)
                {
                    config.SaveGameConfig("MD5", localMD5);
                }
                // The remote MD5 is always "new", so a local "new" means up to date. It is written
                // before ParseDownloadConfig, which reads it.
                LauncherFiles.WritePackageInfo(LauncherFiles.Base, "new", must);
                config.ParseDownloadConfig();
                files.PutOnDisk(package, unpacked);
                Assert.Equal(expected, config.GetNeedDownload());
            }
        }

        [Fact]
        public void PackageNameRecordedInConfigTxtWins()
        {
            using (new LauncherFiles())
            {
                // With no name recorded, the default game.7z is given.
                Assert.Equal("game.7z", new ConfigMgr().GetPackageName());
                new ConfigMgr().SaveGameConfig("oldGamePackageName", "old.7z");
                Assert.Equal("old.7z", new ConfigMgr().GetPackageName());
            }
        }

        [Fact]
        public void ConfigTxtKeepsCharactersThatStraddleTheReadChunks()
        {
            using (new LauncherFiles())
            {
                // {"DeviceMark":" is 15 bytes, so one of these multi-byte characters crosses byte 1024.
                string mark = new string('中', 400);
                // Each '中' is 3 bytes in UTF-8: 15 + 400 × 3 = 1215 bytes, and bytes 1023 to 1025
                // hold character 337.
                new ConfigMgr().SaveGameConfig("DeviceMark", mark);
                Assert.Equal(mark, new ConfigMgr().GetGameConfig("DeviceMark"));
            }
        }

        [Theory]
        [InlineData(true, false, true)]
        [InlineData(true, true, true)]
        [InlineData(false, true, false)]
        public void UnpackWhenTheGameIsMissingOrTheArchiveIsStillThere(bool package, bool unpacked, bool expected)
        {
            using (LauncherFiles files = new LauncherFiles())
            {
                files.PutOnDisk(package, unpacked);
                Assert.Equal(expected, new ConfigMgr().GetNeedUNZIP());
                // With both there, the old folder is cleared so that the unpack starts clean.
                Assert.Equal(unpacked && !package, Directory.Exists(files.Download + "game"));
            }
        }

        [Fact]
        public void SecondParseKeepsTheFirstValuesAndMustMayBeAbsent()
        {
            using (new LauncherFiles())
            {
                ConfigMgr config = new ConfigMgr();
                LauncherFiles.WritePackageInfo(LauncherFiles.Base, "first", null, "http://127.0.0.1/first.7z");
                config.ParseDownloadConfig();
                // An absent must reads as false.
                Assert.False(config.GetIsMustUpdate());

                LauncherFiles.WritePackageInfo(LauncherFiles.Base, "second", false, "http://127.0.0.1/second.7z");
                // The second parse sees "second", yet the URL and both local MD5 values stay those
                // of the first.
                config.ParseDownloadConfig();
                config.UpdateLocalMD5();
                Assert.Equal("http://127.0.0.1/first.7z", config.GetDownloadURL());
                Assert.Equal("first", config.GetFirstLocalMD5());
                Assert.Equal("first", config.GetSecondLocalMD5());
            }
        }

        [Fact]
        public void SetValueWritesOnlyKnownKeysBack()
        {
            using (new LauncherFiles())
            {
                ConfigMgr config = new ConfigMgr();
                // config.localMD5 holds the key name. It is stored as "localMD5" in
                // configInfo.txt.
                config.SetValue(config.localMD5, "abc");
                // A key that ConfigMgr does not know is dropped, not added.
                config.SetValue("unknownKey", "x");
                Hashtable onDisk = (Hashtable)MiniJSON.JsonDecode(File.ReadAllText(Path.Combine(LauncherFiles.Base, "configInfo.txt")));
                Assert.Equal("abc", onDisk["localMD5"]);
                Assert.False(onDisk.ContainsKey("unknownKey"));
            }
        }

        [Fact]
        public void ConfigIniGivesVersionAndPosWithTheirDefaults()
        {
            using (new LauncherFiles())
            {
                ConfigMgr config = new ConfigMgr();
                // Without config.ini, Version is 0 and Pos is 100952. The launcher flow test
                // expects this Pos on the game's command line.
                Assert.Equal(0, config.GameVersion);
                Assert.Equal(100952, config.WebPos);

                // Values under [Public] replace both defaults.
                File.WriteAllText(Path.Combine(LauncherFiles.Base, "config.ini"), "[Public]\nVersion=7\nPos=42\n");
                config = new ConfigMgr();
                Assert.Equal(7, config.GameVersion);
                Assert.Equal(42, config.WebPos);
            }
        }
    }
}

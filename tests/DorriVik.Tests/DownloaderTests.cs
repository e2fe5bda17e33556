using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace DorriVik.Tests
{
    public class DownloaderTests
    {
        private static byte[] Package()
        {
            byte[] content = new byte[3000];
            // A fixed seed makes every call give the same 3000 bytes; the full-download check
            // compares two calls.
            new Random(7).NextBytes(content);
            return content;
        }

        /// <summary>
        /// Runs one download as DownloadMgr does and tells whether it ended in success.
        /// </summary>
        private static bool Download(Downloader downloader, string url, string path)
        {
            bool? success = null;
            // success ?? true keeps an earlier failure, so a later success cannot turn it back to
            // true.
            downloader.downloadSuccess += (sender, e) => success = success ?? true;
            downloader.downloadFailure += (sender, e) => success = false;
            downloader.DownloadFile(url, path);
            // .Value throws if neither event fired, so a download that reports nothing fails the
            // test.
            return success.Value;
        }

        [Fact]
        public void PartialDownloadIsResumedWithARangeRequest()
        {
            using (LauncherFiles files = new LauncherFiles())
            using (new StandInServer(files.Www))
            {
                byte[] content = Package();
                File.WriteAllBytes(Path.Combine(files.Www, "game.7z"), content);
                // The part already on disk differs from the server's bytes, so a full download would show.
                byte[] part = new byte[1000];
                // The .downloading file is the partial download: 1000 of 3000 bytes, so resuming
                // starts at byte 1000.
                File.WriteAllBytes(files.Download + "game.7z.downloading", part);

                Downloader downloader = new Downloader();
                Assert.True(Download(downloader, LauncherFiles.Url + "game.7z", files.Download + "game.7z"));

                byte[] result = File.ReadAllBytes(files.Download + "game.7z");
                Assert.Equal(part.Concat(content.Skip(1000)), result);
                Assert.False(File.Exists(files.Download + "game.7z.downloading"));
                // The share already on disk when resuming: 1000 / 3000 ≈ 0.333, compared to 3
                // places.
                Assert.Equal(1000f / 3000f, downloader.continuePercent, 3);
            }
        }

        [Fact]
        public void PackageOfWrongLengthIsFetchedAgainAndNothingBehindTheAddressIsAFailure()
        {
            using (LauncherFiles files = new LauncherFiles())
            using (new StandInServer(files.Www))
            {
                File.WriteAllBytes(Path.Combine(files.Www, "game.7z"), Package());
                // A finished file of 10 bytes, when the server reports 3000, is replaced by a full
                // download.
                File.WriteAllBytes(files.Download + "game.7z", new byte[10]);
                Assert.True(Download(new Downloader(), LauncherFiles.Url + "game.7z", files.Download + "game.7z"));
                Assert.Equal(Package(), File.ReadAllBytes(files.Download + "game.7z"));

                // Nothing named missing.7z is in the served folder, so the server answers 404.
                Assert.False(Download(new Downloader(), LauncherFiles.Url + "missing.7z", files.Download + "missing.7z"));
            }
        }

        [Fact]
        public void TransferThatFailsIsOneFailureAndNoSuccess()
        {
            using (LauncherFiles files = new LauncherFiles())
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(LauncherFiles.Url);
                listener.Start();
                // The length is told, then the transfer itself is refused.
                Task server = Task.Run(() =>
                {
                    foreach (int status in new[] { 200, 503 })
                    {
                        HttpListenerResponse response = listener.GetContext().Response;
                        response.StatusCode = status;
                        response.Close(status == 200 ? Package() : new byte[0], false);
                    }
                });
                int successes = 0, failures = 0;
                Downloader downloader = new Downloader();
                downloader.downloadSuccess += (sender, e) => successes++;
                downloader.downloadFailure += (sender, e) => failures++;
                downloader.DownloadFile(LauncherFiles.Url + "game.7z", files.Download + "game.7z");
                Assert.True(server.Wait(10000));
                // Exactly one failure is reported, and no success comes with it.
                Assert.Equal(new[] { 0, 1 }, new[] { successes, failures });
            }
        }
    }
}

// Stand-in for the outside SevenZipSharp extractor over the Windows 7z.dll, which can't be had
// here: only the members R7zMgr calls, with the 7z decoding handed on to SharpCompress.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Readers;

namespace SevenZip
{
    public class SevenZipCompressor
    {
        private static string libraryPath;

        /// <summary>
        /// Records the path of the native library; the decoding here needs none.
        /// </summary>
        public static void SetLibraryPath(string libraryPath)
        {
            SevenZipCompressor.libraryPath = libraryPath;
        }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int percentDone)
        {
            PercentDone = percentDone;
        }

        public int PercentDone { get; private set; }
    }

    public class FileInfoEventArgs : EventArgs
    {
        public FileInfoEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }

    public class FileOverwriteEventArgs : EventArgs
    {
        public FileOverwriteEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }

    public class SevenZipExtractor : IDisposable
    {
        private readonly SevenZipArchive archive;

        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler<FileInfoEventArgs> FileExtractionStarted;
        public event EventHandler<FileOverwriteEventArgs> FileExists;
        public event EventHandler<EventArgs> ExtractionFinished;

        public SevenZipExtractor(string archiveFullName)
        {
            archive = SevenZipArchive.Open(archiveFullName);
        }

        /// <summary>
        /// Extracts on a thread of its own; a file that is already there is told with FileExists, then overwritten.
        /// </summary>
        public void BeginExtractArchive(string directory)
        {
            new Thread(() => ExtractArchive(directory)) { IsBackground = true }.Start();
        }

        private void ExtractArchive(string directory)
        {
            long total = Math.Max(1, archive.Entries.Sum(e => e.Size));
            long done = 0;
            using (IReader reader = archive.ExtractAllEntries())
            {
                while (reader.MoveToNextEntry())
                {
                    if (reader.Entry.IsDirectory)
                    {
                        continue;
                    }
                    string target = Path.Combine(directory, reader.Entry.Key);
                    if (File.Exists(target))
                    {
                        // SevenZipSharp lets a FileExists handler cancel or rename the overwrite.
                        // Here the args carry no such choice, and the file is always replaced.
                        FileExists?.Invoke(this, new FileOverwriteEventArgs(target));
                    }
                    FileExtractionStarted?.Invoke(this, new FileInfoEventArgs(reader.Entry.Key));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (FileStream output = File.Create(target))
                    {
                        reader.WriteEntryTo(output);
                    }
                    done += reader.Entry.Size;
                    Extracting?.Invoke(this, new ProgressEventArgs((int)(done * 100 / total)));
                }
            }
            ExtractionFinished?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }
}

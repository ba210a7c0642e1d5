/*
 * Disposable downloader contract that returns either a success flag with the saved path or a
 * Stream.
 */
using System;
using System.IO;

namespace CalraNix.Common.Interfaces.Utilities
{
    public interface IFileDownloader : IDisposable
    {
        bool DownloadFile(string pathToDownload, out string savedPath);
        Stream DownloadFile(string pathToDownload);
    }
}

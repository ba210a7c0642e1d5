/*
 * Declares a disposable downloader that either reports a saved path through out or returns a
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

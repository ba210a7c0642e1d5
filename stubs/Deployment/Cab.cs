// Stand-in for WiX DTF's cabinet library (Microsoft.Deployment.Compression and its .Cab part),
// which is not served here: CabInfo.Unpack hands the cabinet to Debian's gcab ("gcab -x -C dir
// file"), which writes its files, folders kept, into the destination folder. A cabinet gcab can't
// read (a missing, damaged or foreign file) throws, with gcab's message.
using System.Diagnostics;
using System.IO;

namespace Microsoft.Deployment.Compression
{
    /// <summary>An archive file, by its path.</summary>
    public abstract class ArchiveInfo
    {
        protected ArchiveInfo(string path)
        {
            FullName = Path.GetFullPath(path);
        }

        public string FullName { get; }

        /// <summary>Extracts every file of the archive into the folder.</summary>
        public abstract void Unpack(string destDirectory);
    }
}

namespace Microsoft.Deployment.Compression.Cab
{
    /// <summary>A cabinet (.cab) file.</summary>
    public class CabInfo : ArchiveInfo
    {
        public CabInfo(string path) : base(path)
        {
        }

        public override void Unpack(string destDirectory)
        {
            var start = new ProcessStartInfo("gcab", "-x -C \"" + Path.GetFullPath(destDirectory) + "\" \"" + FullName + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            using (var gcab = Process.Start(start))
            {
                gcab.StandardOutput.ReadToEnd();
                var error = gcab.StandardError.ReadToEnd();
                gcab.WaitForExit();
                if (gcab.ExitCode != 0)
                {
                    throw new IOException("gcab could not unpack " + FullName + ": " + error.Trim());
                }
            }
        }
    }
}

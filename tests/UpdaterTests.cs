/*
 * Exercises the updater end to end: each test builds its files and zips in a temp folder, wraps an
 * UpdateManifest in an update zip through MakeUpdateZip, then calls UpdateHelper.LoadUpdateFile
 * before PerformUpdate. xUnit makes a new instance for each test, so the constructor gives every
 * test a fresh folder and Dispose removes it with all its contents. Assertions check the files
 * each step left behind and the result of each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using VelraLio.Updater;
using VelraLio.Updater.UpdateActions;
using VelraLio.Updater.Utility;
using Xunit;

namespace RCM.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets its own folder
        /// name.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "UpdaterTests" + Guid.NewGuid().ToString("N"));

        public UpdaterTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The recursive flag is needed because tests leave files and subfolders behind; a
            // non-empty folder would otherwise throw.
            Directory.Delete(_folder, true);
        }

        private string Path_(string name) => Path.Combine(_folder, name);

        /// <summary>
        /// An update zip holding UpdateManifest.xml written as the updater writes XML.
        /// </summary>
        private string MakeUpdateZip(UpdateManifest manifest)
        {
            var manifestFile = Path_("UpdateManifest.xml");
            // The manifest is written into the temp folder first, and a false result from the
            // writer fails the test here rather than later at load time.
            Assert.True(UpdateXmlHelper.WriteToXml(manifest, manifestFile));
            var zip = Path_("update.zip");
            // Create mode refuses an existing file, so MakeUpdateZip can run only once per test
            // instance.
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(manifestFile, "UpdateManifest.xml");
            }
            return zip;
        }

        /// <summary>
        /// Order, not list position, decides when a step runs.
        /// </summary>
        private static UpdateManifest.InstallStep Step(int order, UpdateAction action) => new UpdateManifest.InstallStep { Order = order, Action = action };

        [Fact]
        public void PerformUpdateCopiesExtractsAndDeletesInManifestOrder()
        {
            File.WriteAllText(Path_("new.dll"), "version 2");
            Directory.CreateDirectory(Path_("forms"));
            File.WriteAllText(Path.Combine(Path_("forms"), "form.k3z"), "form");
            var payload = Path_("payload.zip");
            // The payload's single entry sits under "sub/", so extraction has to create that
            // subfolder inside "out".
            using (var archive = ZipFile.Open(payload, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("sub/readme.txt").Open()))
                {
                    writer.Write("extracted");
                }
            }

            // Listed out of order: the delete of new.dll must come after its copy.
            var zip = MakeUpdateZip(new UpdateManifest
            {
                VersionInfoUpgrade = "2.0",
                UpgradeInstructions = new List<UpdateManifest.InstallStep>
                {
                    Step(3, new DeleteFileAction { FileName = Path_("new.dll") }),
                    Step(1, new CopyFileAction { Source = Path_("new.dll"), Destination = Path_("installed.dll"), OverWriteExistingFile = true }),
                    Step(2, new ExtractAllFilesAction { SourceZip = payload, DestinationFolder = Path_("out") }),
                    Step(4, new CopyFolderContentsAction { SourceFolder = Path_("forms"), DestinationFolder = Path_("new forms") })
                }
            });

            var helper = new UpdateHelper();
            var log = new List<string>();
            Assert.True(helper.LoadUpdateFile(zip));
            Assert.Equal("2.0", helper.VersionInfoUpgrade);
            // PerformUpdate reports progress through the callback, and log.Add collects each line
            // for the check below.
            Assert.True(helper.PerformUpdate(log.Add));

            Assert.Equal("version 2", File.ReadAllText(Path_("installed.dll")));
            Assert.Equal("extracted", File.ReadAllText(Path.Combine(Path_("out"), "sub", "readme.txt")));
            // installed.dll holding "version 2" and new.dll being gone together show that step 1
            // copied before step 3 deleted.
            Assert.False(File.Exists(Path_("new.dll")));
            // The destination name contains a space and did not exist beforehand.
            Assert.Equal("form", File.ReadAllText(Path.Combine(Path_("new forms"), "form.k3z")));
            Assert.Contains("Completed Update Actions", log);
        }

        [Fact]
        public void LoadUpdateFileFailsForAZipWithoutManifest()
        {
            var zip = Path_("empty.zip");
            // Disposing the archive straight away writes a valid zip with no entries, so no
            // UpdateManifest.xml entry exists.
            using (ZipFile.Open(zip, ZipArchiveMode.Create))
            {
            }

            Assert.False(new UpdateHelper().LoadUpdateFile(zip));
        }

        [Fact]
        public void PerformUpdateFailsOnAnEntryOutsideTheExtractFolder()
        {
            var payload = Path_("evil.zip");
            using (var archive = ZipFile.Open(payload, ZipArchiveMode.Create))
            {
                // Joined to the "out" destination, "../escaped.txt" resolves to the temp folder
                // itself.
                using (var writer = new StreamWriter(archive.CreateEntry("../escaped.txt").Open()))
                {
                    writer.Write("x");
                }
            }
            var zip = MakeUpdateZip(new UpdateManifest
            {
                UpgradeInstructions = new List<UpdateManifest.InstallStep>
                {
                    Step(1, new ExtractAllFilesAction { SourceZip = payload, DestinationFolder = Path_("out") })
                }
            });

            var helper = new UpdateHelper();
            Assert.True(helper.LoadUpdateFile(zip));
            // A null log callback is passed; the test expects a false result, not an exception.
            Assert.False(helper.PerformUpdate(null));
            // Confirms that nothing was written at the path the entry resolves to.
            Assert.False(File.Exists(Path_("escaped.txt")));
        }
    }
}

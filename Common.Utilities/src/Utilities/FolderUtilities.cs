/*
 * Grants the built-in Users group and Everyone full control over a folder tree:
 * GrantFullAccessToAllUsers lists every subfolder and file, then adds allow rules to the root and
 * to each entry. Folder rules also carry inheritance flags, so items created later pick up the
 * access; file rules apply to the file alone.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using System.Linq;
using System.IO;
using System;

namespace Common.Utilities.Utilities
{
    internal static class FolderUtilities
    {
        /// <summary>
        /// Both well-known SIDs get an identical rule; adding a SID here extends every grant.
        /// </summary>
        private static readonly WellKnownSidType[] SidList = new[]
                                                {
                                                    WellKnownSidType.BuiltinUsersSid,
                                                    WellKnownSidType.WorldSid
                                                };

        public static bool GrantFullAccessToAllUsers(string folder)
        {
            try
            {
                // Both listings are taken before any permission change, so a missing or unreadable
                // folder fails here with nothing altered.
                var directories = Directory.GetDirectories(folder, "*", SearchOption.AllDirectories).ToList();
                var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).ToList();
                SetFilePermission(folder);
                SetFolderPermission(folder);
                foreach (var dir in directories)
                {
                    SetFolderPermission(dir);
                }
                foreach (var file in files)
                {
                    SetFilePermission(file);
                }

            }
            catch (Exception)
            {
                // Any exception stops the walk; rules already written stay in place and the caller
                // only sees false.
                return false;
            }
            return true;
        }
        private static void SetFilePermission(string fileName)
        {
            var fi = new FileInfo(fileName);
            // Get a FileSecurity object that represents the
            // current security settings.

            var fSecurity = fi.GetAccessControl();

            foreach (var sid in SidList)
            {
                // Add the FileSystemAccessRule to the security settings.

                var accessRule = new FileSystemAccessRule(new SecurityIdentifier(sid, null), FileSystemRights.FullControl, AccessControlType.Allow);
                // AddAccessRule merges into the existing access list rather than replacing it, so
                // earlier entries remain.
                fSecurity.AddAccessRule(accessRule);
            }
            // Set the new access settings.

            fi.SetAccessControl(fSecurity);
        }
        private static void SetFolderPermission(string folderName)
        {
            var di = new DirectoryInfo(folderName);
            var dSecurity = di.GetAccessControl();
            // ContainerInherit and ObjectInherit make subfolders and files inherit this rule;
            // PropagationFlags.None keeps it on the folder itself as well.
            foreach (var sid in SidList)
            {
                // Add the FileSystemAccessRule to the security settings.
                var accessRule = new FileSystemAccessRule(new SecurityIdentifier(sid, null),
                                                                 FileSystemRights.FullControl,
                                                                 InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                                 PropagationFlags.None,
                                                                 AccessControlType.Allow);
                dSecurity.AddAccessRule(accessRule);
            }
            // Set the new access settings.
            di.SetAccessControl(dSecurity);
        }
    }
}

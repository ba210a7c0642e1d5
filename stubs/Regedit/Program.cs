// Stands in for Windows' regedit.exe, which RcmInstallHelper runs as "regedit.exe /s FILE" to
// import a .reg file. It imports the file into the registry this machine's programs read (Mono's):
// each [HIVE\key] section is created and its "name"="text" and "name"=dword:hex values are set
// (@ is the key's default value). /s, silent, is the only mode; other switches are refused.
//
// Usage: regedit.exe /s FILE. Exit code 0 when every line was imported, 1 otherwise.
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace Stubs.Regedit
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2 || !args[0].Equals("/s", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("Usage: regedit.exe /s FILE");
                return 1;
            }

            var ok = true;
            RegistryKey key = null;
            foreach (var raw in File.ReadAllLines(args[1]))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("Windows Registry Editor") || line == "REGEDIT4")
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    key?.Close();
                    key = OpenKey(line.Substring(1, line.Length - 2));
                    ok &= key != null;
                    continue;
                }

                var equals = line.IndexOf("\"=", StringComparison.Ordinal) + 1;
                if (line.StartsWith("@="))
                {
                    equals = 1;
                }

                if (key == null || equals <= 0 || !SetValue(key, line.Substring(0, equals), line.Substring(equals + 1)))
                {
                    Console.Error.WriteLine("regedit: not imported: " + line);
                    ok = false;
                }
            }

            key?.Close();
            return ok ? 0 : 1;
        }

        private static RegistryKey OpenKey(string path)
        {
            var slash = path.IndexOf('\\');
            var hive = slash < 0 ? path : path.Substring(0, slash);
            var subKey = slash < 0 ? "" : path.Substring(slash + 1);
            switch (hive)
            {
                case "HKEY_LOCAL_MACHINE":
                    return Registry.LocalMachine.CreateSubKey(subKey);
                case "HKEY_CURRENT_USER":
                    return Registry.CurrentUser.CreateSubKey(subKey);
                default:
                    return null;
            }
        }

        private static bool SetValue(RegistryKey key, string name, string data)
        {
            name = name == "@" ? "" : name.Substring(1, name.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
            if (data.StartsWith("dword:"))
            {
                int number;
                if (!int.TryParse(data.Substring(6), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
                {
                    return false;
                }
                key.SetValue(name, number, RegistryValueKind.DWord);
                return true;
            }

            if (data.Length < 2 || !data.StartsWith("\"") || !data.EndsWith("\""))
            {
                return false;
            }
            key.SetValue(name, data.Substring(1, data.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\"));
            return true;
        }
    }
}

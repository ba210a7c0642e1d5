// Stands in for Windows' regedit.exe, which RcmInstallHelper runs as "regedit.exe /s FILE" to
// import a .reg file. It imports the file into the registry this machine's programs read (Mono's):
// each [HKEY_LOCAL_MACHINE\key] section is created and its "name"=dword:hex values are set, which is
// what the one file it is given (Tls12Enable.reg) holds. /s, silent, is the only mode; other
// switches are refused.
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
        private const string Hive = "[HKEY_LOCAL_MACHINE\\";
        private const string Dword = "\"=dword:";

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
                if (line.Length == 0 || line.StartsWith("Windows Registry Editor"))
                {
                    continue;
                }

                if (line.StartsWith("["))
                {
                    key?.Close();
                    key = line.StartsWith(Hive) && line.EndsWith("]") ? Registry.LocalMachine.CreateSubKey(line.Substring(Hive.Length, line.Length - Hive.Length - 1)) : null;
                    ok &= key != null;
                    continue;
                }

                var equals = line.IndexOf(Dword, StringComparison.Ordinal);
                int number;
                if (key == null || !line.StartsWith("\"") || equals < 0
                    || !int.TryParse(line.Substring(equals + Dword.Length), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
                {
                    Console.Error.WriteLine("regedit: not imported: " + line);
                    ok = false;
                    continue;
                }
                key.SetValue(line.Substring(1, equals - 1), number, RegistryValueKind.DWord);
            }

            key?.Close();
            return ok ? 0 : 1;
        }
    }
}

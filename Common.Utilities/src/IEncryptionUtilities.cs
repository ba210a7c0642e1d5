/*
 * Declares AES-256 encryption and decryption of files and of strings, in plain and WithPassPhrase
 * variants. Each takes a pass phrase and returns a message through out results.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Common.Utilities
{
    /// <summary>
    /// As a dual COM interface, its member order fixes the vtable layout, so new members belong at
    /// the end.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IEncryptionUtilities
    {
        bool EncryptFileAes256(string inFile, string outFile, bool deleteInFile, string passPhrase, out string results);
        bool DecryptFileAes256(string inFile, string outFile, bool deleteInFile, string passPhrase, out string results);
        bool EncryptFileWithPassPhraseAes256(string inFile, string outFile, bool deleteInFile, string passPhrase,
            out string results);
        bool DecryptFileWithPassPhraseAes256(string inFile, string outFile, bool deleteInFile, string passPhrase,
            out string results);
        string DecryptStringAes256(string value, string passPhrase, out string results);
        string EncryptStringAes256(string value, string passPhrase, out string results);
        string DecryptStringWithPassPhraseAes256(string value, string passPhrase, out string results);
        string EncryptStringWithPassPhraseAes256(string value, string passPhrase, out string results);
    }

}

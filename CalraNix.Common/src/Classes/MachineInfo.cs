using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CalraNix.Common.Classes
{
    /// <summary>
    /// One fact about this machine that the updater keeps: StoreData records it, GetData reads it back.
    /// </summary>
    internal interface IMachineInfo
    {
        void StoreData();

        string GetData();
    }

    /// <summary>
    /// The machine info file (%ProgramData%\TelriLin Updater\OEUMI.CFG): one MachineInfo element
    /// holding each fact as a child element.
    /// </summary>
    internal abstract class MachineInfoFile : IMachineInfo
    {
        private static readonly object FileLock = new object();

        internal static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            Constants.CalraNixApplicationFolderName, Constants.OEUMachineInfoFileName);

        /// <summary>
        /// Name of the element this fact is kept in.
        /// </summary>
        protected abstract string ElementName { get; }

        /// <summary>
        /// The value StoreData records, given the one already stored (null when there is none).
        /// </summary>
        protected abstract string NewValue(string storedValue);

        public void StoreData()
        {
            lock (FileLock)
            {
                var document = Load();
                var element = document.Root.Element(ElementName);
                var value = NewValue(element?.Value);
                if (element == null)
                {
                    document.Root.Add(new XElement(ElementName, value));
                }
                else
                {
                    element.Value = value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                document.Save(FilePath);
            }
        }

        public string GetData()
        {
            lock (FileLock)
            {
                return Load().Root.Element(ElementName)?.Value;
            }
        }

        private static XDocument Load()
        {
            if (File.Exists(FilePath))
            {
                return XDocument.Load(FilePath);
            }
            return new XDocument(new XComment(Constants.XmlCommentString), new XElement(Constants.MachineInfo));
        }
    }

    /// <summary>
    /// The machine's finger print: a GUID made once and kept.
    /// </summary>
    internal class MachineFingerPrint : MachineInfoFile
    {
        protected override string ElementName => Constants.FingerPrintGUID;

        protected override string NewValue(string storedValue)
        {
            return string.IsNullOrWhiteSpace(storedValue) ? Guid.NewGuid().ToString() : storedValue;
        }
    }

    /// <summary>
    /// The machine's operating system, recorded anew on each StoreData.
    /// </summary>
    internal class MachineOS : MachineInfoFile
    {
        protected override string ElementName => Constants.OperatingSystem;

        protected override string NewValue(string storedValue)
        {
            return Environment.OSVersion.ToString();
        }
    }
}

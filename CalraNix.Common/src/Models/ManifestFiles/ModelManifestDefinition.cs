using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace CalraNix.Common.Models.ManifestFiles
{
    /// <summary>
    /// The manifest definition of a downloaded package, read from its manifest file.
    /// </summary>
    public class ModelManifestDefinition : ModelManifestDefinitionFile
    {
        /// <summary>
        /// Reads the manifest file (as ModelManifestDefinitionFile.SaveFile writes it) into this object.
        /// </summary>
        public void OpenManifest(string filePath)
        {
            ModelManifestDefinitionFile manifest;
            using (var reader = XmlReader.Create(filePath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                manifest = (ModelManifestDefinitionFile)new XmlSerializer(typeof(ModelManifestDefinitionFile)).Deserialize(reader);
            }

            ManifestId = manifest.ManifestId;
            ShowUiDuringUpdate = manifest.ShowUiDuringUpdate;
            CopyOperations = manifest.CopyOperations;
            DeleteOperations = manifest.DeleteOperations;
            ExecuteOperations = manifest.ExecuteOperations;
            IncludeOperations = manifest.IncludeOperations;
            MoveOperations = manifest.MoveOperations;
            RegisterComOperations = manifest.RegisterComOperations;
            TerminateOperations = manifest.TerminateOperations;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using CalraNix.Common.Models.ManifestItems;

namespace CalraNix.Common.Models.ManifestFiles
{
    /// <summary>
    /// This class serves as a base for any manifest file. 
    /// </summary>
    [XmlRoot("ManifestDefinition")]
    public class ModelManifestDefinitionFile
    {
        // Private member variables.
        private string _manifestId;
        /// <summary>
        /// Written to and read from the XML through the public property, so renaming the property
        /// changes the element name in saved manifests.
        /// </summary>
        private bool _showUiDuringUpdate;

        /// <summary>
        /// Each operation kind has its own list so the serializer writes each kind under its own
        /// element. Each kind's position within one list is kept only until GetItems re-sorts
        /// everything by Order.
        /// </summary>
        private List<ModelManifestItemCopy> _copyOperations;
        private List<ModelManifestItemDelete> _deleteOperations;
        private List<ModelManifestItemExecute> _executeOperations;
        private List<ModelManifestItemInclude> _includeOperations;
        private List<ModelManifestItemMove> _moveOperations;
        private List<ModelManifestItemRegisterCom> _registerComOperations;
        private List<ModelManifestItemTerminate> _terminateOperations;

        /// <summary>The ID of the manifest.</summary>
        public string ManifestId
        {
            get { return _manifestId; }
            set { _manifestId = value; }
        }

        /// <summary>If the UI will be shown during an update.</summary>
        public bool ShowUiDuringUpdate
        {
            get { return _showUiDuringUpdate; }
            set { _showUiDuringUpdate = value; }
        }

        /// <summary>Getter/setter for the copy operations.</summary>
        public List<ModelManifestItemCopy> CopyOperations
        {
            get { return _copyOperations; }
            set { _copyOperations = value; }
        }

        /// <summary>Getter/setter for the delete operations.</summary>
        public List<ModelManifestItemDelete> DeleteOperations
        {
            get { return _deleteOperations; }
            set { _deleteOperations = value; }
        }

        /// <summary>Getter/setter for the execute operations.</summary>
        public List<ModelManifestItemExecute> ExecuteOperations
        {
            get { return _executeOperations; }
            set { _executeOperations = value; }
        }

        /// <summary>Getter/setter for the include operations.</summary>
        public List<ModelManifestItemInclude> IncludeOperations
        {
            get { return _includeOperations; }
            set { _includeOperations = value; }
        }

        /// <summary>Getter/setter for the move operations.</summary>
        public List<ModelManifestItemMove> MoveOperations
        {
            get { return _moveOperations; }
            set { _moveOperations = value; }
        }

        /// <summary>Getter/setter for the register com operations.</summary>
        public List<ModelManifestItemRegisterCom> RegisterComOperations
        {
            get { return _registerComOperations; }
            set { _registerComOperations = value; }
        }

        /// <summary>Getter/setter for the terminate operations.</summary>
        public List<ModelManifestItemTerminate> TerminateOperations
        {
            get { return _terminateOperations; }
            set { _terminateOperations = value; }
        }

        /// <summary>Default Constructor</summary>
        public ModelManifestDefinitionFile()
        {
            // Every list starts empty rather than null so GetItems can enumerate them without
            // checks. A setter can still assign null, and GetItems would then throw.
            CopyOperations = new List<ModelManifestItemCopy>();
            DeleteOperations = new List<ModelManifestItemDelete>();
            ExecuteOperations = new List<ModelManifestItemExecute>();
            IncludeOperations = new List<ModelManifestItemInclude>();
            MoveOperations = new List<ModelManifestItemMove>();
            RegisterComOperations = new List<ModelManifestItemRegisterCom>();
            TerminateOperations = new List<ModelManifestItemTerminate>();
        }

        /// <summary>This is a convenience constructor that takes in a list and populats the operations.</summary>
        /// <param name="items">The ObservableCollection of items.</param>
        public ModelManifestDefinitionFile(ObservableCollection<ModelManifestItemBase> items)
            : this()
        {
            // A null collection gives the same empty manifest as the default constructor.
            if (items != null)
            {
                foreach (ModelManifestItemBase item in items)
                {
                    // An item whose OperationType is none of the cases below is skipped without
                    // error and will be absent from GetItems and from the saved XML.
                    switch (item.OperationType)
                    {
                        case Helper.OperationType.Copy:
                            // The "as" cast gives null when the item's runtime type does not match
                            // its OperationType, and that null is still added to the list.
                            CopyOperations.Add(item as ModelManifestItemCopy);
                            break;
                        case Helper.OperationType.Delete:
                            DeleteOperations.Add(item as ModelManifestItemDelete);
                            break;
                        case Helper.OperationType.Execute:
                            ExecuteOperations.Add(item as ModelManifestItemExecute);
                            break;
                        case Helper.OperationType.Include:
                            IncludeOperations.Add(item as ModelManifestItemInclude);
                            break;
                        case Helper.OperationType.Move:
                            MoveOperations.Add(item as ModelManifestItemMove);
                            break;
                        case Helper.OperationType.RegisterCom:
                            RegisterComOperations.Add(item as ModelManifestItemRegisterCom);
                            break;
                        case Helper.OperationType.Terminate:
                            TerminateOperations.Add(item as ModelManifestItemTerminate);
                            break;
                    }
                }
            }
        }

        /// <summary>Returns a sorted ObservableCollection of a ModelManifestitemBase.</summary>
        /// <returns>ObservableCollection<ModelManifestItemBase>.</returns>
        public ObservableCollection<ModelManifestItemBase> GetItems()
        {
            // Gathered into an unsorted collection first, then copied into a new sorted one below,
            // so the caller never sees the unsorted order.
            ObservableCollection<ModelManifestItemBase> items = new ObservableCollection<ModelManifestItemBase>();

            // Add all Copy operations.
            foreach (ModelManifestItemCopy copy in CopyOperations)
                items.Add(copy);

            // Add all Delete operations.
            foreach (ModelManifestItemDelete delete in DeleteOperations)
                items.Add(delete);

            // Add all Execute operations.
            foreach (ModelManifestItemExecute execute in ExecuteOperations)
                items.Add(execute);

            // Add all Include operations.
            foreach (ModelManifestItemInclude include in IncludeOperations)
                items.Add(include);

            // Add all Move operations.
            foreach (ModelManifestItemMove move in MoveOperations)
                items.Add(move);

            // Add all RegisterCom operations.
            foreach (ModelManifestItemRegisterCom registerCom in RegisterComOperations)
                items.Add(registerCom);

            // Add all Terminate operations.
            foreach (ModelManifestItemTerminate terminate in TerminateOperations)
                items.Add(terminate);


            // OrderBy is a stable sort, so items with equal Order keep the grouping built above:
            // copy, delete, execute, include, move, register, terminate. Two items with Order 1,
            // one copy and one delete, come back with the copy first.
            ObservableCollection<ModelManifestItemBase> sortedItems = new ObservableCollection<ModelManifestItemBase>
                (items.OrderBy(i => i.Order));

            // Return the sorted collection.
            return sortedItems;
        }

        /// <summary>Saves this object as an XML file.</summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>If the file saved successfully.</returns>
        public bool SaveFile(string filePath)
        {
            // Starts as success, and only an exception from building the serializer, opening the
            // file or writing it turns it to failure.
            bool didSave = true;

            // Serialize this manifest as XML and save it to the requested file path.
            try
            {
                // XmlSerializer needs a public parameterless constructor, which is why the default
                // constructor is kept and fills in the empty lists.
                XmlSerializer manifestSerializer = new XmlSerializer(typeof(ModelManifestDefinitionFile));
                // StreamWriter creates the file or overwrites an existing one. If serializing
                // fails partway, the part already written can remain on disk even though false is
                // returned.
                using (System.IO.TextWriter tw = new System.IO.StreamWriter(filePath))
                    manifestSerializer.Serialize(tw, this);
            }
            catch (Exception)
            {
                // The exception itself is dropped, so callers learn only that the save failed, not
                // why.
                didSave = false;
            }

            // Return the save state.
            return didSave;
        }
    }
}

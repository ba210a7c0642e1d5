using CalraNix.Common.Helper;

namespace CalraNix.Common.Models.ManifestItems
{
    /// <summary>
    /// A Delete operation of a manifest definition.
    /// </summary>
    public class ModelManifestItemDelete : ModelManifestItemBase
    {
        public ModelManifestItemDelete()
        {
            OperationType = OperationType.Delete;
        }
    }
}

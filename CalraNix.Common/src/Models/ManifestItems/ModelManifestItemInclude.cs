using CalraNix.Common.Helper;

namespace CalraNix.Common.Models.ManifestItems
{
    /// <summary>
    /// A Include operation of a manifest definition.
    /// </summary>
    public class ModelManifestItemInclude : ModelManifestItemBase
    {
        public ModelManifestItemInclude()
        {
            OperationType = OperationType.Include;
        }
    }
}

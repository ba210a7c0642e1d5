using CalraNix.Common.Helper;

namespace CalraNix.Common.Models.ManifestItems
{
    /// <summary>
    /// A Move operation of a manifest definition.
    /// </summary>
    public class ModelManifestItemMove : ModelManifestItemBase
    {
        public ModelManifestItemMove()
        {
            OperationType = OperationType.Move;
        }
    }
}

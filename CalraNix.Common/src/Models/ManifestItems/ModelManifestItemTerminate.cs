using CalraNix.Common.Helper;

namespace CalraNix.Common.Models.ManifestItems
{
    /// <summary>
    /// A Terminate operation of a manifest definition.
    /// </summary>
    public class ModelManifestItemTerminate : ModelManifestItemBase
    {
        public ModelManifestItemTerminate()
        {
            OperationType = OperationType.Terminate;
        }
    }
}

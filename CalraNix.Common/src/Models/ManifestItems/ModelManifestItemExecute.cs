using CalraNix.Common.Helper;

namespace CalraNix.Common.Models.ManifestItems
{
    /// <summary>
    /// A Execute operation of a manifest definition.
    /// </summary>
    public class ModelManifestItemExecute : ModelManifestItemBase
    {
        public ModelManifestItemExecute()
        {
            OperationType = OperationType.Execute;
        }
    }
}

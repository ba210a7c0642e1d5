using CalraNix.Common.Helper;

namespace CalraNix.Common.Models.ManifestItems
{
    /// <summary>
    /// A RegisterCom operation of a manifest definition.
    /// </summary>
    public class ModelManifestItemRegisterCom : ModelManifestItemBase
    {
        public ModelManifestItemRegisterCom()
        {
            OperationType = OperationType.RegisterCom;
        }
    }
}

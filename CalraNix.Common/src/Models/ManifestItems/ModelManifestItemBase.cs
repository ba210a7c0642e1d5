/*
 * Base class of every manifest operation kind: it holds Order and OperationType, and raises
 * PropertyChanged only when one of them really changes. Its default validation passes with an
 * empty message, so a kind that does not override ValidateItem is always accepted. Its default
 * packaging and run return false, so a kind must override them to report success.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using CalraNix.Common.Helper;

namespace CalraNix.Common.Models.ManifestItems
{
    /// <summary>
    /// One operation of a manifest definition: its kind and its place (Order) in the run. A kind
    /// validates, packages and runs itself; a kind with no operation of its own does nothing and
    /// reports false.
    /// </summary>
    [XmlInclude(typeof(ModelManifestItemCopy))]
    [XmlInclude(typeof(ModelManifestItemDelete))]
    [XmlInclude(typeof(ModelManifestItemExecute))]
    [XmlInclude(typeof(ModelManifestItemInclude))]
    [XmlInclude(typeof(ModelManifestItemMove))]
    [XmlInclude(typeof(ModelManifestItemRegisterCom))]
    [XmlInclude(typeof(ModelManifestItemTerminate))]
    public abstract class ModelManifestItemBase : INotifyPropertyChanged
    {
        private int _order;
        private OperationType _operationType;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Order
        {
            get => _order;
            set
            {
                // Assigning the value already held returns here, so setting it again raises no
                // PropertyChanged.
                if (value == _order) return;
                _order = value;
                OnPropertyChanged();
            }
        }

        public OperationType OperationType
        {
            get => _operationType;
            set
            {
                if (value == _operationType) return;
                _operationType = value;
                OnPropertyChanged();
            }
        }

        public virtual bool ValidateItem(out string message)
        {
            message = string.Empty;
            return true;
        }

        public virtual bool Package(string tempPath)
        {
            return false;
        }

        public virtual bool RunOperation(out string message, string mainPath)
        {
            message = string.Empty;
            return false;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, for example "Order" from the
        /// Order setter. With no subscribers, nothing is raised.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

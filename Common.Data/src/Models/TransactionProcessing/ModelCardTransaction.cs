/*
 * Provides only PropertyChanged and a private helper that raises it when a handler is attached;
 * there are no fields or properties.
 */
using System.ComponentModel;

namespace Common.Data.Models.TransactionProcessing
{
    internal class ModelCardTransaction : INotifyPropertyChanged
    {
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }

        }
        #endregion
    }
}

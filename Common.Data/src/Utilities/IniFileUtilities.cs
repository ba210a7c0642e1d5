using System.ComponentModel;

namespace Common.Utilities.Utilities
{
    /// <summary>
    /// Base class of the INI file models: keeps the path of the INI file the model belongs to and
    /// raises PropertyChanged for the models' setters.
    /// </summary>
    public abstract class IniFileUtilities : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected IniFileUtilities(string iniFilePath)
        {
            IniFilePath = iniFilePath;
        }

        /// <summary>
        /// Full path of the INI file, as given to the constructor.
        /// </summary>
        public string IniFilePath { get; }

        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}

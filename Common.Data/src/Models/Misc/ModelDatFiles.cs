/*
 * Holds two text values, Clerks and ZipCodes, for binding. Each setter stores its value and raises
 * PropertyChanged with its own name through Notify, even if the value is unchanged.
 */
using System.ComponentModel;

namespace Common.Data.Models.Misc
{
    public class ModelDatFiles : INotifyPropertyChanged
    {
        private string _clerks;
        public string Clerks
        {
            get { return _clerks; }
            set
            {
                _clerks = value;
                Notify("Clerks");
            }
        }

        private string _zipcodes;
        public string ZipCodes
        {
            get { return _zipcodes; }
            set
            {
                _zipcodes = value;
                Notify("ZipCodes");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no handler attached, the event is null and nothing is raised.
        /// </summary>
        private void Notify(string propName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propName)); }
        }
    }
}

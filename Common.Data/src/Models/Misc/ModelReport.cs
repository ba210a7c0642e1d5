/*
 * Holds one report's display name, enabled flag, day count and copy count for binding. The setters
 * raise PropertyChanged with their own names through Notify. AutomationProperty mirrors
 * DisplayName and raises no event of its own.
 */
using System.ComponentModel;

namespace Common.Data.Models.Misc
{
    public class ModelReport : INotifyPropertyChanged
    {

        protected string PropertyName;

        public event PropertyChangedEventHandler PropertyChanged;
        private void Notify(string propName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propName)); }
        }

        /// <summary>
        /// Read-only and computed from DisplayName on each read. Changing DisplayName raises only
        /// "DisplayName", not "AutomationProperty".
        /// </summary>
        public string AutomationProperty
        {
            get { return DisplayName; }
        }

        private bool _enabled;

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                Notify("Enabled");
            }
        }

        private string _displayName;
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                Notify("DisplayName");
            }
        }

        /// <summary>
        /// An int that defaults to 0, with no range check, so zero or negative day counts are
        /// stored as given.
        /// </summary>
        private int _numberofDay;
        public int NumberofDay
        {
            get { return _numberofDay; }
            set
            {
                _numberofDay = value;
                Notify("NumberofDay");
            }
        }

        /// <summary>
        /// Defaults to 0 and is not range-checked.
        /// </summary>
        private int _copies;
        public int Copies
        {
            get { return _copies; }
            set
            {
                _copies = value;
                Notify("Copies");
            }
        }
    }
}

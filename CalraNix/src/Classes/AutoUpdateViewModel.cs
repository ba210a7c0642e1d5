/*
 * Bindable state for auto-update settings: each property raises PropertyChanged through
 * OnPropertyChanged so bound controls refresh. The three install-mode flags and InstallFrequency
 * skip the event when the new value equals the old one, while the day-string, day-list and time
 * properties raise it on every assignment, even when the value is unchanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CalraNix.Annotations;

namespace CalraNix.Classes
{
    public class AutoUpdateViewModel : INotifyPropertyChanged
    {

        private bool _anyTimeInstall;
        public bool AnyTimeInstall
        {
            get => _anyTimeInstall;
            set
            {
                // Returning early on an equal value means re-assigning the same flag raises no
                // event.
                if (value == _anyTimeInstall) return;
                _anyTimeInstall = value;
                OnPropertyChanged();
            }
        }
        private bool _dailyInstall;
        public bool DailyInstall
        {
            get => _dailyInstall;
            set
            {
                if (value == _dailyInstall) return;
                _dailyInstall = value;
                OnPropertyChanged();
            }
        }
        private bool _weeklyInstall;
        public bool WeeklyInstall
        {
            get => _weeklyInstall;
            set
            {
                if (value == _weeklyInstall) return;
                _weeklyInstall = value;
                OnPropertyChanged();
            }
        }

        private string _installFrequency;
        public string InstallFrequency
        {
            get => _installFrequency;
            set
            {
                if (value == _installFrequency) return;
                _installFrequency = value;
                OnPropertyChanged();
            }
        }


        private string _daysOfWeeksSelected;
        public string DaysOfWeeksSelected
        {
            get => _daysOfWeeksSelected;
            set
            {
                _daysOfWeeksSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replacing the list raises PropertyChanged, but adding items or toggling IsSelected on
        /// existing items does not, since List&lt;T&gt; and AutoUpdateDays raise no change events.
        /// </summary>
        private List<AutoUpdateDays> _selectedAutoUpdateDays;
        public List<AutoUpdateDays> SelectedAutoUpdateDays
        {
            get => _selectedAutoUpdateDays; set
            {
                _selectedAutoUpdateDays = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Public backing field: writing it directly bypasses the StartTime setter, so no change
        /// notification is raised; _endTime behaves the same way.
        /// </summary>
        public string _startTime;

        public string StartTime
        {
            get => _startTime;
            set
            {
                _startTime = value;
                OnPropertyChanged();
            }
        }
        public string _endTime;

        public string EndTime
        {
            get => _endTime;
            set
            {
                _endTime = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call does nothing when no handler is attached; propertyName is
            // filled in by the compiler with the calling property's name, for example "StartTime".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


    }
}

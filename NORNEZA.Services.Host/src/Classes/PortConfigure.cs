/*
 * Stages edits to the port range and the current user port against the values read from settings
 * at construction, then applies them in Save. Callers record new values through the two Specify
 * methods and then call Save. Save asks for confirmation when the range changed, validates, writes
 * the range and redoes the namespace reservation only in an elevated process, then writes the user
 * port and restarts the service. Change flags compare against the originals, so setting a value
 * back to its original writes nothing.
 */
using NORNEZA.Services.Host.Dependancies;
using NORNEZA.Services.Host.Helpers;
using NORNEZA.Services.Host.Interfaces;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.IocClasses;
using Common.Utilities.Settings;

namespace NORNEZA.Services.Host.Classes
{
    class PortConfigure
    {
        public const string Certificatecreationquestionmessage = "Changing these ports will require new bindings to be assigned. This may take a moment. Are you sure you want to continue?";
        public const string Certificatecreationquestiontitle = "Confirmation";

        public const string Invalidportrangemessage = "The begining port must be smaller than or equal to the ending port.";
        public const string Invalidportrangetitle = "Port Range Invalid";

        public const string Invalidcurrentportmessage = "The current port specified is out of the allowable range.";
        public const string Invalidcurrentporttitle = "Current Port Out of Range";

        private readonly IRcmSettings _rcmSettings;
        private readonly IUserInterface _userInterface;
        private readonly IRcmController _rcmController;
        private readonly IRcmWebServiceSetup _webServiceSetup;
        private readonly IProcessHelper _processHelper;

        private readonly int _originalCurrentUserPort;
        private readonly int _originalPortRangeBegin;
        private readonly int _originalPortRangeEnd;

        private int _currentUserPort;
        private int _portRangeBegin;
        private int _portRangeEnd;

        private bool _portRangeChanged;
        private bool _currentUserPortChanged;

        public PortConfigure(IRcmSettings rcmSettings, IUserInterface userInterface, IRcmController rcmController, IProcessHelper processHelper)
        {
            _processHelper = processHelper;
            // Resolved from the container rather than passed in like the other dependencies.
            _webServiceSetup = Common.Utilities.Ioc.Container.Get<IRcmWebServiceSetup>();
            _rcmSettings = rcmSettings;
            _userInterface = userInterface;
            _rcmController = rcmController;

            _originalPortRangeBegin = rcmSettings.GetPortRangeBegin();
            _originalPortRangeEnd = rcmSettings.GetPortRangeEnd();
            _originalCurrentUserPort = rcmSettings.GetCurrentUserPort();
        }

        public void SpecifiyNewPortRange(int begining, int end)
        {
                // In a process that is not elevated the call is ignored, so _portRangeChanged
                // keeps its previous value, false until a range is accepted.
                if (_processHelper.IsProcessElevated())
                {
                    _portRangeBegin = begining;
                    _portRangeEnd = end;
                    _portRangeChanged = (begining != _originalPortRangeBegin || end != _originalPortRangeEnd);
                }
        }

        public void SpecifiyNewCurrentUserPort(int port)
        {
            _currentUserPort = port;
            // If this is never called, _currentUserPort stays 0 but the flag stays false, so the
            // port is neither validated nor written.
            _currentUserPortChanged = (port != _originalCurrentUserPort);
        }

        public bool Save()
        {
           
            if (_portRangeChanged)
            {
                // Declining returns before validation, so nothing is written.
                if (!_userInterface.AskUser(Certificatecreationquestionmessage, Certificatecreationquestiontitle))
                {
                    return false;
                }
            }
            else
            {
                // Resets the working range to the stored one so IsValid checks a changed user port
                // against real bounds; without it an unspecified range stays 0 to 0. Example:
                // stored range 8000-8010 and new port 8005 with no range given passes.
                _portRangeBegin = _originalPortRangeBegin;
                _portRangeEnd = _originalPortRangeEnd;
            }

            if (!IsValid()) return false;

            // Elevation is checked again here, and the range is written before the user port so
            // the restart below reads both new values.
            if (_processHelper.IsProcessElevated() && _portRangeChanged)
            {
                _rcmSettings.UpdatePortRange(_portRangeBegin, _portRangeEnd);
                _webServiceSetup.HandleNameSpaceReservation();
            }

            // A changed range alone does not restart the service.
            if (_currentUserPortChanged)
            {
                _rcmSettings.UpdateCurrentUserPort(_currentUserPort);
                _rcmController.RestartService();
            }
            
            return true;
        }

        private bool IsValid()
        {
            if (_portRangeBegin > _portRangeEnd)
            {
                _userInterface.NotifyUser(Invalidportrangemessage, Invalidportrangetitle);
                return false;
            }

            if (_currentUserPortChanged)
            {
                // Bounds are inclusive: with range 8000-8010, 8010 passes and 8011 is rejected.
                if (_currentUserPort < _portRangeBegin || _currentUserPort > _portRangeEnd)
                {
                    _userInterface.NotifyUser(Invalidcurrentportmessage, Invalidcurrentporttitle);
                    return false;
                }
            }

            return true;
        }
    }
}

/*
 * Collects the fields of one request as bindable string properties: user and application
 * credentials, an auth-key option, password and security-question changes, terminal and key
 * identifiers, and contact details. Every setter stores its value and then raises PropertyChanged
 * with the property's name. No field is required, validated or tied to another, so which fields a
 * request needs is not enforced here.
 */
using System.ComponentModel;

namespace Common.Data.Models.XpressLink.Requests
{
    internal class ModelXpressLinkFunctionRequest : INotifyPropertyChanged
    {
        #region Private Data
        /// <summary>
        /// All fields start null; a property never assigned reads back as null, not as an empty
        /// string.
        /// </summary>
        private string _specVersion;
        private string _userId;
        /// <summary>
        /// _password and _newPassword are separate fields. Setting NewPassword leaves Password
        /// unchanged, and neither these two nor the two security answers are compared.
        /// </summary>
        private string _password;
        private string _applicationName;
        private string _applicationVersion;
        private string _applicationPassword;
        /// <summary>
        /// _returnAuthKeys is a string rather than a bool, so whatever text is assigned is kept
        /// unchanged.
        /// </summary>
        private string _returnAuthKeys;
        private string _xWebId;
        private string _securityAnswer;
        private string _newPassword;
        /// <summary>
        /// The new security question is held as an id string, not a number, so any text is
        /// accepted.
        /// </summary>
        private string _newSecurityQuestionId;
        private string _newSecurityAnswer;

        /// <summary>
        /// The email and the terminal and key identifiers form a separate group with no link to
        /// _xWebId.
        /// </summary>
        private string _emailAddress;
        private string _xWebTerminalId;
        private string _xWebAuthKey;

        /// <summary>
        /// The declaration order of these fields differs from the order of their properties below,
        /// which has no effect on behaviour.
        /// </summary>
        private string _employeeTitle;
        private string _employeeName;
        private string _clientTitle;

        #endregion Private Data

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached; with none, a setter just stores its
        /// value.
        /// </summary>
        private void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }

        }
        #endregion



        public string SpecVersion
        {
            get { return _specVersion; }
            set
            {
                _specVersion = value;
                Notify("SpecVersion");
            }
        }

        /// <summary>
        /// Each setter writes the field before raising the event, so a handler reading the property
        /// inside it sees the new value. Assigning the same value again still raises the event.
        /// </summary>
        public string UserId
        {
            get { return _userId; }
            set
            {
                _userId = value;
                Notify("UserId");
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                Notify("Password");
            }
        }

        /// <summary>
        /// ApplicationName, ApplicationVersion and ApplicationPassword are independent strings. A
        /// version string is stored as text and never compared or parsed.
        /// </summary>
        public string ApplicationName
        {
            get { return _applicationName; }
            set
            {
                _applicationName = value;
                Notify("ApplicationName");
            }
        }

        public string ApplicationVersion
        {
            get { return _applicationVersion; }
            set
            {
                _applicationVersion = value;
                Notify("ApplicationVersion");
            }
        }

        public string ApplicationPassword
        {
            get { return _applicationPassword; }
            set
            {
                _applicationPassword = value;
                Notify("ApplicationPassword");
            }
        }

        public string ReturnAuthKeys
        {
            get { return _returnAuthKeys; }
            set
            {
                _returnAuthKeys = value;
                Notify("ReturnAuthKeys");
            }
        }

        public string XWebId
        {
            get { return _xWebId; }
            set
            {
                _xWebId = value;
                Notify("XWebId");
            }
        }

        public string SecurityAnswer
        {
            get { return _securityAnswer; }
            set
            {
                _securityAnswer = value;
                Notify("SecurityAnswer");
            }
        }

        public string NewPassword
        {
            get { return _newPassword; }
            set
            {
                _newPassword = value;
                Notify("NewPassword");
            }
        }

        public string NewSecurityQuestionId
        {
            get { return _newSecurityQuestionId; }
            set
            {
                _newSecurityQuestionId = value;
                Notify("NewSecurityQuestionId");
            }
        }

        public string NewSecurityAnswer
        {
            get { return _newSecurityAnswer; }
            set
            {
                _newSecurityAnswer = value;
                Notify("NewSecurityAnswer");
            }
        }

        public string EmailAddress
        {
            get { return _emailAddress; }
            set
            {
                _emailAddress = value;
                Notify("EmailAddress");
            }
        }

        public string XWebTerminalId
        {
            get { return _xWebTerminalId; }
            set
            {
                _xWebTerminalId = value;
                Notify("XWebTerminalId");
            }
        }

        public string XWebAuthKey
        {
            get { return _xWebAuthKey; }
            set
            {
                _xWebAuthKey = value;
                Notify("XWebAuthKey");
            }
        }

        /// <summary>
        /// The Notify string in each setter must match the property name exactly, as "EmployeeName"
        /// does here, because listeners identify the changed property by that text.
        /// </summary>
        public string EmployeeName
        {
            get { return _employeeName; }
            set
            {
                _employeeName = value;
                Notify("EmployeeName");
            }
        }

        public string EmployeeTitle
        {
            get { return _employeeTitle; }
            set
            {
                _employeeTitle = value;
                Notify("EmployeeTitle");
            }
        }

        public string ClientTitle
        {
            get { return _clientTitle; }
            set
            {
                _clientTitle = value;
                Notify("ClientTitle");
            }
        }
    }
}

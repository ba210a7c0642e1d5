/*
 * Holds one response entry: an update id, a response status, an instance type, four identifier
 * strings, current and update versions, a message, a file URL and an optional postpone count. Each
 * property reads and writes its own backing field with no checks or conversion, so every value
 * comes back exactly as it was set.
 */
namespace Common.PhoneHomeService.Implementations.Models.Response
{
    using Common.PhoneHomeService.Helpers;
    using Common.PhoneHomeService.Interfaces.Models.Response;

    public class ModelResponseData : IResponseData
    {
        public int UpdateId
        {
            get { return _updateId; }
            set { _updateId = value; }
        }

        public PhoneHomeResponseStatus ResponseStatus
        {
            get { return _responseStatus; }
            set { _responseStatus = value; }
        }

        public string InstanceType
        {
            get { return _instanceType; }
            set { _instanceType = value; }
        }

        public string Id1
        {
            get { return _id1; }
            set { _id1 = value; }
        }

        public string Id2
        {
            get { return _id2; }
            set { _id2 = value; }
        }

        public string Id3
        {
            get { return _id3; }
            set { _id3 = value; }
        }

        public string Id4
        {
            get { return _id4; }
            set { _id4 = value; }
        }

        public string CurrentVersion
        {
            get { return _currentVersion; }
            set { _currentVersion = value; }
        }

        public string UpdateVersion
        {
            get { return _updateVersion; }
            set { _updateVersion = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public string FileUrl
        {
            get { return _fileUrl; }
            set { _fileUrl = value; }
        }

        /// <summary>
        /// Nullable, so an unset count stays null and remains distinct from an explicit zero.
        /// </summary>
        public int? PostponesAllowed
        {
            get { return _postponesAllowed; }
            set { _postponesAllowed = value; }
        }

        /// <summary>
        /// Unless set, the update id is 0, the status holds the enum value 0, the postpone count is
        /// null and every string field is null.
        /// </summary>
        private int _updateId;
        private PhoneHomeResponseStatus _responseStatus;
        private string _instanceType;
        private string _id1;
        private string _id2;
        private string _id3;
        private string _id4;
        private string _currentVersion;
        private string _updateVersion;
        private string _message;
        private string _fileUrl;
        private int? _postponesAllowed;
    }
}

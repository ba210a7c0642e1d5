/*
 * Holds one update record as read-write properties. Each property wraps a private field with no
 * checks or conversion. ModelUpdateInfo inherits these properties and binds them to tblUpdateInfo.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.PhoneHomeService.DataLayer
{
    public class UpdateInfoEntity
    {
        /// <summary>
        /// Nothing here assigns defaults, so the int fields start at 0 and the string fields start
        /// at null until they are set.
        /// </summary>
        private int _id;
        private int _instanceTypeId;
        private int _updatetypeId;
        private string _batch;
        private string _id1;
        private string _id2;
        private string _id3;
        private string _id4;
        private string _currentVersion;
        private string _updateVersion;
        private string _fileurl;
        private string _message;
        /// <summary>
        /// A DateTime cannot be null, so an unset DateEntryAdded reads as DateTime.MinValue rather
        /// than as missing.
        /// </summary>
        private DateTime _dateEntryAdded;
        private string _instanceId;



        public int Id { get => _id; set => _id = value; }
        /// <summary>
        /// This is an int key, while InstanceId below is a string, and nothing in this class links
        /// the two values.
        /// </summary>
        public int InstanceTypeId { get => _instanceTypeId; set => _instanceTypeId = value; }
        public int UpdateTypeId { get => _updatetypeId; set => _updatetypeId = value; }
        public string Batch { get => _batch; set => _batch = value; }
        public string Id1 { get => _id1; set => _id1 = value; }
        public string Id2 { get => _id2; set => _id2 = value; }
        public string Id3 { get => _id3; set => _id3 = value; }
        public string Id4 { get => _id4; set => _id4 = value; }
        public string CurrentVersion { get => _currentVersion; set => _currentVersion = value; }
        public string UpdateVersion { get => _updateVersion; set => _updateVersion = value; }
        public string FileUrl { get => _fileurl; set => _fileurl = value; }
        public string Message { get => _message; set => _message = value; }
        public DateTime DateEntryAdded { get => _dateEntryAdded; set => _dateEntryAdded = value; }
        public string InstanceId { get => _instanceId; set => _instanceId = value; }
    }
}

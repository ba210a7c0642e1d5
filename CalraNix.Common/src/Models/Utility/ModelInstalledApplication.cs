/*
 * Holds one installed-application record as plain fields behind get/set properties, with no
 * validation, defaults or logic of its own. Nothing here links the fields together, so any rule
 * between them, such as a count matching its last-transaction time, must be kept by the code that
 * fills the object. Unset strings stay null, counts stay 0 and the flag stays false.
 */
using System;

namespace CalraNix.Common.Models.Utility
{
    /// <summary>
    /// Internal, so only code in the same assembly can create or read these records.
    /// </summary>
    internal class ModelInstalledApplication
    {
        /// <summary>
        /// Stays 0 until assigned, so a new instance cannot be told apart from a record whose id
        /// really is 0.
        /// </summary>
        private int _rowId;
        private string _whatsPhoningHome;
        private string _id1;
        private string _id2;
        private string _id3;
        private string _id4;
        private string _version;
        private string _osVersion;
        /// <summary>
        /// Plain int with no range check, so negative values are stored as given.
        /// </summary>
        private int _secureTranCount;
        /// <summary>
        /// Nullable: null until assigned, so readers must check HasValue before using the date; the
        /// count above does not set or clear it.
        /// </summary>
        private DateTime? _lastSecureTranDts;
        private int _oiTranCount;
        private DateTime? _lastOiTranDts;
        private string _installType;
        private string _email;
        private string _xWebConvConstraints;
        /// <summary>
        /// Kept as a string rather than System.Guid, so no parsing or format check happens on
        /// assignment.
        /// </summary>
        private string _guid;
        /// <summary>
        /// One string for possibly several entries; this class imposes no separator or format.
        /// </summary>
        private string _dotNetFrameworks;
        /// <summary>
        /// Null until assigned; callers must test for null before comparing it with a time.
        /// </summary>
        private DateTime? _lastPhoneHome;
        /// <summary>
        /// Defaults to false when never assigned.
        /// </summary>
        private bool _manualPhoneHome;

        public int RowId
        {
            get { return _rowId; }
            set { _rowId = value; }
        }

        public string WhatsPhoningHome
        {
            get { return _whatsPhoningHome; }
            set { _whatsPhoningHome = value; }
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

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public string OsVersion
        {
            get { return _osVersion; }
            set { _osVersion = value; }
        }

        public int SecureTranCount
        {
            get { return _secureTranCount; }
            set { _secureTranCount = value; }
        }

        public DateTime? LastSecureTranDts
        {
            get { return _lastSecureTranDts; }
            set { _lastSecureTranDts = value; }
        }

        public int OiTranCount
        {
            get { return _oiTranCount; }
            set { _oiTranCount = value; }
        }

        public DateTime? LastOiTranDts
        {
            get { return _lastOiTranDts; }
            set { _lastOiTranDts = value; }
        }

        public string InstallType
        {
            get { return _installType; }
            set { _installType = value; }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        public string XWebConvConstraints
        {
            get { return _xWebConvConstraints; }
            set { _xWebConvConstraints = value; }
        }

        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public string DotNetFrameworks
        {
            get { return _dotNetFrameworks; }
            set { _dotNetFrameworks = value; }
        }

        public DateTime? LastPhoneHome
        {
            get { return _lastPhoneHome; }
            set { _lastPhoneHome = value; }
        }

        public bool ManualPhoneHome
        {
            get { return _manualPhoneHome; }
            set { _manualPhoneHome = value; }
        }
    }
}

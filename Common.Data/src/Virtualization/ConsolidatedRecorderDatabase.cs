/*
 * Stores recorded transactions in a SQLite file: one TransactionData row per transaction and one
 * GatewayData row per gateway exchange, linked by the transaction id. Constructing the object
 * creates the tables when the Setup version reads as 0, and LogTransaction writes a transaction's
 * rows between BEGIN and COMMIT.
 */
using Common.Data.Utilities;
using Common.Utilities;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Utilities;
using System;
using System.Collections.Generic;

namespace Common.Data.Virtualization
{
    class ConsolidatedRecorderDatabase
    {
        private readonly SimpleSqlite _sql;
        private readonly ICommonIo _io;

        /// <summary>
        /// The passed SimpleSqlite must already be open, since the schema check queries it
        /// immediately.
        /// </summary>
        public ConsolidatedRecorderDatabase(SimpleSqlite sql, ICommonIo io)
        {
            _sql = sql;
            _io = io;
            InitDbtoCurrent();
        }

        public ConsolidatedRecorderDatabase()
        {
            _io = new CommonIo();
            string dir = _io.Path.Combine(
                new[]
                {
                    CrossPlatformUtilities.GetCommonApplicationFolder(),
                    "XpressLink2",
                    "PinPadDevice",
                    "VirtualDevice",
                    "ConsolidatedRecorder.xdb"
                });

            // The folder is created first because SQLite creates a missing database file but not
            // its directory.
            if (!_io.Directory.Exists(_io.Path.GetDirectoryName(dir)))
            {
                _io.Directory.CreateDirectory(_io.Path.GetDirectoryName(dir));
            }

            _sql = new SimpleSqlite(dir);
            InitDbtoCurrent();
        }

        /// <summary>
        /// A missing Setup table makes the select throw, which is caught and read as version 0.
        /// </summary>
        private int GetCurrentDbVersion()
        {
            int intVersion = 0;
            try
            {
                _sql.PrepareAndExecute("select DbVersion from Setup");
            }

            catch
            {
                _sql.CloseCommand();
                return intVersion;
            }
            if (_sql.Fetch())
            {
                int val = _sql.GetInt32(0);
                _sql.CloseCommand();
                intVersion = val;
            }
            return intVersion;
        }

        /// <summary>
        /// Only version 0 triggers work; any other stored version leaves the schema as it is.
        /// </summary>
        private void InitDbtoCurrent()
        {
            int version = GetCurrentDbVersion();

            if (version == 0)
            {
                InitDbToVersion1();
            }
        }

        private void InitDbToVersion1()
        {
            _sql.ExecuteWithCatch("create table TransactionData(ID TEXT,EdgeExpressRequest TEXT, EdgeExpressResponse TEXT, DeviceInteraction TEXT)");
            _sql.ExecuteWithCatch("create table GatewayData(TransID TEXT, SequenceNumber INT, EgwRequest TEXT, EgwResponse TEXT)");
            _sql.ExecuteWithCatch("create table Setup(DbVersion integer)");
            _sql.ExecuteWithCatch("delete from Setup");
            _sql.ExecuteWithCatch("insert into Setup(DbVersion) values(1)");
            _sql.CloseCommand();
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal; null becomes an empty string,
        /// so an exchange whose response was never logged is stored with an empty EgwResponse.
        /// </summary>
        private static string EscapeText(string text)
        {
            if (text != null)
            {
                return text.Replace("'", "''");
            }
            return string.Empty;
        }


        private void InsertTransactionData(string transactionId, string edgeExpressInput, string edgeExpressOutput, string pinPadData)
        {
            _sql.ExecuteWithCatch("Insert into TransactionData(ID, EdgeExpressRequest, EdgeExpressResponse, DeviceInteraction) values ('" + transactionId + "', '" + EscapeText(edgeExpressInput) + "', '" + EscapeText(edgeExpressOutput) + "', '" + EscapeText(pinPadData) + "')");
        }

        /// <summary>
        /// The sequence number is written as quoted text, which SQLite converts on the INT column,
        /// e.g. '3' is stored as 3.
        /// </summary>
        private void InsertGatewayData(string transactionId, int sequenceNumber, string egwRequest, string egwResponse)
        {
            _sql.ExecuteWithCatch("Insert into GatewayData(TransID, SequenceNumber, EgwRequest, EgwResponse) values ('" + transactionId + "', '" + sequenceNumber + "', '" + EscapeText(egwRequest) + "', '" + EscapeText(egwResponse) + "')");
        }

        /// <summary>
        /// Each insert goes through ExecuteWithCatch, so a failed insert is skipped and the commit
        /// still runs; a failed commit is rolled back by SimpleSqlite and rethrown, and
        /// ConsolidatedRecorder swallows it.
        /// </summary>
        public void LogTransaction(string transactionId, string edgeExpressInput, string edgeExpressOutput, string pinPadData, Dictionary<int, string[]> edgeGatewayInteractions)
        {
            _sql.Begin();
            InsertTransactionData(transactionId, edgeExpressInput, edgeExpressOutput, pinPadData);
            foreach (KeyValuePair<int, string[]> egw in edgeGatewayInteractions)
            {
                InsertGatewayData(transactionId, egw.Key, egw.Value[0], egw.Value[1]);
            }
            _sql.Commit();
        }
    }
}

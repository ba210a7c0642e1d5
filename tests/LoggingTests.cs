/*
 * Opens a logger under a unique application name, logs at three levels with the current level at
 * Status, and reads the file back. The check is that the debug line is dropped and that account
 * numbers and track data are masked with the same number of X characters.
 */
using System;
using System.IO;
using Common.Utilities.Logging;
using Xunit;

namespace RCM.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LogFileGetsMaskedLinesWithinCurrentLevelOnly()
        {
            // A GUID in N format adds 32 hex digits, so each run gets its own log folder.
            var application = "RcmTests" + Guid.NewGuid().ToString("N");
            var logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), application);
            var logger = new GenericLogger();
            try
            {
                logger.Open(application, LogWrapFrequency.Never);
                logger.CurrentLevel = LoggingLevel.Status;
                Assert.True(logger.LogStatus("Request: <AcctNum>4111111111111111</AcctNum><Amount>1.00</Amount>"));
                Assert.True(logger.LogMessage("XL2 /TRANSACTIONTYPE:CREDITSALE /TRACK:;4111111111111111=2512? /AMOUNT:1.00"));
                Assert.False(logger.LogDebug("debug detail"));
                logger.Close();

                var log = File.ReadAllText(Path.Combine(logFolder, "Logs", application + "_" + Environment.UserName + ".log"));
                Assert.Contains("<AcctNum>" + new string('X', 16) + "</AcctNum><Amount>1.00</Amount>", log);
                // The track value is 23 characters, counting its leading semicolon, equals sign
                // and trailing question mark, and each one becomes X while the amount after it
                // stays.
                Assert.Contains("/TRACK:" + new string('X', 23) + " /AMOUNT:1.00", log);
                Assert.DoesNotContain("4111", log);
                Assert.DoesNotContain("debug detail", log);
            }
            finally
            {
                // The finally block closes the logger before the folder is deleted, even when an
                // assertion failed first.
                logger.Close();
                if (Directory.Exists(logFolder))
                    Directory.Delete(logFolder, true);
            }
        }
    }
}

/*
 * Checks that LogClass empties an existing file on creation, writes timestamped level-and-message
 * lines, and appends after LogClose.
 */
using System.IO;
using IXVEVO.Libraries.TextLog;
using Xunit;

namespace IXVEVO.Libraries.DriverPackBuilder.Tests
{
    public class LogClassTests
    {
        [Fact]
        public void NewLogStartsEmpty_LinesCarryLevelAndMessage_CopyAfterCloseHoldsThem_WriteAfterCloseLands()
        {
            using TestFolder folder = new TestFolder();
            // The file starts with 'old line', which the constructor's non-append writer must
            // discard.
            LogClass log = new LogClass(folder.Write("a.log", "old line\n"));
            log.LogStatus("first message");
            log.LogError("second message");

            log.LogClose();
            string strCopy = Path.Combine(folder.Root, "copy.log");
            File.Copy(log.LogFilename, strCopy);
            // Writing after close reopens in append mode, so the log grows to three lines while
            // the copy keeps two.
            log.LogWarning("after close");
            log.LogClose();

            string[] arrayCopy = File.ReadAllLines(strCopy);
            Assert.Equal(2, arrayCopy.Length);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d.* STATUS first message$", arrayCopy[0]);
            Assert.EndsWith("ERROR second message", arrayCopy[1]);
            string[] arrayLog = File.ReadAllLines(log.LogFilename);
            Assert.Equal(3, arrayLog.Length);
            Assert.EndsWith("WARNING after close", arrayLog[2]);
        }
    }
}

/*
 * Checks that CvaFile matches sections and keys regardless of case, skips ';' lines, trims keys
 * and values, reads DPBCompliant, splits path lists, and treats a missing file as empty while
 * logging an error. All tests share one log in a fresh temporary folder; Dispose closes the log
 * before deleting the folder, so the log file is no longer held open.
 */
using System;
using System.IO;
using IXVEVO.Libraries.Cva;
using IXVEVO.Libraries.TextLog;
using Xunit;

namespace IXVEVO.Libraries.DriverPackBuilder.Tests
{
    public class CvaFileTests : IDisposable
    {
        private readonly TestFolder m_Folder = new TestFolder();
        private readonly LogClass m_Log;

        public CvaFileTests()
        {
            m_Log = new LogClass(Path.Combine(m_Folder.Root, "test.log"));
        }

        public void Dispose()
        {
            m_Log.LogClose();
            m_Folder.Dispose();
        }

        private CvaFile Read(string strContent)
        {
            return new CvaFile(m_Log, m_Folder.Write("sp1001/sp1001.cva", strContent));
        }

        [Fact]
        public void SectionsAndKeysIgnoreCase_CommentsAreSkipped_ValuesAreTrimmed()
        {
            // The ';Version=9.9' line must not replace VERSION=1.2.3, and '[SOFTWARE TITLE]' with
            // 'us' must still answer the 'Software Title'/'US' lookup.
            CvaFile cf = Read("; header comment\n[SOFTWARE TITLE]\nus = Chipset Driver \n[general]\n;Version=9.9\nVERSION=1.2.3\nCategory=Driver - Chipset\nType=Driver\n");

            Assert.Equal("Chipset Driver", cf.Key_SoftwareTitle_US);
            Assert.Equal("1.2.3", cf.Key_General_Version);
            Assert.Equal("Driver - Chipset", cf.Key_General_Category);
            Assert.Equal("Driver", cf.Key_General_Type);
            // No VendorName key was written, so the lookup falls back to the empty string.
            Assert.Equal("", cf.Key_General_VendorName);
        }

        [Theory]
        [InlineData("DPBCompliant=1", true)]
        [InlineData("DPBCompliant=TRUE", true)]
        [InlineData("DPBCompliant=0", false)]
        [InlineData("", false)]
        public void DpbCompliantIsOneOrTrue(string strLine, bool bExpected)
        {
            // The empty case writes only a blank line, so the key is absent and reads as false.
            Assert.Equal(bExpected, Read("[Private]\n" + strLine + "\n").Key_Private_DPBCompliant);
        }

        [Fact]
        public void DpbPathsAreSplitTrimmedAndUseTheLocalSeparator()
        {
            CvaFile cf = Read("[Private]\nWT64_INFPATH= src\\x64 ,,src\\x64\\extra\n");

            char sep = Path.DirectorySeparatorChar;
            // The double comma yields an empty item that is dropped, and the lookup key differs in
            // case from the written one.
            Assert.Equal(new[] { "src" + sep + "x64", "src" + sep + "x64" + sep + "extra" }, cf.GetDpbPaths("wt64_INFPATH"));
            Assert.Empty(cf.GetDpbPaths("WT32_INFPATH"));
        }

        [Fact]
        public void MissingFileReadsEmptyAndIsLogged()
        {
            CvaFile cf = new CvaFile(m_Log, Path.Combine(m_Folder.Root, "sp1001.dpb"));

            Assert.Equal("", cf.Key_General_VendorName);
            Assert.False(cf.Key_Private_DPBCompliant);
            Assert.Empty(cf.GetDpbPaths("WT64_INFPATH"));
            m_Log.LogClose();
            // The log is closed first so the file is released before it is read.
            Assert.Contains("ERROR", File.ReadAllText(m_Log.LogFilename));
        }
    }
}

/*
 * Runs the DpbClass background workers on files written to a temporary folder. Analysis sorts
 * packages into candidates and rejects, build copies the candidates' driver folders into the pack
 * tree, and compress zips a folder. TestFolder.Run blocks until the completion event fires, so the
 * lists and files can be checked right after it returns, and Result carries the worker's message
 * or output.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace IXVEVO.Libraries.DriverPackBuilder.Tests
{
    public class AnalyzeTests
    {
        [Fact]
        public void CompliantSoftPaqWithInfIsCandidate_OthersAreRejected()
        {
            using TestFolder folder = new TestFolder();
            // sp1001 is compliant, has a WT64 path and an .inf file inside it, and is expected as
            // the only candidate.
            string strCandidate = folder.WriteCva("sp1001", "Driver - Chipset", "Intel", "DPBCompliant=1\nWT64_INFPATH=src\\x64");
            folder.Write("input/sp1001/src/x64/a.inf");
            // The rest are rejected: sp1002 is not compliant, sp1003 lists only a WT32 path, and
            // sp1004 holds no .inf file.
            folder.WriteCva("sp1002", "Driver - Audio", "Realtek", "DPBCompliant=0\nWT64_INFPATH=src");
            folder.Write("input/sp1002/src/a.inf");
            folder.WriteCva("sp1003", "Driver - Audio", "Realtek", "DPBCompliant=1\nWT32_INFPATH=src");
            folder.Write("input/sp1003/src/a.inf");
            folder.WriteCva("sp1004", "BIOS", "IXVEVO", "DPBCompliant=1\nWT64_INFPATH=src");
            folder.Write("input/sp1004/src/a.bin");
            DpbClass dpb = folder.NewDpbClass();

            // A null Result means analysis finished without a message.
            Assert.Null(TestFolder.Run(dpb.backgroundWorker_Analyze).Result);

            DpbClass.BuildRecord record = Assert.Single(dpb.ListCandidateSoftPaqs);
            // The fields come from the CVA keys as written, and CvaFilename is the full path
            // returned by WriteCva.
            Assert.Equal(new[] { "sp1001 Driver", "1.0 A", "Driver - Chipset", "Driver", "sp1001", strCandidate, "Yes" },
                new[] { record.Name, record.Version, record.Category, record.Type, record.SoftPaqID, record.CvaFilename, record.DpbCompliant });
            Assert.Equal(new[] { "sp1002", "sp1003", "sp1004" }, dpb.ListRejectedSoftPaqs.Select(r => r.SoftPaqID).OrderBy(s => s));
        }

        [Fact]
        public void DpbFileWithDpbInformationDecidesThePaths_OsBitnessFallsBackToGenericPaths()
        {
            using TestFolder folder = new TestFolder();
            folder.WriteCva("sp1001", "Driver - Network", "Intel", "DPBCompliant=0");
            // sp1001's CVA says not compliant, but its .dpb file gives compliance and a WT64 path,
            // so it becomes a candidate.
            folder.Write("input/sp1001/sp1001.dpb", "[Private]\nDPBCompliant=1\nWT64_INFPATH=drv");
            folder.Write("input/sp1001/drv/a.inf");
            folder.WriteCva("sp1002", "Driver - Network", "Intel", "DPBCompliant=1\nWT64_INFPATH=drv");
            // sp1002's .dpb lists only WT32, so it is rejected even though its CVA has a WT64
            // path.
            folder.Write("input/sp1002/sp1002.dpb", "[Private]\nDPBCompliant=1\nWT32_INFPATH=drv");
            folder.Write("input/sp1002/drv/a.inf");
            folder.WriteCva("sp1003", "Driver - Network", "Intel", "DPBCompliant=1\nWT64_INFPATH=drv");
            // sp1003's .dpb has no [Private] entries, so its CVA decides and it is accepted.
            folder.Write("input/sp1003/sp1003.dpb", "[General]\nVendorName=Intel");
            folder.Write("input/sp1003/drv/a.inf");
            DpbClass dpb = folder.NewDpbClass();
            // No file has keys for 'wt64_1909', so any match must come from the generic
            // WT64_INFPATH keys.
            dpb.OsBitness = "wt64_1909";

            TestFolder.Run(dpb.backgroundWorker_Analyze);

            Assert.Equal(new[] { "sp1001", "sp1003" }, dpb.ListCandidateSoftPaqs.Select(r => r.SoftPaqID).OrderBy(s => s));
            Assert.Equal("sp1002", Assert.Single(dpb.ListRejectedSoftPaqs).SoftPaqID);
        }

        [Fact]
        public void MissingInputFolderAndFolderWithoutCvaEndWithTheirMessage()
        {
            using TestFolder folder = new TestFolder();
            DpbClass dpb = folder.NewDpbClass();
            // An existing but empty input folder gives a different message than a folder that does
            // not exist.
            Assert.Equal(string.Format("No CVA files found in directory [{0:s}]", dpb.InputDirectory), TestFolder.Run(dpb.backgroundWorker_Analyze).Result);

            dpb = folder.NewDpbClass();
            dpb.InputDirectory = Path.Combine(folder.Root, "missing");
            Assert.Equal(string.Format("Input directory [{0:s}] does not exists", dpb.InputDirectory), TestFolder.Run(dpb.backgroundWorker_Analyze).Result);
        }
    }

    public class BuildTests
    {
        [Fact]
        public void DriverFoldersAreCopiedIntoThePackTree_MissingFolderIsReported()
        {
            using TestFolder folder = new TestFolder();
            // src\missing is never created, so it is expected to be the entry in
            // ListDirectoriesNotInDriverPack.
            string strCva = folder.WriteCva("sp1001", "Driver - Chipset", "Intel Corporation", "DPBCompliant=1\nWT64_INFPATH=src\\x64,src\\missing");
            folder.Write("input/sp1001/src/x64/a.inf");
            folder.Write("input/sp1001/src/x64/a.sys");
            folder.Write("input/sp1001/src/x64/notes.txt");
            folder.Write("input/sp1001/src/x64/sub/b.inf");
            // sp1002 has an empty vendor and a non-compliant CVA; its .dpb supplies both, so its
            // folder is named after the .dpb vendor.
            folder.WriteCva("sp1002", "Driver - Audio", "", "DPBCompliant=0");
            folder.Write("input/sp1002/sp1002.dpb", "[General]\nVendorName=Realtek\n[Private]\nDPBCompliant=1\nWT64_INFPATH=audio");
            folder.Write("input/sp1002/src/audio/c.inf");
            DpbClass dpb = folder.NewDpbClass();
            dpb.Level1 = Path.Combine(dpb.BuildDirectory, "Pack");
            dpb.Level2 = Path.Combine(dpb.Level1, "wt64");
            // Only .inf and .sys files are copied. notes.txt stays behind, while files in
            // subfolders keep their relative paths.
            dpb.Extensions = new[] { "inf", "sys" };
            TestFolder.Run(dpb.backgroundWorker_Analyze);

            object result = TestFolder.Run(dpb.backgroundWorker_Build, dpb.ListCandidateSoftPaqs.Select(r => r.CvaFilename).ToArray()).Result;

            Assert.Equal("At least one SoftPaq or DPB directory was not processed", result);
            // The expected tree is Level2/category/vendor/package. Here 'Driver - Chipset' gives
            // 'chipset', and the vendor is lowercased and cut to eight characters ('intel co').
            string strIntel = Path.Combine(dpb.Level2, "chipset", "intel co", "sp1001");
            string strRealtek = Path.Combine(dpb.Level2, "audio", "realtek", "sp1002");
            Assert.Equal(new[] { "a.inf", "a.sys", "sub/b.inf" }, Directory.GetFiles(Path.Combine(strIntel, "src", "x64"), "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(Path.Combine(strIntel, "src", "x64"), f).Replace('\\', '/')).OrderBy(f => f));
            // The package's .cva, and its .dpb when one exists, are copied next to the driver
            // folders.
            Assert.True(File.Exists(Path.Combine(strIntel, "sp1001.cva")));
            Assert.True(File.Exists(Path.Combine(strRealtek, "audio", "c.inf")));
            Assert.True(File.Exists(Path.Combine(strRealtek, "sp1002.cva")));
            Assert.True(File.Exists(Path.Combine(strRealtek, "sp1002.dpb")));
            Assert.Equal(strCva, Assert.Single(dpb.ListDirectoriesNotInDriverPack).CvaFilename);
            Assert.Equal(2, dpb.ListDirectoriesInDriverPack.Count);
            Assert.Equal(2, dpb.SoftPaqsInDriverPack);
        }
    }

    public class CompressTests
    {
        [Fact]
        public void ZipHoldsEveryFileRelativeToTheFolder()
        {
            using TestFolder folder = new TestFolder();
            folder.Write("build/a.txt", "alpha");
            folder.Write("build/sub/b.txt", "beta");
            DpbClass dpb = folder.NewDpbClass();
            string[] arguments = { Path.Combine(folder.Root, "out", "pack.zip"), dpb.BuildDirectory };

            // Result echoes the zip path and the source folder, with an empty third item on
            // success.
            Assert.Equal(new[] { arguments[0], arguments[1], "" }, TestFolder.Run(dpb.backgroundWorker_Compress, arguments).Result);

            using ZipArchive zip = ZipFile.OpenRead(arguments[0]);
            // Entry names are relative to the zipped folder and use '/' separators, and each
            // entry's content must match what was written.
            Assert.Equal(new[] { "a.txt:alpha", "sub/b.txt:beta" }, zip.Entries
                .Select(entry => entry.FullName + ":" + new StreamReader(entry.Open()).ReadToEnd()).OrderBy(s => s));
        }
    }
}

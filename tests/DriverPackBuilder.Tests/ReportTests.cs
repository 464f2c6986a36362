/*
 * Checks the report files DpbClass writes into its Level2 directory (readme, CSV contents, XML
 * manifest with its schema, copied log) and the zip file name. All of them come from one pack
 * state set up in the constructor. The records go straight into the lists, so no analysis or build
 * runs. Each test reads the generated files back from disk, and Dispose deletes the temporary
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Xunit;

namespace IXVEVO.Libraries.DriverPackBuilder.Tests
{
    public class ReportTests : IDisposable
    {
        private readonly TestFolder m_Folder = new TestFolder();
        private readonly DpbClass m_Dpb;

        /// <summary>
        /// A built pack: two candidates, one reject, three directories in the pack and one not, as the caller records them
        /// </summary>
        public ReportTests()
        {
            m_Dpb = m_Folder.NewDpbClass();
            m_Dpb.Name = "Test Pack";
            m_Dpb.Author = "Tester";
            m_Dpb.OsBitnessText = "Windows 10 64-bit";
            m_Dpb.Level1 = Path.Combine(m_Dpb.BuildDirectory, "Test Pack");
            // Creating Level2 also creates Level1 under the build directory; the generators write
            // their files into Level2.
            m_Dpb.Level2 = Directory.CreateDirectory(Path.Combine(m_Dpb.Level1, "wt64")).FullName;
            // A name with a comma exercises CSV quoting. sp1001 has two successful directories, so
            // the manifest must group them under one element.
            m_Dpb.ListCandidateSoftPaqs.Add(NewBuildRecord("sp1001", "Chipset, Driver", "Yes"));
            m_Dpb.ListCandidateSoftPaqs.Add(NewBuildRecord("sp1002", "Audio Driver", "Yes"));
            m_Dpb.ListRejectedSoftPaqs.Add(NewBuildRecord("sp1003", "System BIOS", "No"));
            m_Dpb.ListSuccessfulDirectories.Add(NewSummaryRecord("Success", "sp1001", "Chipset, Driver", "x64"));
            m_Dpb.ListSuccessfulDirectories.Add(NewSummaryRecord("Success", "sp1001", "Chipset, Driver", "x64/extra"));
            m_Dpb.ListSuccessfulDirectories.Add(NewSummaryRecord("Success", "sp1002", "Audio Driver", "audio"));
            // The failed record has an empty directory, expected as '[]' in the readme and as an
            // empty last CSV field.
            m_Dpb.ListFailedDirectories.Add(NewSummaryRecord("Failed", "sp1002", "Audio Driver", ""));
        }

        public void Dispose()
        {
            m_Folder.Dispose();
        }

        private static DpbClass.BuildRecord NewBuildRecord(string strSoftPaqID, string strName, string strDpbCompliant)
        {
            return new DpbClass.BuildRecord { Name = strName, Version = "1.0", Category = "Driver - Chipset", Type = "Driver", SoftPaqID = strSoftPaqID, CvaFilename = strSoftPaqID + ".cva", DpbCompliant = strDpbCompliant };
        }

        private static DpbClass.SummaryRecord NewSummaryRecord(string strStatus, string strSoftPaqID, string strName, string strDirectory)
        {
            return new DpbClass.SummaryRecord { Status = strStatus, Name = strName, Version = "1.0", Category = "Driver - Chipset", Type = "Driver", SoftPaqID = strSoftPaqID, CvaFilename = strSoftPaqID + ".cva", DpbDirectory = strDirectory, Message = "" };
        }

        private string ReadLevel2File(string strFilename)
        {
            return File.ReadAllText(Path.Combine(m_Dpb.Level2, strFilename));
        }

        [Fact]
        public void ReadMeListsThePack_ASecondCallKeepsTheExistingFile()
        {
            // One selected ID produces the expected 'selected for Driver Pack Build: 1' count.
            m_Dpb.ListSelectedSoftPaqs.Add("1001");

            m_Dpb.GenerateReadMeFile();
            string strReadMe = ReadLevel2File("readme.txt");
            // Renaming before the second call shows that an existing readme is left as is, since
            // the file must still say 'Test Pack'.
            m_Dpb.Name = "Other Pack";
            m_Dpb.GenerateReadMeFile();

            Assert.Equal(strReadMe, ReadLevel2File("readme.txt"));
            Assert.Contains("Driver Pack Name: [Test Pack]", strReadMe);
            Assert.Contains("Author: [Tester]", strReadMe);
            Assert.Contains("OS-Bitness: [Windows 10 64-bit]", strReadMe);
            Assert.Contains("# SoftPaqs rejected: 1", strReadMe);
            Assert.Contains("# Failed directories: 1", strReadMe);
            Assert.Contains("SoftPaq IDs selected for Driver Pack Build: 1", strReadMe);
            Assert.Contains("  [sp1001]", strReadMe);
            Assert.Contains("[sp1002] [Audio Driver] [1.0] [Driver - Chipset]", strReadMe);
            // A rejected entry carries a reason text after its category.
            Assert.Contains("[sp1003] [System BIOS] [1.0] [Driver - Chipset] [No INF Path entries exist for selected OS-Bitness]", strReadMe);
            // Three successful directories are counted even though they come from two packages.
            Assert.Contains("SoftPaqs/DPB directories in Driver Pack: 3", strReadMe);
            Assert.Contains("[Success] - [sp1001] - [Chipset, Driver] - [x64/extra]", strReadMe);
            Assert.Contains("[Failed] - [sp1002] - [Audio Driver] - []", strReadMe);
            Assert.Contains("At least one SoftPaq failed.", strReadMe);
        }

        [Fact]
        public void ContentsCsvHasItsSections_FieldWithCommaIsQuoted()
        {
            m_Dpb.GenerateCommaSeparatedValuesFile();

            // Splitting on Environment.NewLine expects the CSV to be written with the platform
            // line ending.
            string[] arrayLines = ReadLevel2File("Driver_Pack_Contents.csv").Split(Environment.NewLine);
            Assert.Contains("Driver Pack Name:,Test Pack", arrayLines);
            Assert.Contains("SoftPaq Candidates for Driver Pack:,2", arrayLines);
            // The name containing a comma is quoted, and the version is prefixed with an
            // apostrophe.
            Assert.Contains(",,Candidate,sp1001,\"Chipset, Driver\",'1.0,Driver - Chipset", arrayLines);
            Assert.Contains("Rejected SoftPaq Candidates for Driver Pack:,1", arrayLines);
            Assert.Contains(",,Rejected,sp1003,System BIOS,'1.0,Driver - Chipset", arrayLines);
            Assert.Contains("SoftPaqs/DPB directories in Driver Pack:,3", arrayLines);
            Assert.Contains(",,Success,sp1002,Audio Driver,'1.0,audio", arrayLines);
            Assert.Contains("SoftPaqs/DPB directories not in Driver Pack:,1", arrayLines);
            // The empty directory of the failed record leaves the line ending in a comma.
            Assert.Contains(",,Failed,sp1002,Audio Driver,'1.0,", arrayLines);
        }

        [Fact]
        public void ManifestXmlValidatesAgainstItsXsd_OneSoftPaqElementPerSoftPaq_NamesAreEscaped()
        {
            // '&' and '<' must be escaped in the written XML or loading fails; Value gives them
            // back unescaped.
            m_Dpb.Name = "Test & <Pack>";
            m_Dpb.GenerateManifestXmlFile();
            m_Dpb.GenerateManifestXsdFile();

            XmlReaderSettings settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            // A null target namespace takes it from the schema file. With no validation handler
            // set, the reader throws on the first violation during Load.
            settings.Schemas.Add(null, Path.Combine(m_Dpb.Level2, "HPDriverPackManifest.xsd"));
            using XmlReader reader = XmlReader.Create(Path.Combine(m_Dpb.Level2, "HPDriverPackManifest.xml"), settings);
            XDocument manifest = XDocument.Load(reader);
            // The test expects one element per package in order of first appearance, each holding
            // its Dir entries in record order: sp1001 gets x64 and x64/extra, and the failed
            // sp1002 directory is left out.
            Assert.Equal(new[] { "sp1001:x64,x64/extra", "sp1002:audio" }, manifest.Descendants("SoftPaq")
                .Select(softPaq => softPaq.Element("SoftPaqNumber").Value + ":" + string.Join(",", softPaq.Descendants("Dir").Select(dir => dir.Value))));
            Assert.Equal("Test & <Pack>", manifest.Descendants("DriverPackTitle").Single().Value);
        }

        [Fact]
        public void SaveLogFileCopiesTheLogIntoThePack()
        {
            // Generating the readme first puts its ROUTINEOUT line into test.log, which the copied
            // log must then contain.
            m_Dpb.GenerateReadMeFile();

            m_Dpb.SaveLogFile();

            Assert.Contains("ROUTINEOUT GenerateReadMeFile()", ReadLevel2File("DriverPackBuilder.log"));
        }

        [Fact]
        public void NewZipFilenameReplacesInvalidCharactersAndCarriesOsBitnessAndDate()
        {
            m_Dpb.Name = "My Pack: A/B";

            // The space, ':' and '/' each become '_', so 'My Pack: A/B' turns into 'My_Pack__A_B',
            // followed by the OsBitness and a timestamp.
            Assert.Matches(@"^My_Pack__A_B_wt64_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.zip$", m_Dpb.GetNewZipFilename());
        }
    }
}

/*
 * Builds a driver pack directory tree from a folder of CVA-described packages and reports on it,
 * in three background stages that share this object's settings, result lists and cancel flags. The
 * analyze worker scans the input tree for .cva files and puts each into the candidate or rejected
 * list, depending on whether DPB paths exist for the chosen OsBitness and whether .inf files lie
 * in its folder tree. The build worker takes an array of CVA paths, empties Level2, copies each
 * DPB directory to Level2\category\vendor\ID\path and logs each attempt as in or not in the pack;
 * the compress worker zips a directory tree. The report methods then write a readme, a CSV
 * contents file, an XML manifest with its schema and a copy of the log into Level2, and each
 * leaves an existing file untouched. Nothing here clears the result lists, so a reused instance
 * keeps earlier entries.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

using IXVEVO.Libraries.Cva;
using IXVEVO.Libraries.TextLog;

namespace IXVEVO.Libraries.DriverPackBuilder
{
    /// <summary>
    /// Settings are assigned through the properties before a worker starts; nothing in this class
    /// calls RunWorkerAsync. The DoWork handlers cast e.Argument themselves, so the build worker
    /// must be started with a string array of CVA file paths and the compress worker with a
    /// two-element string array holding the zip path and the directory to pack. Results come back
    /// through e.Result and through the public lists.
    /// </summary>
    public class DpbClass
    {
        // General constants
        const string constHPCaption = "IXVEVO";
        /// <summary>
        /// Written as the generator name in the readme and CSV footers and as the Tool element of
        /// the manifest, each time next to the executing assembly's version.
        /// </summary>
        const string constApplicationName = "IXVEVO Driver Pack Builder Engine";
        /// <summary>
        /// Name of the readme created in Level2 by GenerateReadMeFile; ReadMeFilename combines the
        /// same name with Level2 so callers can locate the file.
        /// </summary>
        const string constReadMeFilename = "readme.txt";
        /// <summary>
        /// Name of the CSV contents report that GenerateCommaSeparatedValuesFile writes into
        /// Level2.
        /// </summary>
        const string constContentsFilename = "Driver_Pack_Contents.csv";
        const string constManifestXmlFilename = "HPDriverPackManifest.xml";
        /// <summary>
        /// Used both as the XSD file name and as the schema location written into the manifest XML,
        /// so the manifest refers to the schema file generated next to it under the same name.
        /// </summary>
        const string constManifestXsdFilename = "HPDriverPackManifest.xsd";
        /// <summary>
        /// Vendor folder names in the build tree are cut to this many characters before invalid
        /// characters are replaced and the name is lowercased; a vendor name of Abcdefghijk becomes
        /// the folder abcdefgh.
        /// </summary>
        const int constMaxVendorNameDirectory = 8;

        /// <summary>
        /// Defines a BuildRecord
        /// </summary>
        public class BuildRecord
        {
            /// <summary>
            /// One row of the analyze result, filled from one CVA file: Name, Version, Category and
            /// Type come from CVA keys, SoftPaqID is the file name without extension and
            /// CvaFilename the full path. Every field is a string, including DpbCompliant, which
            /// holds the text Yes or No.
            /// </summary>
            public string Name;
            public string Version;
            public string Category;
            public string Type;
            public string SoftPaqID;
            public string CvaFilename;
            public string DpbCompliant;
        }

        /// <summary>
        /// Defines a DriverPackRecord
        /// </summary>
        public class DriverPackRecord
        {
            /// <summary>
            /// Records one attempt to place a DPB directory in the build tree; the build worker
            /// creates one per DPB path of each CVA. CvaFilename is the CVA's path in the target
            /// tree once the directory copy has succeeded and the source CVA path for failures
            /// before that; DpbDirectory is the target folder, or empty when none was computed;
            /// Message repeats the logged text.
            /// </summary>
            public string CvaFilename;
            public string DpbDirectory;
            public string Message;
        }

        /// <summary>
        /// Define a summary record
        /// </summary>
        public class SummaryRecord
        {
            /// <summary>
            /// Per-directory build summary read by the readme, CSV, manifest and log summaries; no
            /// method in this class creates one, so the two summary lists hold whatever the owner
            /// adds. Status is compared with failed, ignoring case, to decide whether the reports
            /// print the failure notice.
            /// </summary>
            public string Status;
            public string Name;
            public string Version;
            public string Category;
            public string Type;
            public string SoftPaqID;
            public string CvaFilename;
            /// <summary>
            /// Written into the manifest as a Dir element and into the readme and CSV rows; the
            /// manifest groups consecutive records with the same SoftPaqID under one SoftPaq
            /// element.
            /// </summary>
            public string DpbDirectory;
            public string Message;
        }

        // Parameters
        private string[] arrayDefaultExtensions = new string[] { "cab", "cat", "dll", "exe", "inf", "msi", "sys", "??_" };
        /// <summary>
        /// Category keywords that form the first folder level of the build tree.
        /// GetCategoryDirectory takes the first entry contained in the CVA category text, so order
        /// decides ties: a text containing both audio and display maps to audio, and a text
        /// matching nothing goes to other.
        /// </summary>
        private string[] m_arrayCategories = new string[] { "audio", "chipset", "controller", "display", "graphics", "keyboard", "network", "storage" };
        /// <summary>
        /// Pack name, printed in the reports and, after invalid characters and spaces are replaced,
        /// used as the start of the zip file name.
        /// </summary>
        private string m_strName = "";
        private string m_strAuthor = "";
        /// <summary>
        /// Created, with any missing parents, before Level2 during a build; if either cannot be
        /// created the build stops with a message in e.Result.
        /// </summary>
        private string m_strLevel1 = "";
        /// <summary>
        /// Root of the built pack: the build worker deletes and recreates it,
        /// CalculateTargetDirectory creates the category tree under it, and each report and the log
        /// copy are written into it.
        /// </summary>
        private string m_strLevel2 = "";
        /// <summary>
        /// Input tree searched recursively for .cva files by the analyze worker; both the analyze
        /// and the build worker require it to exist.
        /// </summary>
        private string m_strInputDirectory = "";
        /// <summary>
        /// Must already exist; both workers check it, and the analyze worker reports it under the
        /// name output directory when the check fails.
        /// </summary>
        private string m_strBuildDirectory = "";
        private string m_strOutputDirectory = "";
        /// <summary>
        /// Bitness token: GetDpbPaths appends _INFPATH to it to form the CVA key it asks for, and
        /// GetNewZipFilename puts it into the zip name. With w764 the key asked for is
        /// w764_INFPATH.
        /// </summary>
        private string m_strOsBitness = "";
        /// <summary>
        /// Display text for the bitness, printed as stored in the readme and CSV.
        /// </summary>
        private string m_strOsBitnessText = "";
        /// <summary>
        /// Extension filter for the copy step, compared without the dot and ignoring case. An empty
        /// array or a first element of * lets every file through; otherwise only files whose
        /// extension equals an entry are copied.
        /// </summary>
        private string[] m_arrayExtensions = new string[] { "*" };

        // Lists
        private List<string> m_listSelectedSoftPaqs = new List<string>();
        private List<string> m_listHash = new List<string>();
        /// <summary>
        /// BuildRecord entries for failed downloads, read by the readme writer for its warning
        /// count and failure list.
        /// </summary>
        private List<BuildRecord> m_listDownloadFailed = new List<BuildRecord>();
        private List<string> m_listDownloadFailedSoftPaqs = new List<string>();
        private List<string> m_listDownloadFailedCvas = new List<string>();
        /// <summary>
        /// IDs listed in the CSV report under the downloaded section; this class only reads the
        /// list, which callers reach through ListDownloadedSoftPaqs.
        /// </summary>
        private List<string> m_listDownloadedSoftPaqs = new List<string>();
        /// <summary>
        /// Filled by the analyze worker with records that are DPB compliant and have at least one
        /// .inf file under their CVA's folder.
        /// </summary>
        private List<BuildRecord> m_listCandidateSoftPaqs = new List<BuildRecord>();
        /// <summary>
        /// Filled by the analyze worker with all other analyzed records; the readme prints each
        /// with one fixed reason text.
        /// </summary>
        private List<BuildRecord> m_listRejectedSoftPaqs = new List<BuildRecord>();
        /// <summary>
        /// Filled by LogBuildStatus, one record per successfully copied DPB directory, so a package
        /// with several directories contributes several records.
        /// </summary>
        private List<DriverPackRecord> m_listDirectoriesInDriverPack = new List<DriverPackRecord>();
        /// <summary>
        /// Filled by LogBuildError, one record per failed step; SoftPaqsNotInDriverPack counts
        /// packages from it.
        /// </summary>
        private List<DriverPackRecord> m_listDirectoriesNotInDriverPack = new List<DriverPackRecord>();
        /// <summary>
        /// Read by every report writer; the manifest's grouping and SoftPaqCount-style counting
        /// rely on records of one package being adjacent.
        /// </summary>
        private List<SummaryRecord> m_listSuccessfulDirectories = new List<SummaryRecord>();
        private List<SummaryRecord> m_listFailedDirectories = new List<SummaryRecord>();

        // Background workers
        public BackgroundWorker backgroundWorker_Analyze;
        public BackgroundWorker backgroundWorker_Build;
        public BackgroundWorker backgroundWorker_Compress;

        // Members
        private LogClass m_Log = null;
        /// <summary>
        /// Polled inside the worker loops and set through the properties; the analyze and build
        /// workers also set their own flag when validation fails or an exception is caught. Only
        /// the property setters put a flag back to false, so a flag left true makes the analyze and
        /// build loops stop before their first CVA, the build after it has already emptied Level2,
        /// and compression stop after one file.
        /// </summary>
        private bool m_bAnalyzeCancel = false;
        private bool m_bBuildCancel = false;
        private bool m_bCompressCancel = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="log"></param>
        public DpbClass(LogClass log)
        {
            // Each worker reports progress; WorkerSupportsCancellation stays at its default false,
            // so cancellation goes through the three flag properties rather than CancelAsync.
            backgroundWorker_Analyze = new BackgroundWorker();
            backgroundWorker_Analyze.WorkerReportsProgress = true;
            backgroundWorker_Analyze.DoWork += new DoWorkEventHandler(backgroundWorker_Analyze_DoWork);
            backgroundWorker_Build = new BackgroundWorker();
            backgroundWorker_Build.WorkerReportsProgress = true;
            backgroundWorker_Build.DoWork += new DoWorkEventHandler(backgroundWorker_Build_DoWork);
            backgroundWorker_Compress = new BackgroundWorker();
            backgroundWorker_Compress.WorkerReportsProgress = true;
            backgroundWorker_Compress.DoWork += new DoWorkEventHandler(backgroundWorker_Compress_DoWork);

            // Most methods write to m_Log without a null check, so the log passed in must not be
            // null.
            m_Log = log;
        }

        /// <summary>
        /// Name property
        /// </summary>
        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        /// <summary>
        /// Author property
        /// </summary>
        public string Author
        {
            get { return m_strAuthor; }
            set { m_strAuthor = value; }
        }

        /// <summary>
        /// Level1 property
        /// </summary>
        public string Level1
        {
            // Directory path created, together with its parents, before Level2 during a build.
            get { return m_strLevel1; }
            set { m_strLevel1 = value; }            
        }

        /// <summary>
        /// Level2
        /// </summary>
        public string Level2
        {
            get { return m_strLevel2; }
            set { m_strLevel2 = value; }
        }

        /// <summary>
        /// InputDirectory property
        /// </summary>
        public string InputDirectory
        {
            get { return m_strInputDirectory; }
            set { m_strInputDirectory = value; }
        }

        /// <summary>
        /// BuildDirectory property
        /// </summary>
        public string BuildDirectory
        {
            get { return m_strBuildDirectory; }
            set { m_strBuildDirectory = value; }
        }

        /// <summary>
        /// OutputDirectory property
        /// </summary>
        public string OutputDirectory
        {
            get { return m_strOutputDirectory; }
            set { m_strOutputDirectory = value; }
        }

        /// <summary>
        /// Flag to cancel analyze operation.
        /// </summary>
        public bool AnalyzeCancel
        {
            // Setting it stops the analyze loop before its next CVA file; records already added
            // stay in the lists.
            get { return m_bAnalyzeCancel; }
            set { m_bAnalyzeCancel = value; }
        }

        /// <summary>
        /// Flag to cancel build operation.
        /// </summary>
        public bool BuildCancel
        {
            get { return m_bBuildCancel; }
            set { m_bBuildCancel = value; }
        }

        /// <summary>
        /// Flag to cancel compress operation.
        /// </summary>
        public bool CompressCancel
        {
            get { return m_bCompressCancel; }
            set { m_bCompressCancel = value; }
        }

        /// <summary>
        /// OS-Bitness property
        /// </summary>
        public string OsBitness
        {
            get { return m_strOsBitness; }
            set { m_strOsBitness = value; }
        }

        /// <summary>
        /// OsBitnessText property
        /// </summary>
        public string OsBitnessText
        {
            get { return m_strOsBitnessText; }
            set { m_strOsBitnessText = value; }
        }

        /// <summary>
        /// Extensions
        /// </summary>
        public string[] Extensions
        {
            get { return m_arrayExtensions; }
            set { m_arrayExtensions = value; }
        }

        // ReadMe Filename
        public string ReadMeFilename
        {
            // Path only; the file exists after GenerateReadMeFile has run on an existing Level2
            // folder that held no readme.
            get { return Path.Combine(m_strLevel2, constReadMeFilename); }
        }

        /// <summary>
        /// ListSelectedSoftPaqs property
        /// </summary>
        public List<string> ListSelectedSoftPaqs
        {
            // Returns the live list, so entries the owner adds show up in the readme and CSV.
            get { return m_listSelectedSoftPaqs; }
        }

        /// <summary>
        /// ListHash property
        /// </summary>
        public List<string> ListHash
        {
            get { return m_listHash; }
        }

        /// <summary>
        /// ListDownloadedFailed Property
        /// </summary>
        public List<BuildRecord> ListDownloadedFailed
        {
            get { return m_listDownloadFailed; }
        }

        /// <summary>
        /// ListDownloadedFailedSoftPaqs Property
        /// </summary>
        public List<string> ListDownloadedFailedSoftPaqs
        {
            get { return m_listDownloadFailedSoftPaqs; }
        }

        /// <summary>
        /// ListDownloadedFailedCva Property
        /// </summary>
        public List<string> ListDownloadedFailedCvas
        {
            get { return m_listDownloadFailedCvas; }
        }

        /// <summary>
        /// ListDownloadedSoftPaqs
        /// </summary>
        public List<string> ListDownloadedSoftPaqs
        {
            get { return m_listDownloadedSoftPaqs; }
        }

        /// <summary>
        /// CandidateSoftPaqs property
        /// </summary>
        public List<BuildRecord> ListCandidateSoftPaqs
        {
            // Returns the live list that the analyze worker appends to while it runs.
            get { return m_listCandidateSoftPaqs; }
        }

        /// <summary>
        /// RejectedSoftPaqs
        /// </summary>
        public List<BuildRecord> ListRejectedSoftPaqs
        {
            get { return m_listRejectedSoftPaqs; }
        }

        /// <summary>
        /// ListDirectoriesInDriverPack
        /// </summary>
        public List<DriverPackRecord> ListDirectoriesInDriverPack
        {
            get { return m_listDirectoriesInDriverPack; }
        }

        /// <summary>
        /// ListDirectoriesNotInDriverPack
        /// </summary>
        public List<DriverPackRecord> ListDirectoriesNotInDriverPack
        {
            get { return m_listDirectoriesNotInDriverPack; }
        }

        /// <summary>
        /// Determine number of SoftPaqs in Driver Pack
        /// </summary>
        public int SoftPaqsInDriverPack
        {
            // Counts runs of consecutive records with the same CvaFilename rather than distinct
            // names; see SoftPaqCount.
            get { return SoftPaqCount(m_listDirectoriesInDriverPack); }
        }

        /// <summary>
        /// Determine number of SoftPaqs not in Driver Pack
        /// </summary>
        public int SoftPaqsNotInDriverPack
        {
            get { return SoftPaqCount(m_listDirectoriesNotInDriverPack); }
        }

        /// <summary>
        /// SuccessfulDirectories
        /// </summary>
        public List<SummaryRecord> ListSuccessfulDirectories
        {
            get { return m_listSuccessfulDirectories; }
        }

        /// <summary>
        /// FailedDirectories
        /// </summary>
        public List<SummaryRecord> ListFailedDirectories
        {
            get { return m_listFailedDirectories; }
        }

        /// <summary>
        /// BuildColumnNames enumeration
        /// </summary>
        public enum BuildColumnNames : int 
        {
            /// <summary>
            /// Values equal the positions of the matching headers in m_arrayBuildColumnNames, so a
            /// value can index that array and m_arrayBuildColumnRightJustify.
            /// </summary>
            Name = 0,
            Version = 1,
            Category = 2,
            Type = 3,
            DpbCompliant = 4,
            SoftPaqID = 5,
            CvaFilename = 6,
        }

        /// <summary>
        /// Header texts in enum order; DPB-Compliant and SoftPaq # differ from the enum member
        /// names. LogAnalyzeSummary joins them with commas for its log header.
        /// </summary>
        string[] m_arrayBuildColumnNames = new string[] 
        { 
            "Name", 
            "Version", 
            "Category", 
            "Type", 
            "DPB-Compliant", 
            "SoftPaq #",
            "CVA", 
        };

        /// <summary>
        /// ArrayBuildColumnNames property
        /// </summary>
        public string[] ArrayBuildColumnNames
        {
            get { return m_arrayBuildColumnNames; }
        }

        /// <summary>
        /// One flag per build column, seven to match the header array; all are false.
        /// </summary>
        bool[] m_arrayBuildColumnRightJustify = new bool[] 
        { 
            false, 
            false, 
            false, 
            false, 
            false, 
            false, 
            false, 
        };

        /// <summary>
        /// ArrayBuildColumnRightJustify property
        /// </summary>
        public bool[] ArrayBuildColumnRightJustify
        {
            get { return m_arrayBuildColumnRightJustify; }
        }

        /// <summary>
        /// SummaryColumnNames enumeration
        /// </summary>
        public enum SummaryColumnNames : int
        {
            /// <summary>
            /// Positions in m_arraySummaryColumnNames; the member names are also the header texts,
            /// since that array is built from them.
            /// </summary>
            Status = 0,
            Name = 1,
            Version = 2,
            Category = 3,
            Type = 4,
            SoftPaqID = 5,
            CvaFilename = 6,
            Directory = 7,
            Message = 8,
        }

        /// <summary>
        /// Built from the enum names with ToString, so the headers read Status, Name and so on up
        /// to Message and follow any renaming of a member.
        /// </summary>
        string[] m_arraySummaryColumnNames = new string[] 
        {
            SummaryColumnNames.Status.ToString(),
            SummaryColumnNames.Name.ToString(),
            SummaryColumnNames.Version.ToString(),
            SummaryColumnNames.Category.ToString(),
            SummaryColumnNames.Type.ToString(),
            SummaryColumnNames.SoftPaqID.ToString(),
            SummaryColumnNames.CvaFilename.ToString(),
            SummaryColumnNames.Directory.ToString(),
            SummaryColumnNames.Message.ToString(),
        };

        /// <summary>
        /// ArraySummaryColumnNames property
        /// </summary>
        public string[] ArraySummaryColumnNames
        {
            get { return m_arraySummaryColumnNames; }
        }

        /// <summary>
        /// Nine flags, one per summary column; all are false.
        /// </summary>
        bool[] m_arraySummaryColumnRightJustify = new bool[]
        { 
            false,
            false,
            false,
            false,
            false,
            false,
            false, 
            false, 
            false
        }; 

        /// <summary>
        /// ArraySummaryColumnRightJustify property
        /// </summary>
        public bool[] ArraySummaryColumnRightJustify
        {
            get { return m_arraySummaryColumnRightJustify; }
        }

        /// <summary>
        /// eOsBitness enumeration
        /// </summary>
        public enum eOsBitness : int 
        { 
            /// <summary>
            /// none sits at -1 and the rest run consecutively from 0 to 7, so any value other than
            /// none can index an eight-element array.
            /// </summary>
            none = -1,
            w732 = 0, 
            w764 = 1, 
            w832 = 2, 
            w864 = 3, 
            w8132 = 4, 
            w8164 = 5, 
            wt32 = 6, 
            wt64 = 7 
        };

        /// <summary>
        /// GenerateReadMeFile method
        /// </summary>
        public void GenerateReadMeFile()
        {
            // Writes a plain-text report into Level2 from the current settings and lists. It
            // writes nothing, after logging an error, when Level2 is blank, missing or already
            // holds a readme, so it has to run after a build has recreated Level2 and only once
            // per build.
            string strMethodName = "GenerateReadMeFile()";
            m_Log.LogRoutineIn(strMethodName);

            // Declared outside the inner try so the block after the inner catch can close a file
            // whose writing was interrupted.
            StreamWriter sw = null;
            try
            {
                // Level2 is trimmed before use, and the report goes only into an existing folder;
                // this method never creates it.
                string strReadMeDirectory = m_strLevel2.Trim();
                if (!string.IsNullOrEmpty(strReadMeDirectory))
                {
                    if (Directory.Exists(strReadMeDirectory))
                    {
                        string strReadMeFilename = Path.Combine(strReadMeDirectory, constReadMeFilename);
                        if (!string.IsNullOrEmpty(strReadMeFilename))
                        {
                            if (!File.Exists(strReadMeFilename))
                            { 
                                // Create ReadMe File
                                try
                                {
                                    // File.CreateText writes UTF-8; the :s specifiers in these
                                    // format strings have no effect on string arguments and :d
                                    // prints the counts as plain integers.
                                    sw = File.CreateText(strReadMeFilename);
                                    sw.WriteLine(string.Format("IXVEVO Driver Pack ReadMe Text File"));
                                    sw.WriteLine(string.Format(""));
                                    // Name, Author and the input directory are trimmed;
                                    // OsBitnessText is printed as stored.
                                    sw.WriteLine(string.Format("     Driver Pack Name: [{0:s}]", Name.Trim()));
                                    sw.WriteLine(string.Format("         Date Created: [{0:s}]", DateTime.Now.ToLongDateString()));
                                    sw.WriteLine(string.Format("         Time Created: [{0:s}]", DateTime.Now.ToLongTimeString()));
                                    sw.WriteLine(string.Format("               Author: [{0:s}]", m_strAuthor.Trim()));
                                    sw.WriteLine(string.Format("           OS-Bitness: [{0:s}]", m_strOsBitnessText));
                                    sw.WriteLine(string.Format("      Input Directory: [{0:s}]", m_strInputDirectory.Trim()));
                                    sw.WriteLine(string.Format("     Output Directory: [{0:s}]", m_strLevel2.Trim()));
                                    sw.WriteLine(string.Format(""));

                                    // The warning block is printed even when all three counts are
                                    // zero.
                                    sw.WriteLine(string.Format("***** WARNINGS *****"));
                                    sw.WriteLine(string.Format("  # SoftPaqs rejected: {0:d}", m_listRejectedSoftPaqs.Count));
                                    sw.WriteLine(string.Format("  # Download failed: {0:d}", m_listDownloadFailed.Count));
                                    sw.WriteLine(string.Format("  # Failed directories: {0:d}", m_listFailedDirectories.Count));
                                    sw.WriteLine(string.Format("***** WARNINGS *****"));
                                    sw.WriteLine(string.Format(""));

                                    // Write selected SoftPaqs
                                    if (m_listSelectedSoftPaqs.Count > 0)
                                    {
                                        // Selected IDs are printed with an sp prefix, so an ID
                                        // 12345 appears as [sp12345]; the whole section is skipped
                                        // when the list is empty.
                                        sw.WriteLine(string.Format("SoftPaq IDs selected for Driver Pack Build: {0:d}", m_listSelectedSoftPaqs.Count));
                                        foreach (string strSoftPaqID in m_listSelectedSoftPaqs)
                                        {
                                            sw.WriteLine(string.Format("  [sp{0:s}]", strSoftPaqID));
                                        }
                                        sw.WriteLine(string.Format(""));
                                    }

                                    // Write candidate SoftPaqs
                                    sw.WriteLine(string.Format("SoftPaq Candidates successfully downloaded for Driver Pack: {0:d}", m_listCandidateSoftPaqs.Count));
                                    foreach (BuildRecord record in m_listCandidateSoftPaqs)
                                    {
                                        // Each candidate row ends with an explicit newline inside
                                        // WriteLine, so every row is followed by a blank line.
                                        sw.WriteLine(string.Format("[{0:s}] [{1:s}] [{2:s}] [{3:s}]\n", record.SoftPaqID, record.Name, record.Version, record.Category, record.Type));
                                    }
                                    sw.WriteLine(string.Format(""));

                                    // Write failed downloads
                                    if (m_listDownloadFailed.Count > 0)
                                    {
                                        sw.WriteLine(string.Format("Failed SoftPaq Downloads: {0:d}", m_listDownloadFailed.Count));
                                        foreach (BuildRecord record in m_listDownloadFailed)
                                        {
                                            // Failed downloads get the same sp prefix as the
                                            // selected list.
                                            sw.WriteLine(string.Format("[Failed] - [sp{0:s}] - [{1:s}] - [{2:s}] ", record.SoftPaqID, record.Name, record.Type));
                                        }
                                        sw.WriteLine(string.Format(""));
                                    }

                                    // Write rejected SoftPaqs
                                    sw.WriteLine(string.Format("Rejected SoftPaq Candidates for Driver Pack: {0:d}", m_listRejectedSoftPaqs.Count));
                                    foreach (BuildRecord rejectRecord in m_listRejectedSoftPaqs)
                                    {
                                        // Each rejected record is printed with one fixed reason
                                        // text, followed by a blank line as in the candidate list.
                                        sw.WriteLine(string.Format("[{0:s}] [{1:s}] [{2:s}] [{3:s}] [No INF Path entries exist for selected OS-Bitness]\n", rejectRecord.SoftPaqID, rejectRecord.Name, rejectRecord.Version, rejectRecord.Category, rejectRecord.Type));
                                    }
                                    sw.WriteLine(string.Format(""));

                                    // Write results
                                    sw.WriteLine(string.Format(""));
                                    sw.WriteLine(string.Format(""));
                                    sw.WriteLine(string.Format("==================================== Driver Pack Contents Section =========================================================="));
                                    sw.WriteLine(string.Format(""));
                                    sw.WriteLine(string.Format("SoftPaqs/DPB directories in Driver Pack: {0:d}", m_listSuccessfulDirectories.Count));
                                    // Set when any record in either summary list has Status failed
                                    // in any letter case; a record with a null Status throws on
                                    // ToLower, which the inner catch logs before the partial file
                                    // is closed below.
                                    bool bAtLeastOneSoftPaqFailed = false;
                                    foreach (SummaryRecord record in m_listSuccessfulDirectories)
                                    {
                                        sw.WriteLine(string.Format("[{0:s}] - [{1:s}] - [{2:s}] - [{3:s}]", record.Status, record.SoftPaqID, record.Name, record.DpbDirectory));
                                        if (record.Status.ToLower() == "failed")
                                        {
                                            bAtLeastOneSoftPaqFailed = true;
                                        }
                                    }
                                    sw.WriteLine(string.Format(""));

                                    sw.WriteLine(string.Format("Failed SoftPaq Directories in Driver Pack: {0:d}", m_listFailedDirectories.Count));
                                    foreach (SummaryRecord record in m_listFailedDirectories)
                                    {
                                        sw.WriteLine(string.Format("[{0:s}] - [{1:s}] - [{2:s}] - [{3:s}]", record.Status, record.SoftPaqID, record.Name, record.DpbDirectory));
                                        if (record.Status.ToLower() == "failed")
                                        {
                                            bAtLeastOneSoftPaqFailed = true;
                                        }
                                    }
                                    sw.WriteLine(string.Format(""));

                                    // The notice pointing to the log appears only when that flag
                                    // was set.
                                    if (bAtLeastOneSoftPaqFailed == true)
                                    {
                                        sw.WriteLine(string.Format("At least one SoftPaq failed."));
                                        sw.WriteLine(string.Format("Please refer to Driver Pack Builder log file for more information."));
                                        sw.WriteLine(string.Format(""));
                                    }

                                    // The version comes from the executing assembly, the one
                                    // containing this class.
                                    sw.WriteLine(string.Format("Generated by {0:s} Version {1:s}", constApplicationName, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()));
                                    sw.WriteLine(string.Format("Copyright 2015 IXVEVO Development Company, L.P."));
                                    sw.WriteLine(string.Format(""));

                                    // Flush and close first sw
                                    sw.Flush();
                                    // Normal path: the writer is closed and cleared so the check
                                    // after the catch does nothing.
                                    sw.Close();
                                    sw = null;
                                }
                                catch (Exception ex)
                                {
                                    m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
                                }
                                // Flush and close second sw
                                if (sw != null)
                                {
                                    // Reached only when an exception interrupted writing: the
                                    // partial file is flushed and closed so its handle is
                                    // released.
                                    sw.Flush();
                                    sw.Close();
                                }
                            }
                            else
                            {
                                // An existing readme is left as it is; only an error is logged.
                                m_Log.LogError(string.Format("ReadMe file [{0:s}] already exists", strReadMeFilename));
                            }
                        }
                        else
                        {
                            m_Log.LogError(string.Format("Invalid ReadMe file calculated"));
                        }
                    }
                    else
                    {
                        m_Log.LogError(string.Format("Directory [{0:s}] does not exist", strReadMeDirectory));
                    }
                }
                else
                {
                    m_Log.LogError(string.Format("Invalid ReadMe file calculated"));
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers the checks and path building; nothing is rethrown, so
                // callers learn of failures only from the log.
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
        }

        /// <summary>
        /// GenerateCommaSeparatedValuesFile method
        /// </summary>
        public void GenerateCommaSeparatedValuesFile()
        {
            // Writes the readme's information in comma-separated form into Level2, under the same
            // guards: a blank or missing Level2 or an existing file means nothing is written.
            // Sections whose list is empty are left out entirely, whereas the readme always prints
            // its candidate and rejected headers.
            string strMethodName = "GenerateCommaSeparatedValuesFile()";
            m_Log.LogRoutineIn(strMethodName);

            StreamWriter sw = null;
            try
            {
                string strReadMeDirectory = m_strLevel2.Trim();
                if (!string.IsNullOrEmpty(strReadMeDirectory))
                {
                    if (Directory.Exists(strReadMeDirectory))
                    {
                        string strContentsFilename = Path.Combine(strReadMeDirectory, constContentsFilename);
                        if (!string.IsNullOrEmpty(strContentsFilename))
                        {
                            if (!File.Exists(strContentsFilename))
                            {
                                // Create Contents File
                                try
                                {
                                    sw = File.CreateText(strContentsFilename);
                                    sw.WriteLine(string.Format("IXVEVO Driver Pack Contents File"));
                                    sw.WriteLine(string.Format(""));
                                    // ConvertToCSVField quotes any value that contains a comma so
                                    // it stays one cell; a Name of A, B is written as "A, B".
                                    sw.WriteLine(string.Format("Driver Pack Name:,{0:s}", ConvertToCSVField(Name.Trim())));
                                    sw.WriteLine(string.Format("Date Created:,{0:s}", ConvertToCSVField(DateTime.Now.ToLongDateString())));
                                    // The time value is written after a leading apostrophe, the
                                    // same prefix used for version values below.
                                    sw.WriteLine(string.Format("Time Created:,'{0:s}", ConvertToCSVField(DateTime.Now.ToLongTimeString())));
                                    sw.WriteLine(string.Format("Author:,{0:s}", ConvertToCSVField(m_strAuthor.Trim())));
                                    // No comma follows the label, so the label and the bracketed
                                    // text share one cell.
                                    sw.WriteLine(string.Format("OS-Bitness: [{0:s}]", m_strOsBitnessText));
                                    sw.WriteLine(string.Format("Input Directory:,{0:s}", ConvertToCSVField(m_strInputDirectory.Trim())));
                                    sw.WriteLine(string.Format("Output Directory:,{0:s}", ConvertToCSVField(m_strLevel2.Trim())));
                                    sw.WriteLine(string.Format(""));

                                    // Write selected SoftPaqs
                                    if (m_listSelectedSoftPaqs.Count > 0)
                                    {
                                        sw.WriteLine(string.Format("SoftPaq IDs selected for Driver Pack Build:,{0:d}", m_listSelectedSoftPaqs.Count));
                                        // Each section has a header row whose first two cells are
                                        // empty, so data columns start in the third column.
                                        sw.WriteLine(string.Format(",,Status,SoftPaq #"));
                                        foreach (string strSoftPaqID in m_listSelectedSoftPaqs)
                                        {
                                            // Rows keep the two-empty-cell layout, with a literal
                                            // status word in the third column.
                                            sw.WriteLine(string.Format(",,Selected,{0:s}", strSoftPaqID));
                                        }
                                        sw.WriteLine(string.Format(""));
                                    }

                                    // Write downloaded SoftPaqs
                                    if (m_listDownloadedSoftPaqs.Count > 0)
                                    {
                                        sw.WriteLine(string.Format("SoftPaq IDs successfully downloaded for Driver Pack:,{0:d}", m_listDownloadedSoftPaqs.Count));
                                        sw.WriteLine(string.Format(",,Status,SoftPaq #"));
                                        foreach (string strSoftPaqID in m_listDownloadedSoftPaqs)
                                        {
                                            sw.WriteLine(string.Format(",,Downloaded,{0:s}", strSoftPaqID));
                                        }
                                        sw.WriteLine(string.Format(""));
                                    }

                                    // Write candidate SoftPaqs
                                    if (m_listCandidateSoftPaqs.Count > 0)
                                    {
                                        sw.WriteLine(string.Format("SoftPaq Candidates for Driver Pack:,{0:d}", m_listCandidateSoftPaqs.Count));
                                        sw.WriteLine(string.Format(",,Status,SoftPaq #,Name,Version,Type"));
                                        foreach (BuildRecord record in m_listCandidateSoftPaqs)
                                        {
                                            // SoftPaqID is written raw while the text fields pass
                                            // through ConvertToCSVField; the version field carries
                                            // a leading apostrophe.
                                            sw.WriteLine(string.Format(",,Candidate,{0:s},{1:s},'{2:s},{3:s}", record.SoftPaqID, ConvertToCSVField(record.Name), ConvertToCSVField(record.Version), ConvertToCSVField(record.Category), ConvertToCSVField(record.Type)));
                                        }
                                        sw.WriteLine(string.Format(""));
                                    }

                                    // Write rejected SoftPaqs
                                    if (m_listRejectedSoftPaqs.Count > 0)
                                    {
                                        sw.WriteLine(string.Format("Rejected SoftPaq Candidates for Driver Pack:,{0:d}", m_listRejectedSoftPaqs.Count));
                                        sw.WriteLine(string.Format(",,Status,SoftPaq #,Name,Version,Type"));
                                        foreach (BuildRecord rejectRecord in m_listRejectedSoftPaqs)
                                        {
                                            sw.WriteLine(string.Format(",,Rejected,{0:s},{1:s},'{2:s},{3:s}", rejectRecord.SoftPaqID, ConvertToCSVField(rejectRecord.Name), ConvertToCSVField(rejectRecord.Version), ConvertToCSVField(rejectRecord.Category), ConvertToCSVField(rejectRecord.Type)));
                                        }
                                        sw.WriteLine(string.Format(""));
                                    }

                                    // Tracks a failed status across both summary sections, as the
                                    // readme does.
                                    bool bAtLeastOneSoftPaqFailed = false;

                                    // Write successful directories
                                    if (m_listSuccessfulDirectories.Count > 0)
                                    {
                                        sw.WriteLine(string.Format("SoftPaqs/DPB directories in Driver Pack:,{0:d}", m_listSuccessfulDirectories.Count));
                                        sw.WriteLine(string.Format(",,Status,SoftPaq #,Name,Version,Directory Path"));
                                        foreach (SummaryRecord record in m_listSuccessfulDirectories)
                                        {
                                            // Status and SoftPaqID are written raw; only the other
                                            // text fields are quoted when they contain commas.
                                            sw.WriteLine(string.Format(",,{0:s},{1:s},{2:s},'{3:s},{4:s}", record.Status, record.SoftPaqID, ConvertToCSVField(record.Name), ConvertToCSVField(record.Version), ConvertToCSVField(record.DpbDirectory)));
                                            if (record.Status.ToLower() == "failed")
                                            {
                                                bAtLeastOneSoftPaqFailed = true;
                                            }
                                        }
                                        sw.WriteLine(string.Format(""));
                                    }

                                    // Write failed directories
                                    if (m_listFailedDirectories.Count > 0)
                                    {
                                        sw.WriteLine(string.Format("SoftPaqs/DPB directories not in Driver Pack:,{0:d}", m_listFailedDirectories.Count));
                                        sw.WriteLine(string.Format(",,Status,SoftPaq #,Name,Version,Directory Path"));
                                        foreach (SummaryRecord record in m_listFailedDirectories)
                                        {
                                            sw.WriteLine(string.Format(",,{0:s},{1:s},{2:s},'{3:s},{4:s}", record.Status, record.SoftPaqID, ConvertToCSVField(record.Name), ConvertToCSVField(record.Version), ConvertToCSVField(record.DpbDirectory)));
                                            if (record.Status.ToLower() == "failed")
                                            {
                                                bAtLeastOneSoftPaqFailed = true;
                                            }
                                        }
                                        sw.WriteLine(string.Format(""));
                                    }

                                    if (bAtLeastOneSoftPaqFailed == true)
                                    {
                                        sw.WriteLine(string.Format("At least one SoftPaq failed."));
                                        sw.WriteLine(string.Format("Please refer to Driver Pack Builder log file for more information."));
                                        sw.WriteLine(string.Format(""));
                                    }

                                    sw.WriteLine(string.Format("Generated by {0:s} Version {1:s}", constApplicationName, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()));
                                    // The footer notice is wrapped in double quotes so any comma
                                    // in it stays in one cell.
                                    sw.WriteLine(string.Format("\"Copyright 2015 IXVEVO Development Company, L.P.\""));
                                    sw.WriteLine(string.Format(""));

                                    // Flush and close first sw
                                    sw.Flush();
                                    sw.Close();
                                    sw = null;
                                }
                                catch (Exception ex)
                                {
                                    m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
                                }
                                // Flush and close second sw
                                if (sw != null)
                                {
                                    // Only after an exception: the partial CSV is flushed and
                                    // closed.
                                    sw.Flush();
                                    sw.Close();
                                }
                            }
                            else
                            {
                                // An existing contents file is kept; only an error is logged.
                                m_Log.LogError(string.Format("Contents file [{0:s}] already exists", strContentsFilename));
                            }
                        }
                        else
                        {
                            m_Log.LogError(string.Format("Invalid Contents file calculated"));
                        }
                    }
                    else
                    {
                        m_Log.LogError(string.Format("Directory [{0:s}] does not exist", strReadMeDirectory));
                    }
                }
                else
                {
                    m_Log.LogError(string.Format("Invalid Contents file calculated"));
                }
            }
            catch (Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
        }

        /// <summary>
        /// SaveLogFile method
        /// </summary>
        public void SaveLogFile()
        {
            // Copies the current log file into Level2 as DriverPackBuilder.log, with the same
            // Level2 checks as the report writers.
            string strMethodName = "SaveLogFile()";
            m_Log.LogRoutineIn(strMethodName);

            try
            {
                // Close log file
                m_Log.LogClose();

                // The log has been closed before this point and is still called for the error and
                // exit entries that follow.
                string strReadMeDirectory = m_strLevel2.Trim();
                if (!string.IsNullOrEmpty(strReadMeDirectory))
                {
                    if (Directory.Exists(strReadMeDirectory))
                    {
                        string strLogFilename = Path.Combine(strReadMeDirectory, "DriverPackBuilder.log");
                        if (!string.IsNullOrEmpty(strLogFilename))
                        {
                            if (!File.Exists(strLogFilename))
                            {
                                // The overwrite flag is true, but the File.Exists check above
                                // already skips an existing target, so a second call logs an error
                                // instead of replacing the copy.
                                File.Copy(m_Log.LogFilename, strLogFilename, true);
                            }
                            else
                            {
                                m_Log.LogError(string.Format("Log file [{0:s}] already exists", strLogFilename));
                            }
                        }
                        else
                        {
                            m_Log.LogError(string.Format("Invalid log file calculated"));
                        }
                    }
                    else
                    {
                        m_Log.LogError(string.Format("Directory [{0:s}] does not exist", strReadMeDirectory));
                    }
                }
                else
                {
                    m_Log.LogError(string.Format("Invalid log file calculated"));
                }
            }
            catch (Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
        }

        /// <summary>
        /// Genreate a new zipfile name
        /// </summary>
        /// <returns>new zipfile name</returns>
        public string GetNewZipFilename()
        {
            // Builds a zip file name from the pack name, OsBitness and the current local time.
            // Invalid characters become underscores and so do spaces, so Name My Pack: v1 with
            // OsBitness w764 gives My_Pack__v1_w764_ followed by the timestamp and .zip. Only a
            // file name is returned, without a folder; a null Name makes Trim throw and the result
            // is then empty.
            string strNewZipFile = "";

            try
            {
                // Determine date and time string
                DateTime dt = DateTime.Now;
                strNewZipFile = ReplaceInvalidCharacters(m_strName.Trim());
                strNewZipFile = strNewZipFile.Replace(' ', '_');
                strNewZipFile += "_" + m_strOsBitness;
                // The timestamp uses only digits, hyphens and underscores, so it is valid in a
                // file name and names of one pack sort in time order.
                strNewZipFile += "_" + dt.ToString("yyyy-MM-dd_HH-mm-ss");
                strNewZipFile += ".zip";
            }
            catch (System.Exception)
            {
                strNewZipFile = "";
            }

            return strNewZipFile;
        }

        /// <summary>
        /// Returns the Build Directory
        /// </summary>
        /// <returns>Build Directory</returns>
        public string GetBuildDirectory()
        {
            // Returns the stored value untrimmed, the same as the BuildDirectory property.
            return m_strBuildDirectory;
        }

        /// <summary>
        /// DriverPackAnalyze method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_Analyze_DoWork(object sender, DoWorkEventArgs e)
        {
            // Analyze stage. After checking that the input and build directories exist, it reads
            // each .cva file under the input tree and appends a BuildRecord for it to the
            // candidate or rejected list, reporting progress once per file. On success e.Result
            // stays null; on a validation failure or exception it holds a message and
            // AnalyzeCancel is set to true.
            string strMethodName = "backgroundWorker_Analyze_DoWork()";
            m_Log.LogRoutineIn(strMethodName);

            try
            {
                // Both paths are trimmed, so leading or trailing spaces in the settings do not
                // affect the existence checks.
                string strInputDirectory = m_strInputDirectory.Trim();
                string strOutputDirectory = m_strBuildDirectory.Trim();
                if (!string.IsNullOrEmpty(strInputDirectory))
                {
                    if (Directory.Exists(strInputDirectory))
                    {
                        if (!string.IsNullOrEmpty(strOutputDirectory))
                        {
                            if (Directory.Exists(strOutputDirectory))
                            {
                                m_Log.LogStatus(string.Format("Analyzing directory: [{0:s}]", strInputDirectory));

                                // The search is recursive, so CVA files in nested folders are
                                // analyzed too, in the order Directory.GetFiles returns them.
                                string[] cvafiles = Directory.GetFiles(strInputDirectory, "*.cva", SearchOption.AllDirectories);
                                // Finding no CVA file is reported as a failure below, not as an
                                // empty result.
                                if (cvafiles.Length > 0)
                                {
                                    // Process each CVA file
                                    m_Log.LogStatus(string.Format("Number of CVA files found: [{0:d}]", cvafiles.Length));
                                    foreach (string cvaFilename in cvafiles)
                                    {
                                        // The flag is checked before each file, so a cancel takes
                                        // effect once the file in progress has been recorded.
                                        if (m_bAnalyzeCancel == false)
                                        {
                                            m_Log.LogStatus(string.Format("Analyzing [{0:s}]...", cvaFilename));
                                            // The CvaFile built from this path supplies the record
                                            // fields below and is passed on to the compliance
                                            // check.
                                            CvaFile cf = new CvaFile(m_Log, cvaFilename);

                                            BuildRecord record = new BuildRecord();

                                            // Name
                                            record.Name = cf.Key_SoftwareTitle_US;
                                            m_Log.LogStatus(string.Format("  Name: [{0:s}]", record.Name));

                                            // Version
                                            record.Version = cf.Key_General_Version;
                                            m_Log.LogStatus(string.Format("  Version: [{0:s}]", record.Version));

                                            // Category
                                            record.Category = cf.Key_General_Category;
                                            m_Log.LogStatus(string.Format("  Category: [{0:s}]", record.Category));

                                            // Type
                                            record.Type = cf.Key_General_Type;
                                            m_Log.LogStatus(string.Format("  Type: [{0:s}]", record.Type));

                                            // SoftPaqID
                                            record.SoftPaqID = Path.GetFileNameWithoutExtension(cvaFilename);
                                            m_Log.LogStatus(string.Format("  SoftPaqID: [{0:s}]", record.SoftPaqID));

                                            // CvaFilename
                                            record.CvaFilename = cvaFilename;

                                            // DPB compliant
                                            bool bIsCompliant = IsSoftPaqDpbCompliantFromCvaOrDpbFile(cf);
                                            // Compliance means GetDpbPathsFromCvaOrDpbFile
                                            // returned at least one path for OsBitness, so the
                                            // outcome depends on the bitness set before the run.
                                            record.DpbCompliant = (bIsCompliant == true) ? "Yes" : "No";
                                            m_Log.LogStatus(string.Format("  DPB Compliant: [{0:s}]", record.DpbCompliant));

                                            // The .inf search starts at the CVA file's folder and
                                            // is recursive: with a CVA at D:\in\p1\p1.cva, any
                                            // .inf in D:\in\p1 or below counts. A CVA sitting in
                                            // the input root therefore sees every .inf of the
                                            // whole tree.
                                            string[] arrayInfFiles = Directory.GetFiles(Path.GetDirectoryName(cvaFilename), "*.inf", SearchOption.AllDirectories);
                                            // A record is a candidate only when both tests pass;
                                            // compliant packages without .inf files land in the
                                            // rejected list too.
                                            if ((bIsCompliant == true) && (arrayInfFiles.Length > 0))
                                            {
                                                m_listCandidateSoftPaqs.Add(record);
                                            }
                                            else
                                            {
                                                m_listRejectedSoftPaqs.Add(record);
                                            }
                                            // The percent argument is always 0; the event only
                                            // signals that one more record was added to a list.
                                            backgroundWorker_Analyze.ReportProgress(0);
                                        }
                                        else
                                        {
                                            // A cancel keeps the records analyzed so far and
                                            // leaves e.Result unset.
                                            m_Log.LogWarning(string.Format("User cancellation detected"));
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // An empty input tree counts as a failure: the message goes to
                                    // e.Result and the cancel flag is raised.
                                    e.Result = string.Format("No CVA files found in directory [{0:s}]", strInputDirectory);
                                    m_bAnalyzeCancel = true;
                                }
                            }
                            else
                            {
                                e.Result = string.Format("Output directory [{0:s}] does not exists", strOutputDirectory);
                                m_bAnalyzeCancel = true;
                            }
                        }
                        else
                        {
                            e.Result = string.Format("Invalid output directory");
                            m_bAnalyzeCancel = true;
                        }
                    }
                    else
                    {
                        e.Result = string.Format("Input directory [{0:s}] does not exists", strInputDirectory);
                        m_bAnalyzeCancel = true;
                    }
                }
                else
                {
                    e.Result = string.Format("Invalid input directory");
                    m_bAnalyzeCancel = true;
                }
            }
            catch (Exception ex)
            {
                e.Result = ex.Message;
                m_bAnalyzeCancel = true;
            }

            m_Log.LogRoutineOut(strMethodName);
        }

        /// <summary>
        /// backgroundWorker_Build_DoWork method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">includes array of candidate cva filenames</param>
        private void backgroundWorker_Build_DoWork(object sender, DoWorkEventArgs e)
        {
            // Build stage. It checks the input and build directories, deletes Level2 with its
            // contents, creates Level1 and Level2, then for each CVA and each of its DPB paths
            // resolves a source folder, creates the target path under Level2, copies the tree and
            // places the CVA and its .dpb file at the package root. Each path ends in
            // LogBuildStatus or LogBuildError; e.Result stays null only when no step failed and
            // the run was not cancelled.
            string strMethodName = "backgroundWorker_Build_DoWork()";
            m_Log.LogRoutineIn(strMethodName);

            e.Result = null;
            bool bLevel2Created = false;
            try
            {
                // All four settings are trimmed before use; Level1 and Level2 are checked only
                // through MakeDirectory's result.
                string strInputDirectory = m_strInputDirectory.Trim();
                string strBuildDirectory = m_strBuildDirectory.Trim();
                string strLevel1 = m_strLevel1.Trim();
                string strLevel2 = m_strLevel2.Trim();

                if (!string.IsNullOrEmpty(strInputDirectory))
                {
                    if (Directory.Exists(strInputDirectory))
                    {
                        if (!string.IsNullOrEmpty(strBuildDirectory))
                        {
                            if (Directory.Exists(strBuildDirectory))
                            {
                                m_Log.LogStatus(string.Format("Building Driver Pack on directory: [{0:s}]", strBuildDirectory));

                                // Clear level2
                                if (Directory.Exists(strLevel2))
                                {
                                    // Level2 is removed entirely, files and reports from earlier
                                    // builds included, and is recreated further down.
                                    ClearDirectory(strLevel2);
                                    bLevel2Created = true;
                                }
                                else
                                {
                                    bLevel2Created = true;
                                }

                                if (bLevel2Created == true)
                                {
                                    // Process each SoftPaq
                                    if (MakeDirectory(strLevel1))
                                    {
                                        m_Log.LogStatus(string.Format("Level 1 directory [{0:s}] created successfully.", strLevel1));

                                        // MakeDirectory also succeeds for an existing folder;
                                        // Level2 was deleted above, so here it is created afresh.
                                        if (MakeDirectory(strLevel2))
                                        {
                                            m_Log.LogStatus(string.Format("Level 2 directory [{0:s}] created successfully.", strLevel2));

                                            // A wrong argument type throws InvalidCastException
                                            // and a null argument throws on Length; both reach the
                                            // outer catch, which puts the message in e.Result.
                                            string[] cvaFiles = (string[])e.Argument;
                                            if (cvaFiles.Length > 0)
                                            {
                                                m_Log.LogStatus(string.Format("Number of DPB-Compliant SoftPaqs to be processed: [{0:d}]", cvaFiles.Length));

                                                // Counts distinct CVA entries handled so far;
                                                // LogBuildStatus and LogBuildError raise it only for
                                                // a CVA path not yet recorded in either list, so a
                                                // package whose three directories all copy adds one,
                                                // not three.
                                                int iNumberSoftPaqsProcessed = 0;
                                                foreach (string cvaFile in cvaFiles)
                                                {
                                                    // Checked once per CVA file; CopyDirectory polls the
                                                    // same flag, so a cancel can also cut a directory
                                                    // copy short.
                                                    if (m_bBuildCancel == false)
                                                    {
                                                        // The CVA is read again here, so DPB paths are
                                                        // computed for the current OsBitness rather than
                                                        // taken from the analyze results.
                                                        CvaFile cf = new CvaFile(m_Log, cvaFile);
                                                        m_Log.LogStatus(string.Format("Processing [{0:s}]...", cvaFile));
                                                        string strSourceSoftPaqDirectory = Path.GetDirectoryName(cvaFile);

                                                        // Directories
                                                        string strDpbSourceDirectory;
                                                        // Paths come from the sibling .dpb file when it
                                                        // exists and yields a non-null array, otherwise from
                                                        // the CVA itself.
                                                        string[] arrayCvaDpbDirectories = GetDpbPathsFromCvaOrDpbFile(cf);
                                                        if ((arrayCvaDpbDirectories != null) && 
                                                            (arrayCvaDpbDirectories.Length > 0))
                                                        {
                                                            // Process each DPB directory
                                                            foreach (string strDpbDirectory in arrayCvaDpbDirectories)
                                                            {
                                                                // Resolves the DPB path against the package folder,
                                                                // trying the folder itself and its src subfolder.
                                                                if (CalculateSourceDirectory(strSourceSoftPaqDirectory, cf, strDpbDirectory, out strDpbSourceDirectory))
                                                                {
                                                                    m_Log.LogStatus(string.Format("Source Directory [{0:s}]...", strDpbSourceDirectory));

                                                                    string strTargetRootDirectory;
                                                                    string strTargetDirectory;
                                                                    // The target is Level2\category\vendor\ID\DPB path;
                                                                    // strTargetRootDirectory receives the
                                                                    // Level2\category\vendor\ID part, where the CVA and
                                                                    // .dpb copies go.
                                                                    if (CalculateTargetDirectory(strLevel2, cf, strDpbDirectory, out strTargetRootDirectory, out strTargetDirectory))
                                                                    {
                                                                        m_Log.LogStatus(string.Format("Target Directory [{0:s}]...", strTargetDirectory));

                                                                        // Copies only files that pass the Extensions filter;
                                                                        // an existing target file makes this fail because
                                                                        // File.Copy does not overwrite.
                                                                        if (CopyDirectory(strDpbSourceDirectory, strTargetDirectory))
                                                                        {
                                                                            string strTargetFilename;
                                                                            // A CVA copy already present at the root counts as
                                                                            // success, so several DPB directories of one package
                                                                            // share one copy.
                                                                            if (CopyFileToDirectoryIfNecessary(cvaFile, strTargetRootDirectory, out strTargetFilename))
                                                                            {
                                                                                // The .dpb file is optional:
                                                                                // CopyFileToDirectoryIfNecessary returns true with a
                                                                                // warning when it does not exist.
                                                                                string dpbFilename = Path.ChangeExtension(cvaFile, ".dpb");
                                                                                string strDpbTargetFilename;
                                                                                if (CopyFileToDirectoryIfNecessary(dpbFilename, strTargetRootDirectory, out strDpbTargetFilename))
                                                                                {
                                                                                    // The success record carries strTargetFilename, the
                                                                                    // CVA's path in the target tree, rather than the
                                                                                    // source path.
                                                                                    LogBuildStatus(string.Format("Directory [{0:s}] copied successfully.", strTargetDirectory), strTargetFilename, strTargetDirectory, ref iNumberSoftPaqsProcessed, cvaFiles.Length);
                                                                                }
                                                                                else
                                                                                {
                                                                                    LogBuildError(string.Format("DPB file [{0:s}] was not copied successfully.", dpbFilename), strTargetFilename, strTargetDirectory, ref iNumberSoftPaqsProcessed, cvaFiles.Length, ref e);
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                LogBuildError(string.Format("CVA file [{0:s}] was not copied successfully.", cvaFile), strTargetFilename, strTargetDirectory, ref iNumberSoftPaqsProcessed, cvaFiles.Length, ref e);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            LogBuildError(string.Format("Copying to directory [{0:s}] failed.", strTargetDirectory), cvaFile, strTargetDirectory, ref iNumberSoftPaqsProcessed, cvaFiles.Length, ref e);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        LogBuildError(string.Format("Building directory structure failed for directory [{0:s}]", strTargetDirectory), cvaFile, strTargetDirectory, ref iNumberSoftPaqsProcessed, cvaFiles.Length, ref e);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // strDpbSourceDirectory holds the last path
                                                                    // CalculateSourceDirectory tried, so the message
                                                                    // shows where the files were expected.
                                                                    LogBuildError(string.Format("Could not find a valid DPB directory [{0:s}].", strDpbSourceDirectory), cvaFile, "", ref iNumberSoftPaqsProcessed, cvaFiles.Length, ref e);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A package without DPB paths for the bitness gets
                                                            // one failure record with no target folder.
                                                            LogBuildError(string.Format("Could not find a valid DPB directory for SoftPaq [{0:s}].", cvaFile), cvaFile, "", ref iNumberSoftPaqsProcessed, cvaFiles.Length, ref e);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A cancel overwrites any earlier failure message in
                                                        // e.Result and keeps the records and copied files
                                                        // that exist so far.
                                                        string strError = string.Format("User cancellation detected.");
                                                        m_Log.LogWarning(strError);
                                                        e.Result = strError;
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // An empty argument array is treated as a failure
                                                // rather than as an empty pack.
                                                e.Result = string.Format("No DPB-Compliant SoftPaqs found in directory [{0:s}]", strInputDirectory);
                                                m_bBuildCancel = true;
                                            }
                                        }
                                        else
                                        {
                                            e.Result = string.Format("Unable to create directory [{0:s}]", strLevel2);
                                            m_bBuildCancel = true;
                                        }
                                    }
                                    else
                                    {
                                        e.Result = string.Format("Unable to create directory [{0:s}]", strLevel1);
                                        m_bBuildCancel = true;
                                    }
                                }
                                else
                                {
                                    string strError = string.Format("User cancellation detected.");
                                    m_Log.LogWarning(strError);
                                    e.Result = strError;
                                }
                            }
                            else
                            {
                                e.Result = string.Format("Output directory [{0:s}] does not exists.", strBuildDirectory);
                                m_bBuildCancel = true;
                            }
                        }
                        else
                        {
                            e.Result = string.Format("Invalid output directory.");
                            m_bBuildCancel = true;
                        }
                    }
                    else
                    {
                        e.Result = string.Format("Input directory [{0:s}] does not exists.", strInputDirectory);
                        m_bBuildCancel = true;
                    }
                }
                else
                {
                    e.Result = string.Format("Invalid input directory.");
                    m_bBuildCancel = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception escaping the steps above ends the build with its message in
                // e.Result and raises the build cancel flag.
                e.Result = ex.Message;
                m_bBuildCancel = true;
            }

            m_Log.LogRoutineOut(strMethodName);
        }

        /// <summary>
        /// ZipWork method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_Compress_DoWork(object sender, DoWorkEventArgs e)
        {
            // Compress stage: element 0 of the argument is the zip file path and element 1 the
            // folder to pack. Every file under that folder, at any depth, is stored with maximum
            // compression under a name relative to it, with progress reported after each file.
            // e.Result is the array of zip path, folder and an empty status, or a cancel message
            // as status; after an exception inside the try it stays null.
            string strMethodName = "backgroundWorker_Compress_DoWork()";
            e.Result = null;

            // These casts and indexes run before the try, so a wrong or short argument throws out
            // of DoWork, and BackgroundWorker hands that exception to RunWorkerCompleted as Error.
            string[] arguments = (string[])e.Argument;
            string strNewZipFile = arguments[0];
            string strBuildPath = arguments[1];
            string[] arrayStatus = new string[] { strNewZipFile, strBuildPath, "" };
            ZipOutputStream zipStream = null;

            m_Log.LogRoutineIn(strMethodName);
            try
            {
                m_Log.LogStatus(string.Format("Start adding files to zip [{0:s}]", strNewZipFile));

                // Make sure the zip file directory exists
                string strDirectory = System.IO.Path.GetDirectoryName(strNewZipFile);
                // Creates the zip's folder and its parents when needed; a bare file name gives an
                // empty folder name, which MakeDirectory logs as an exception, and File.Create
                // then uses the current directory.
                MakeDirectory(strDirectory);

                // File.Create replaces an existing zip at the same path.
                zipStream = new ZipOutputStream(File.Create(strNewZipFile));

                // Level 9 is the strongest deflate setting, trading speed for size.
                zipStream.SetLevel(9);

                // A null password means entries are written unencrypted.
                zipStream.Password = null;

                // Entry names are made by cutting this many characters off each full path: with
                // folder C:\b\L2 and file C:\b\L2\network\x.inf the cut leaves \network\x.inf,
                // which ZipEntry.CleanName turns into network/x.inf.
                int iBuildPathLength = strBuildPath.Length;

                // GetFiles with * and AllDirectories lists every file, hidden ones included; empty
                // folders get no entry.
                string[] arrayFilenames = Directory.GetFiles(strBuildPath, "*", SearchOption.AllDirectories);

                int iNumberFilesCompressed = 0;

                foreach (string file in arrayFilenames)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    string strEntryName = ZipEntry.CleanName(file.Substring(iBuildPathLength));

                    m_Log.LogStatus(String.Format("Adding [{0:s}] to zipfile...", strEntryName));

                    ZipEntry zipEntry = new ZipEntry(strEntryName);
                    // The entry keeps the file's last write time, and its size is set in advance
                    // from the file length.
                    zipEntry.DateTime = fileInfo.LastWriteTime;
                    zipEntry.Size = fileInfo.Length;
                    // PutNextEntry starts the entry; the data copied next is compressed into it
                    // until CloseEntry.
                    zipStream.PutNextEntry(zipEntry);
                    // StreamUtils.Copy moves the file through this 4096-byte buffer instead of
                    // loading it whole.
                    byte[] buffer = new byte[4096];
                    using (FileStream fs = File.OpenRead(file))
                    {
                        StreamUtils.Copy(fs, zipStream, buffer);
                    }
                    // Tidy up
                    zipStream.CloseEntry();
                    buffer = null;

                    // Report % completion
                    iNumberFilesCompressed += 1;
                    // Progress carries the count done and the total, for example 3 and 120; the
                    // percent argument is always 0.
                    object[] arg = { iNumberFilesCompressed, arrayFilenames.Length };
                    backgroundWorker_Compress.ReportProgress(0, arg);
                    
                    // Cancel is checked after a file is added, so the zip ends on a complete entry
                    // and Close below still writes its central directory.
                    if (m_bCompressCancel == true)
                    {
                        break;
                    }
                }

                // With IsStreamOwner set, Close also closes the FileStream created by File.Create.
                zipStream.IsStreamOwner = true;
                zipStream.Close();

                if (m_bCompressCancel == false)
                {
                    e.Result = arrayStatus;
                }
                else
                {
                    // A cancelled run still returns the paths, with the message as element 2; the
                    // partial zip stays on disk.
                    arrayStatus[2] = "Compression cancelled by user";
                    e.Result = arrayStatus;
                }
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }
            finally
            {
                // Closes the zip when an exception skipped the Close above; on the normal path
                // this is a second Close of the same stream.
                if (zipStream != null)
                {
                    zipStream.Close();
                    m_Log.LogStatus(string.Format("End adding files to zip [{0:s}]", strNewZipFile));
                }
            }

            m_Log.LogRoutineOut(strMethodName);
        }

        /// <summary>
        /// Determines if SoftPaq is DPB-Complaint from CVA or DPB file
        /// </summary>
        /// <param name="cf"></param>
        /// <returns></returns>
        public bool IsSoftPaqDpbCompliantFromCvaOrDpbFile(CvaFile cf)
        {
            // True when GetDpbPathsFromCvaOrDpbFile returns at least one path for the current
            // OsBitness; a null or empty result, or an exception, gives false.
            string strMethodName = "IsSoftPaqDpbCompliantFromCvaOrDpbFile()";
            m_Log.LogRoutineIn(strMethodName);

            bool bResult = false;
            try
            {
                string[] arrayDpbDirectories = GetDpbPathsFromCvaOrDpbFile(cf);
                if ((arrayDpbDirectories != null) && 
                    (arrayDpbDirectories.Length > 0))
                {
                    m_Log.LogStatus(string.Format("SoftPaq [{0:s}] DPB-compliant", cf.Key_SoftwareTitle_US));
                    bResult = true;
                }
                else
                {
                    m_Log.LogStatus(string.Format("SoftPaq [{0:s}] is NOT DPB-compliant", cf.Key_SoftwareTitle_US));
                }
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
            return bResult;
        }

        /// <summary>
        /// Gets DPB paths from CVA or DPB file
        /// </summary>
        /// <param name="cf"></param>
        /// <returns></returns>
        private string[] GetDpbPathsFromCvaOrDpbFile(CvaFile cf)
        {
            // Reads DPB paths from the CVA first, then from the sibling file with the same name
            // and extension .dpb, which is read as another CvaFile. For D:\in\p1\p1.cva the file
            // D:\in\p1\p1.dpb, if present, decides the result; a missing .dpb only logs a warning
            // and the CVA result stands.
            string strMethodName = "GetDpbPathsFromCvaOrDpbFile()";
            m_Log.LogRoutineIn(strMethodName);

            string[] arrayDpbDirectories = null;
            try
            {
                arrayDpbDirectories = GetDpbPaths(cf);
                if ((arrayDpbDirectories != null) && 
                    (arrayDpbDirectories.Length > 0))
                {
                    m_Log.LogStatus(string.Format("DPB Paths were found in CVA file [{0:s}]", cf.Filename));
                }

                // Path.ChangeExtension swaps only the last extension, so p1.cva becomes p1.dpb in
                // the same folder.
                string dpbFilename = Path.ChangeExtension(cf.Filename, ".dpb");
                if (!string.IsNullOrEmpty(dpbFilename))
                {
                    if (File.Exists(dpbFilename))
                    {
                        CvaFile dpbFile = new CvaFile(m_Log, dpbFilename);
                        // The .dpb file goes through the same key lookup, including the bitness
                        // and its fallbacks, as the CVA.
                        string[] arrayDpbFileDirectories = GetDpbPaths(dpbFile);
                        // Only a null result is ignored; an empty array from the .dpb still
                        // replaces paths found in the CVA.
                        if (arrayDpbFileDirectories != null)
                        {
                            arrayDpbDirectories = arrayDpbFileDirectories;
                        }
                        if ((arrayDpbFileDirectories != null) && 
                            (arrayDpbFileDirectories.Length > 0))
                        {
                            m_Log.LogStatus(string.Format("DPB Paths were found in DPB file [{0:s}]", dpbFile.Filename));
                        }
                    }
                    else
                    {
                        m_Log.LogWarning(string.Format("DPB info file [{0:s}] does not exist", dpbFilename));
                    }
                }
                else
                {
                    m_Log.LogWarning(string.Format("Invalid DPB info file. This is an unexpected error."));
                }
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
            return arrayDpbDirectories;
        }

        /// <summary>
        /// Get the DPB paths
        /// </summary>
        /// <param name="cf">cva file object</param>
        /// <returns>list of DPB paths</returns>
        public string[] GetDpbPaths(CvaFile cf)
        {
            // Returns null when the file is not flagged DPB compliant; otherwise asks the CvaFile
            // for the paths stored under OsBitness followed by _INFPATH, such as w764_INFPATH.
            // When that yields nothing and OsBitness begins with WT32 or WT64 in any letter case,
            // the upper-case key WT32_INFPATH or WT64_INFPATH is asked as well.
            string strMethodName = "GetDpbPaths()";
            m_Log.LogRoutineIn(strMethodName);

            string[] arrayPaths = null;
            try
            {
                if (cf.Key_Private_DPBCompliant == true)
                {
                    m_Log.LogStatus(string.Format(""));

                    // Paths for the selected OS-Bitness
                    arrayPaths = cf.GetDpbPaths(m_strOsBitness + "_INFPATH");

                    // Fall back to generic 32-bit paths
                    if ((arrayPaths.Length == 0) && m_strOsBitness.ToUpper().StartsWith("WT32"))
                    {
                        // Upper-case key tried only after the bitness-specific one came back
                        // empty.
                        arrayPaths = cf.GetDpbPaths("WT32_INFPATH");
                    }

                    // Fall back to generic 64-bit paths
                    if ((arrayPaths.Length == 0) && m_strOsBitness.ToUpper().StartsWith("WT64"))
                    {
                        arrayPaths = cf.GetDpbPaths("WT64_INFPATH");
                    }

                    // Determine result
                    string strTitle = !string.IsNullOrEmpty(cf.Key_SoftwareTitle_US) ? cf.Key_SoftwareTitle_US : cf.Filename;
                    // The log names the package by its title, or by its file name when the title
                    // is empty.
                    if (arrayPaths.Length > 0)
                    {
                        m_Log.LogStatus(string.Format("SoftPaq [{0:s}] paths for OS-Bitness [{1:s}] found", strTitle, m_strOsBitness));
                    }
                    else
                    {
                        m_Log.LogWarning(string.Format("SoftPaq [{0:s}] has no OS-Bitness paths for [{1:s}]", strTitle, m_strOsBitness));
                    }
                }
                else
                {
                    m_Log.LogWarning(string.Format("File [{0:s}] does not contain DPB information", cf.Filename));
                }
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
            return arrayPaths;
        }

        /// <summary>
        /// CopyDirectory method
        /// </summary>
        /// <param name="strSourceDirectory">source directory</param>
        /// <param name="strTargetDirectory">target directory</param>
        /// <returns>true if successful, false otherwise</returns>
        private bool CopyDirectory(string strSourceDirectory, string strTargetDirectory)
        {
            // Recursively copies a source tree into a target tree: it creates the target if
            // missing, recurses into each subfolder first and then copies the files that pass the
            // extension filter. The first failing subfolder or file stops the copy and yields
            // false; a cancel stops the loops without changing the result computed so far.
            string strMethodName = "CopyDirectory()";
            m_Log.LogRoutineIn(strMethodName);

            // Starts true and turns false on the first failure.
            bool bResult = true;
            try
            {
                // Warning if path too long
                if (strSourceDirectory.Length > 240)
                {
                    // Long paths only produce a warning; copying goes ahead.
                    m_Log.LogWarning(string.Format("Length of directory [{0:s}] is over 240 characters long.", strSourceDirectory));
                }
                if (strTargetDirectory.Length > 240)
                {
                    m_Log.LogWarning(string.Format("Length of directory [{0:s}] is over 240 characters long.", strTargetDirectory));
                }

                // Create target directory
                if (Directory.Exists(strTargetDirectory) == false)
                {
                    if (MakeDirectory(strTargetDirectory))
                    {
                        if (Directory.Exists(strTargetDirectory))
                        {
                            m_Log.LogStatus(string.Format("Successfully created relative directory [{0:s}]", strTargetDirectory));
                        }
                        else
                        {
                            return bResult;
                        }
                    }
                }

                // Copy each subdirectory recursively
                foreach (string strOldSourceDirectory in Directory.GetDirectories(strSourceDirectory, "*.*", SearchOption.TopDirectoryOnly))
                {
                    // Checked per subfolder; each recursive call polls the same flag.
                    if (m_bBuildCancel)
                    {
                        break;
                    }

                    // Path.GetFileName on a folder path returns its last segment, so C:\s\x64 maps
                    // to the x64 folder inside the target.
                    string oldDirectoryName = Path.GetFileName(strOldSourceDirectory);
                    string newTargetDirectory = Path.Combine(strTargetDirectory, oldDirectoryName);

                    try
                    {
                        // The recursion uses the same filter and flag; a false from a child stops
                        // the loop over the remaining siblings.
                        if (CopyDirectory(strOldSourceDirectory, newTargetDirectory))
                        {
                            m_Log.LogStatus(string.Format("Source Directory [{0:s}] copied successfully to Target Directory [{1:s}]", strOldSourceDirectory, newTargetDirectory));
                        }
                        else
                        {
                            m_Log.LogError(string.Format("Error copying Source Directory [{0:s}] to Target Directory [{1:s}]", strOldSourceDirectory, newTargetDirectory));
                            bResult = false;
                            break;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
                        bResult = false;
                        break;
                    }
                }

                // Copy each file into relative target directory
                if (bResult == true)
                {
                    // Files are copied only when every subfolder succeeded.
                    foreach (string strSourceFile in Directory.GetFiles(strSourceDirectory, "*.*", SearchOption.TopDirectoryOnly))
                    {
                        if (m_bBuildCancel)
                        {
                            break;
                        }

                        // Filtered-out files are skipped with a warning and do not change the
                        // result.
                        if (FileExtensionsIsInList(strSourceFile) == false)
                        {
                            m_Log.LogWarning(string.Format("Source File [{0:s}] not copied because extension is not in list.", strSourceFile));
                        }
                        else
                        {
                            string oldFileName = Path.GetFileName(strSourceFile);
                            string strTargetFile = Path.Combine(strTargetDirectory, oldFileName);

                            try
                            {
                                // File.Copy without overwrite throws when the target exists, so
                                // copying onto files left by an earlier DPB path of the same
                                // package returns false.
                                File.Copy(strSourceFile, strTargetFile);
                                m_Log.LogStatus(string.Format("Source File [{0:s}] copied successfully to Target File [{1:s}].", strSourceFile, strTargetFile));
                            }
                            catch (System.Exception ex)
                            {
                                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
                                bResult = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // This branch runs when a subfolder copy failed above; the files of this
                    // folder are then not copied.
                    m_Log.LogError(string.Format("Target Directory [{0:s}] already exists. This is an unexpected error.", strTargetDirectory));
                }
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
                bResult = false;
            }

            m_Log.LogRoutineOut(strMethodName);
            return bResult;
        }

        /// <summary>
        /// FileExtensionsIsInList
        /// </summary>
        /// <param name="strFilename"></param>
        /// <returns></returns>
        private bool FileExtensionsIsInList(string strFilename)
        {
            // Decides whether a file passes the Extensions filter. With filter inf and sys,
            // driver.SYS gives .SYS, lowered to .sys, and without the dot sys, which matches. A
            // file with no extension gives an empty string, Substring(1) throws and the catch
            // leaves false, so such a file is skipped unless the filter is * or empty.
            string strMethodName = "FileExtensionsIsInList()";
            m_Log.LogRoutineIn(strMethodName);

            bool bResult = false;
            try
            {
                // Determine if an extension was found
                if (m_arrayExtensions.Length > 0)
                {
                    // Only the first element is tested for *.
                    if (m_arrayExtensions[0] != "*")
                    {
                        // Get extension
                        string extension = Path.GetExtension(strFilename).ToLower();
                        // Substring(1) drops the leading dot; GetExtension keeps only the last
                        // extension, so a.tar.cab gives cab.
                        extension = extension.Substring(1);

                        // See if extension is found in the list
                        foreach (string strExtension in m_arrayExtensions)
                        {
                            // Filter entries are lowercased too, so the comparison ignores case on
                            // both sides.
                            if (strExtension.ToLower() == extension)
                            {
                                bResult = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Assumpt all extensions are in list
                        bResult = true;
                    }
                }
                else
                {
                    bResult = true;
                }
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
            return bResult;
        }

        /// <summary>
        /// MakeDirectory method
        /// </summary>
        /// <param name="strDirectory">directory to create</param>
        /// <returns>true if successful create, false otherwise</returns>
        private bool MakeDirectory(string strDirectory)
        {
            // Directory.CreateDirectory creates missing parents and returns an existing folder
            // without error, so this is true for both new and existing folders; an empty or
            // invalid path throws, which is logged and gives false.
            string strMethodName = "MakeDirectory()";
            m_Log.LogRoutineIn(strMethodName);

            bool bResult = false;
            try
            {
                if (Directory.CreateDirectory(strDirectory).Exists == true)
                {
                    m_Log.LogStatus(string.Format("Directory [{0:s}] created successfully.", strDirectory));
                    bResult = true;
                }
                else
                {
                    m_Log.LogError(string.Format("Could not create directory [{0:s}]", strDirectory));
                }
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
            return bResult;
        }

        /// <summary>
        /// method ClearDirectory
        /// </summary>
        /// <param name="strDirectory">directory to clear</param>
        /// <returns>true if successful, false otherwise</returns>
        private bool ClearDirectory(string strDirectory)
        {
            // Deletes a folder and everything in it: contents first through
            // DeleteAllSubDirectoriesInThisDirectory, then the emptied folder with the
            // non-recursive Directory.Delete. True only when the folder no longer exists
            // afterwards; a missing folder logs an error and gives false.
            string strMethodName = "ClearDirectory()";
            m_Log.LogRoutineIn(strMethodName);

            bool bResult = false;
            try
            {
                if (Directory.Exists(strDirectory))
                {
                    // Delete directories and files
                    DeleteAllSubDirectoriesInThisDirectory(strDirectory);

                    // Delete directory
                    Directory.Delete(strDirectory);

                    if (!Directory.Exists(strDirectory))
                    {
                        bResult = true;
                    }
                }
                else
                {
                    m_Log.LogError(string.Format("Directory [{0:s}] does not exist", strDirectory));
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
            return bResult;
        }

        /// <summary>
        /// method DeleteAllSubDirectoriesInThisDirectory
        /// </summary>
        /// <param name="strDirectory"></param>
        /// <returns></returns>
        private bool DeleteAllSubDirectoriesInThisDirectory(string strDirectory)
        {
            // Depth-first removal of everything below a folder while keeping the folder itself.
            // Each child is first emptied by recursion, then its attributes are reset and it is
            // deleted, which the non-recursive Directory.Delete allows only because the child is
            // empty by then; the files of the current folder go last. The first exception ends the
            // whole method with false and leaves the rest in place.
            string strMethodName = "DeleteAllSubDirectoriesInThisDirectory()";
            m_Log.LogRoutineIn(strMethodName);

            bool bResult = false;
            try
            {
                if (Directory.Exists(strDirectory))
                {
                    m_Log.LogStatus(string.Format("Deleting all subdirectories in [{0:s}]", strDirectory));
                    // GetDirectories without a pattern lists only direct children; deeper levels
                    // are handled by the recursive call.
                    foreach (string d in Directory.GetDirectories(strDirectory))
                    {
                        DeleteAllSubDirectoriesInThisDirectory(d);
                        // Setting the attributes to Directory alone clears ReadOnly and similar
                        // flags left on the child before it is deleted.
                        System.IO.File.SetAttributes(d, System.IO.FileAttributes.Directory);
                        Directory.Delete(d);
                        m_Log.LogStatus(string.Format("Directory [{0:s}] deleted successfully", d));
                    }

                    // Now delete all files in this directory
                    if (DeleteAllFilesInThisDirectory(strDirectory) == true)
                    {
                        bResult = true;
                    }
                }
                else
                {
                    m_Log.LogError(string.Format("Directory [{0:s}] does not exist", strDirectory));
                }
            }
            catch (FileNotFoundException ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }
            catch (DirectoryNotFoundException ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
            return bResult;
        }

        /// <summary>
        /// method DeleteAllFilesInThisDirectory
        /// </summary>
        /// <param name="strDirectory"></param>
        /// <returns></returns>
        private bool DeleteAllFilesInThisDirectory(string strDirectory)
        {
            // Deletes the files directly in a folder, not in its subfolders. Each file's
            // attributes are set to Normal first because File.Delete refuses read-only files. True
            // only when every file was deleted; a missing folder gives false without a log entry.
            string strMethodName = "DeleteAllFilesInThisDirectory()";
            m_Log.LogRoutineIn(strMethodName);

            bool bResult = false;
            try
            {
                if (Directory.Exists(strDirectory))
                {
                    m_Log.LogStatus(string.Format("Deleting all files in [{0:s}]", strDirectory));
                    // The pattern *.* matches files with or without an extension, so every file in
                    // the folder is deleted.
                    foreach (string f in Directory.GetFiles(strDirectory, "*.*"))
                    {
                        File.SetAttributes(f, System.IO.FileAttributes.Normal);
                        File.Delete(f);
                        m_Log.LogStatus(string.Format("File [{0:s}] deleted successfully", f));
                    }
                    bResult = true;
                }
            }
            catch (FileNotFoundException ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }
            catch (DirectoryNotFoundException ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
            return bResult;
        }

        /// <summary>
        /// Given a string, replace an old value with new value
        /// </summary>
        /// <param name="str">input string</param>
        /// <param name="oldValue">replace this value</param>
        /// <param name="newValue">replace with this value</param>
        /// <param name="comparison">string comparison criteria</param>
        /// <returns></returns>
        public static string ReplaceString(string str, string oldValue, string newValue, StringComparison comparison)
        {
            // Replaces every occurrence of oldValue using the given comparison. Example: removing
            // \src from C:\p\SRC\x64 while ignoring case finds index 4, appends C:\p, resumes the
            // search at index 8, finds nothing more and appends \x64, giving C:\p\x64.
            StringBuilder sb = new StringBuilder();

            int previousIndex = 0;
            int index = str.IndexOf(oldValue, comparison);
            while (index != -1)
            {
                sb.Append(str.Substring(previousIndex, index - previousIndex));
                sb.Append(newValue);
                // The search resumes after the replaced text, so matches never overlap and
                // newValue is never searched again.
                index += oldValue.Length;

                previousIndex = index;
                index = str.IndexOf(oldValue, index, comparison);
            }
            // Appends the tail after the last match, or the whole string when there was none.
            sb.Append(str.Substring(previousIndex));

            return sb.ToString();
        }

        /// <summary>
        /// CalculateSourceDirectory method
        /// </summary>
        /// <param name="strSourceDirectory"></param>
        /// <param name="cf"></param>
        /// <param name="strDpbDirectory"></param>
        /// <param name="strNewSourceDirectory"></param>
        /// <returns></returns>
        private bool CalculateSourceDirectory(string strSourceDirectory, CvaFile cf, string strDpbDirectory, out string strNewSourceDirectory)
        {
            // Finds the folder holding a DPB path inside a package folder. It tries, in order,
            // package\DPB, the same with every \src removed, package\src\DPB and that with every
            // \src removed, and returns the first that exists. Package D:\in\p1 with DPB path
            // src\x64 tries D:\in\p1\src\x64 and then D:\in\p1\x64. When none exists the result is
            // false and strNewSourceDirectory holds the last path tried, which the caller prints.
            string strMethodName = "CalculateSourceDirectory()";
            m_Log.LogRoutineIn(strMethodName);

            bool bResult = false;
            strNewSourceDirectory = "";

            try
            {
                if (Directory.Exists(strSourceDirectory))
                {
                    m_Log.LogStatus(string.Format("Starting SoftPaq Root Directory [{0:s}]...", strSourceDirectory));

                    // Only process if we have a SoftPaq root directory
                    if (string.IsNullOrEmpty(strDpbDirectory) == false)
                    {
                        m_Log.LogStatus(string.Format("DPB Directory found: [{0:s}]", strDpbDirectory));
                        // Now process the subdirectories
                        string[] subDirList = { "", "src" };
                        foreach (string dir in subDirList)
                        {
                            // SourceSoftPaqRootDirectory\SRC\DPB directory
                            string strNewDirectory = Path.Combine(strSourceDirectory, dir);
                            strNewDirectory = Path.Combine(strNewDirectory, strDpbDirectory);
                            if (string.IsNullOrEmpty(strNewDirectory) == false)
                            {
                                // The first existing candidate wins and the loop stops.
                                if (Directory.Exists(strNewDirectory) == true)
                                {
                                    m_Log.LogStatus(string.Format("Calculated source directory [{0:s}] found.", strNewDirectory));
                                    strNewSourceDirectory = strNewDirectory;
                                    bResult = true;
                                    break;
                                }

                                // SourceSoftPaqRootDirectory\DPB Directory (src subdirectory removed)
                                // Check for common error, SoftPaq contains path that includes "src", which isn't correct.
                                // If file not found then retry without "src" in directory path
                                strNewDirectory = ReplaceString(strNewDirectory, "\\src", "", StringComparison.InvariantCultureIgnoreCase);
                                if (Directory.Exists(strNewDirectory) == true)
                                {
                                    m_Log.LogStatus(string.Format("Calculated source directory [{0:s}] found.", strNewDirectory));
                                    strNewSourceDirectory = strNewDirectory;
                                    bResult = true;
                                    break;
                                }
                                else
                                {
                                    m_Log.LogError(string.Format("Calculated source directory [{0:s}] does not exist.", strNewDirectory));
                                    // Keeps the last failed candidate so the caller's error
                                    // message can show it.
                                    strNewSourceDirectory = strNewDirectory;
                                }
                            }
                            else
                            {
                                m_Log.LogError(string.Format("Invalid calculated DPB directory. This is an unexpected error."));
                            }
                        }
                    }
                    else
                    {
                        m_Log.LogError(string.Format("No DPB directory found. This is an unexpected error."));
                    }
                }
                else
                {
                    m_Log.LogError(string.Format("Directory [{0:s}] does not exist", strSourceDirectory));
                }
            }
            catch (FileNotFoundException ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }
            catch (DirectoryNotFoundException ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
            return bResult;
        }

        /// <summary>
        /// CalculateTargetDirectory method
        /// </summary>
        /// <param name="strTargetDirectory"></param>
        /// <param name="cf"></param>
        /// <param name="strDpbDirectory"></param>
        /// <param name="strTargetRootDirectory"></param>
        /// <param name="strNewTargetDirectory"></param>
        /// <returns></returns>
        private bool CalculateTargetDirectory(string strTargetDirectory, CvaFile cf, string strDpbDirectory, out string strTargetRootDirectory, out string strNewTargetDirectory)
        {
            // Creates the target folder chain for one DPB path under Level2 and returns both the
            // package root and the full target. The chain is category, vendor, package ID and each
            // segment of the DPB path: category text Driver - Network, vendor Abcdefghijk, CVA
            // p1.cva and DPB path x64\drv give Level2\network\abcdefgh\p1\x64\drv with root
            // Level2\network\abcdefgh\p1. The result is true only when the final folder exists.
            string strMethodName = "CalculateTargetDirectory()";
            m_Log.LogRoutineIn(strMethodName);

            bool bResult = false;
            strTargetRootDirectory = "";
            strNewTargetDirectory = "";

            try
            {
                // Level2 must already exist; only the folders below it are created here.
                if (Directory.Exists(strTargetDirectory))
                {
                    // Category
                    string strCategory = GetCategoryDirectory(cf);
                    if (!string.IsNullOrEmpty(strCategory))
                    {
                        strCategory = ReplaceInvalidCharacters(strCategory);
                        string strTargetSoftPaqDirectory = Path.Combine(strTargetDirectory, strCategory);
                        // MakeDirectory returns true for an existing folder, so packages of the
                        // same category share it.
                        if (MakeDirectory(strTargetSoftPaqDirectory))
                        {
                            m_Log.LogStatus(string.Format("Directory [{0:s} created successfully", strTargetSoftPaqDirectory));

                            // Vendor name
                            string strVendorName = GetVendorName(cf);
                            if (!string.IsNullOrEmpty(strVendorName))
                            {
                                // Limit to first 8 characters
                                if (strVendorName.Length > constMaxVendorNameDirectory)
                                {
                                    strVendorName = strVendorName.Substring(0, constMaxVendorNameDirectory);
                                }
                                // Replace invalid directory characters
                                strVendorName = ReplaceInvalidCharacters(strVendorName).ToLower();

                                // Save result
                                strTargetSoftPaqDirectory = Path.Combine(strTargetSoftPaqDirectory, strVendorName);
                                // Creating the ID folder below would also create this folder as a
                                // parent.
                                MakeDirectory(strTargetSoftPaqDirectory);
                            }

                            // SoftPaq ID
                            string strSoftPaqID = GetSoftPaqID(cf);
                            // The ID is the CVA file name without extension, so p1.cva gives a
                            // folder named p1.
                            if (!string.IsNullOrEmpty(strSoftPaqID))
                            {
                                // Make SoftPaq ID directory
                                strTargetSoftPaqDirectory = Path.Combine(strTargetSoftPaqDirectory, strSoftPaqID);
                                if (MakeDirectory(strTargetSoftPaqDirectory))
                                {
                                    // Save result
                                    strTargetRootDirectory = strTargetSoftPaqDirectory;

                                    // Now process the DPB directory
                                    if (string.IsNullOrEmpty(strDpbDirectory) == false)
                                    {
                                        m_Log.LogStatus(string.Format("DPB Directory found: [{0:s}]", strDpbDirectory));

                                        // Now create subdirectory based on dpb path
                                        string[] arraySubDirs = strDpbDirectory.Split('\\');
                                        foreach (string f in arraySubDirs)
                                        {
                                            strTargetSoftPaqDirectory = Path.Combine(strTargetSoftPaqDirectory, f);
                                            if (!string.IsNullOrEmpty(strTargetSoftPaqDirectory))
                                            {
                                                if (MakeDirectory(strTargetSoftPaqDirectory) == false)
                                                {
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                m_Log.LogError(string.Format("Invalid directory found. This is an unexpected error."));
                                                break;
                                            }
                                        }
                                        
                                        // Checked on disk, since the loop above can stop early on
                                        // a failed MakeDirectory.
                                        if (Directory.Exists(strTargetSoftPaqDirectory))
                                        {
                                            m_Log.LogStatus(string.Format("Calculated target directory [{0:s}] created.", strTargetSoftPaqDirectory));
                                            // Save result
                                            strNewTargetDirectory = strTargetSoftPaqDirectory;
                                            bResult = true;
                                        }
                                        else
                                        {
                                            m_Log.LogError(string.Format("Directory [{0:s}] could not be created. This is an unexpected error.", strTargetSoftPaqDirectory));
                                        }
                                    }
                                    else
                                    {
                                        m_Log.LogError(string.Format("No DPB directory found. This is an unexpected error."));
                                    }
                                }
                                else
                                {
                                    m_Log.LogError(string.Format("Could not create directory [{0:s}]", strTargetSoftPaqDirectory));
                                }
                            }
                            else
                            {
                                m_Log.LogError(string.Format("Invalid SoftPaq ID directory calculated"));
                            }
                        }
                        else
                        {
                            m_Log.LogError(string.Format("Could not create directory [{0:s}]", strTargetSoftPaqDirectory));
                        }
                    }
                    else
                    {
                        m_Log.LogError(string.Format("Invalid category directory calculated"));
                    }
                }
                else
                {
                    m_Log.LogError(string.Format("Directory [{0:s}] does not exist", strTargetDirectory));
                }
            }
            catch (FileNotFoundException ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }
            catch (DirectoryNotFoundException ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
            return bResult;
        }

        /// <summary>
        /// CopyFileToDirectoryIfNecessary method
        /// </summary>
        /// <param name="strSourceFilename"></param>
        /// <param name="strTargetDirectory"></param>
        /// <param name="strTargetFilename"></param>
        /// <returns></returns>
        private bool CopyFileToDirectoryIfNecessary(string strSourceFilename, string strTargetDirectory, out string strTargetFilename)
        {
            // Copies a file into a folder under its own name unless a file of that name is already
            // there. True when the copy happened, when the target already existed or when the
            // source does not exist at all; false for an empty source name, a failed copy or an
            // exception. strTargetFilename is filled whenever the source exists, even if the copy
            // then fails.
            string strMethodName = "CopyFileToDirectoryIfNecessary()";
            m_Log.LogRoutineIn(strMethodName);

            bool bResult = false;
            strTargetFilename = "";

            try
            {
                if (!string.IsNullOrEmpty(strSourceFilename))
                {
                    if (File.Exists(strSourceFilename))
                    {
                        string strFilename = Path.GetFileName(strSourceFilename);
                        if (!string.IsNullOrEmpty(strFilename))
                        {
                            strTargetFilename = Path.Combine(strTargetDirectory, strFilename);
                            if (!string.IsNullOrEmpty(strTargetFilename))
                            {
                                // Copy file if it does not exist
                                if (!File.Exists(strTargetFilename))
                                {
                                    // The existence check right after the copy confirms the
                                    // result.
                                    File.Copy(strSourceFilename, strTargetFilename);
                                    if (File.Exists(strTargetFilename))
                                    {
                                        m_Log.LogStatus(string.Format("File [{0:s}] copied successfully to [{1:s}]", strSourceFilename, strTargetFilename));
                                        bResult = true;
                                    }
                                    else
                                    {
                                        m_Log.LogError(string.Format("Error copying file [{0:s}] to [{1:s}]", strSourceFilename, strTargetFilename));
                                    }
                                }
                                else
                                {
                                    // An existing target is not compared with the source; it is
                                    // kept and counted as success.
                                    m_Log.LogWarning(string.Format("Target file [{0:s}] already exists", strTargetFilename));
                                    bResult = true;
                                }
                            }
                            else
                            {
                                m_Log.LogError(string.Format("Invalid target filename calculated"));
                            }
                        }
                        else
                        {
                            m_Log.LogError(string.Format("Invalid filename calculated from source filename [{0:s}]", strSourceFilename));
                        }
                    }
                    else
                    {
                        m_Log.LogWarning(string.Format("Source filename [{0:s}] does not exist", strSourceFilename));
                        // Accepting a missing source is what makes the .dpb file optional during
                        // the build.
                        bResult = true;
                    }
                }
                else
                {
                    m_Log.LogError(string.Format("Invalid source filename "));
                }
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
            return bResult;
        }

        /// <summary>
        /// GetVendorName
        /// </summary>
        /// <param name="cf">cva file object</param>
        /// <returns>vendor name</returns>
        private string GetVendorName(CvaFile cf)
        {
            // Vendor from the CVA, or from the sibling .dpb file when the CVA's value is empty;
            // when both are empty or an exception occurs the result is Other.
            string strMethodName = "GetVendorName()";
            m_Log.LogRoutineIn(strMethodName);

            // Fallback name; CalculateTargetDirectory lowercases it to other.
            string strResult = "Other";
            try
            {
                string strVendorName = cf.Key_General_VendorName;
                if (string.IsNullOrEmpty(strVendorName))
                {
                    // The .dpb file is opened whether or not it exists; any exception from that is
                    // caught below and leaves Other.
                    string dpbFilename = Path.ChangeExtension(cf.Filename, ".dpb");
                    CvaFile dpbFile = new CvaFile(m_Log, dpbFilename);
                    strVendorName = dpbFile.Key_General_VendorName;
                }

                if (!string.IsNullOrEmpty(strVendorName))
                {
                    strResult = strVendorName;
                }
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
            return strResult;
        }

        /// <summary>
        /// method GetCategoryDirectory
        /// </summary>
        /// <param name="cf">cvafile object</param>
        /// <returns></returns>
        private string GetCategoryDirectory(CvaFile cf)
        {
            // Maps the CVA category text to one of the fixed category names by case-insensitive
            // substring search, first match in list order, else other; Driver - Graphics gives
            // graphics.
            string strMethodName = "GetCategoryDirectory()";
            m_Log.LogRoutineIn(strMethodName);

            string strResult = "";
            try
            {
                string strCategory = cf.Key_General_Category;
                // The default is set before the search, so a null category, whose ToLower throws
                // inside the loop, still leaves other.
                strResult = "other";

                foreach (string strDriverCategory in m_arrayCategories)
                {
                    if (strCategory.ToLower().Contains(strDriverCategory.ToLower()))
                    {
                        strResult = strDriverCategory.ToLower();
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
            return strResult;
        }

        /// <summary>
        /// method GetSoftPaqID
        /// </summary>
        /// <param name="cf">cva file object</param>
        /// <returns>SoftPaqID</returns>
        private string GetSoftPaqID(CvaFile cf)
        {
            // The ID is the CVA file name without folder and extension, so D:\in\p1\p1.cva gives
            // p1, the same value the analyze worker stores as SoftPaqID.
            string strMethodName = "GetSoftPaqID()";
            m_Log.LogRoutineIn(strMethodName);

            string strResult = "";
            try
            {
                strResult = Path.GetFileNameWithoutExtension(cf.Filename);
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
            return strResult;
        }

        /// <summary>
        /// LogBuildStatus method
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="strCvaFilename"></param>
        /// <param name="strTargetDirectory"></param>
        /// <param name="iNumberSoftPaqsProcessed"></param>
        /// <param name="iMax"></param>
        private void LogBuildStatus(string strMessage, string strCvaFilename, string strTargetDirectory, ref int iNumberSoftPaqsProcessed, int iMax)
        {
            // Records a successfully copied DPB directory and reports progress. The counter is
            // raised only when no record in either list has the same CvaFilename, so a package's
            // first record counts and later ones do not. The progress argument holds the processed
            // count, the number of CVA files and the number of records so far; in a run of two
            // CVAs where the first has three directories, after those it holds 1, 2 and 3.
            if ((m_listDirectoriesInDriverPack.Find(ptr => ptr.CvaFilename == strCvaFilename) == null) &&
                (m_listDirectoriesNotInDriverPack.Find(ptr => ptr.CvaFilename == strCvaFilename) == null))
            {
                iNumberSoftPaqsProcessed += 1;
            }
            DriverPackRecord record = new DriverPackRecord();
            record.CvaFilename = strCvaFilename;
            record.DpbDirectory = strTargetDirectory;
            record.Message = strMessage;
            // The record is added after the counter check, so the check sees only earlier records.
            m_listDirectoriesInDriverPack.Add(record);

            object[] arg = { iNumberSoftPaqsProcessed, iMax, m_listDirectoriesInDriverPack.Count + m_listDirectoriesNotInDriverPack.Count };
            backgroundWorker_Build.ReportProgress(0, arg);
        }

        /// <summary>
        /// LogBuildError method
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="strCvaFilename"></param>
        /// <param name="strTargetDirectory"></param>
        /// <param name="iNumberSoftPaqsProcessed"></param>
        /// <param name="iMax"></param>
        /// <param name="e"></param>
        private void LogBuildError(string strMessage, string strCvaFilename, string strTargetDirectory, ref int iNumberSoftPaqsProcessed, int iMax, ref DoWorkEventArgs e)
        {
            // Same bookkeeping as LogBuildStatus for a failed step: the record goes to the
            // not-in-pack list and the worker's e.Result gets a general message, which the caller
            // receives unless the cancel branch later overwrites it.
            m_Log.LogError(strMessage);
            if ((m_listDirectoriesInDriverPack.Find(ptr => ptr.CvaFilename == strCvaFilename) == null) &&
                (m_listDirectoriesNotInDriverPack.Find(ptr => ptr.CvaFilename == strCvaFilename) == null))
            {
                iNumberSoftPaqsProcessed += 1;
            }
            DriverPackRecord record = new DriverPackRecord();
            record.CvaFilename = strCvaFilename;
            record.DpbDirectory = strTargetDirectory;
            record.Message = strMessage;
            m_listDirectoriesNotInDriverPack.Add(record);
            
            object[] arg = { iNumberSoftPaqsProcessed, iMax, m_listDirectoriesInDriverPack.Count + m_listDirectoriesNotInDriverPack.Count };
            backgroundWorker_Build.ReportProgress(0, arg);

            // Every failure sets the same message; the details are only in the log and in the
            // record's Message.
            e.Result = string.Format("At least one SoftPaq or DPB directory was not processed");
        }

        /// <summary>
        /// Repace invalid filename characters
        /// </summary>
        /// <param name="strFilename">filename</param>
        /// <returns>Valid filename</returns>
        public static string ReplaceInvalidCharacters(string strFilename)
        {
            // Makes a string usable as a file or folder name: / \ " * < > ? : and | become
            // underscores, a line feed becomes a space and a carriage return is removed, so A/B:
            // C? gives A_B_ C_. The two arrays are paired by index and must stay the same length.
            // A null input makes Replace throw, and the empty catch then returns null.
            string result = strFilename;
            try
            {
                // Filename may not contain certain invalid filename characters.  
                string[] invalidChars = { "/", "\\", "\"", "*", "<", ">", "?", ":", "|", "\n", "\r" };
                string[] replaceChars = { "_", "_", "_", "_", "_", "_", "_", "_", "_", " ", "" };

                // Replacements run in array order on the growing result; each replacement is an
                // underscore, a space or nothing, so none of them produces a new invalid
                // character.
                for (int i = 0; i < invalidChars.Length; i++)
                {
                    result = result.Replace(invalidChars[i], replaceChars[i]);
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Method to determine number of SoftPaqs in list
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private int SoftPaqCount(List<DriverPackRecord> list)
        {
            // Counts runs of consecutive records with the same non-empty CvaFilename, which equals
            // the number of packages only when each package's records are adjacent. Records A, A,
            // B give 2; A, B, A give 3; records with an empty name are skipped without ending a
            // run.
            string strMethodName = "SoftPaqCount()";
            int iSoftPaqCount = 0;
            m_Log.LogRoutineIn(strMethodName);

            try
            {
                string strLastSoftPaqFilename = "";
                foreach (DriverPackRecord record in list)
                {
                    if (!string.IsNullOrEmpty(record.CvaFilename) && (record.CvaFilename != strLastSoftPaqFilename))
                    {
                        iSoftPaqCount += 1;
                        strLastSoftPaqFilename = record.CvaFilename;
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
            return iSoftPaqCount;
        }

        /// <summary>
        /// ConvertToCSVField method
        /// </summary>
        /// <param name="strField"></param>
        /// <returns></returns>
        private string ConvertToCSVField(string strField)
        {
            // CSV field may not contain a comma
            string field = strField;

            // A value containing a comma is wrapped in double quotes, so Driver, Audio becomes
            // "Driver, Audio"; other values pass unchanged. A null value throws here, which ends
            // the CSV writing in progress through its inner catch.
            if (field.IndexOf(",") >= 0)
            {
                field = string.Format("\"{0:s}\"", field);
            }

            return field;
        }

        /// <summary>
        /// GenerateManifestXmlFile method
        /// </summary>
        public void GenerateManifestXmlFile()
        {
            // Writes the XML manifest into Level2 line by line with fixed indentation, under the
            // same guards as the other reports. Info holds title, creation time, author and tool;
            // IncludedSoftPaq holds one SoftPaq element per run of consecutive successful records
            // with the same SoftPaqID, each listing its folders as Dir elements. Records (p1, a),
            // (p1, b), (p2, c) give two SoftPaq elements, the first with two Dir entries.
            string strMethodName = "GenerateManifestXmlFile()";
            m_Log.LogRoutineIn(strMethodName);

            StreamWriter sw = null;
            try
            {
                string strReadMeDirectory = m_strLevel2.Trim();
                if (!string.IsNullOrEmpty(strReadMeDirectory))
                {
                    if (Directory.Exists(strReadMeDirectory))
                    {
                        string strFilename = Path.Combine(strReadMeDirectory, constManifestXmlFilename);
                        if (!string.IsNullOrEmpty(strFilename))
                        {
                            if (File.Exists(strFilename) == false)
                            {
                                // Create Manifest XML File
                                try
                                {
                                    sw = File.CreateText(strFilename);
                                    // The declaration names utf-8, matching the encoding
                                    // File.CreateText uses.
                                    sw.WriteLine(string.Format("{0:s}<?xml version=\"1.0\" encoding=\"utf-8\"?>", PadLeft(0)));
                                    // The root element refers to the XSD by file name through the
                                    // schema-instance noNamespaceSchemaLocation attribute and
                                    // declares schemaVersion 1.0, which fits the schema's
                                    // digits-dot-digits pattern.
                                    sw.WriteLine(string.Format("{0:s}<HPDriverPack schemaVersion=\"1.0\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"{1:s}\">", PadLeft(0), constManifestXsdFilename));
                                    sw.WriteLine(string.Format("{0:s}<Info>", PadLeft(2)));
                                    // Values that can contain markup characters go through
                                    // SecurityElement.Escape, which replaces less-than,
                                    // greater-than, ampersand and both quote characters with
                                    // entities.
                                    sw.WriteLine(string.Format("{0:s}<DriverPackTitle>{1:s}</DriverPackTitle>", PadLeft(4), System.Security.SecurityElement.Escape(Name)));
                                    // On a DateTime the s specifier gives the sortable form, date
                                    // then T then time with no zone suffix, which fits the
                                    // xs:dateTime type declared in the schema; the value is
                                    // converted to UTC first.
                                    sw.WriteLine(string.Format("{0:s}<CreatedTime>{1:s}</CreatedTime>", PadLeft(4), DateTime.Now.ToUniversalTime()));
                                    sw.WriteLine(string.Format("{0:s}<Author>{1:s}</Author>", PadLeft(4), System.Security.SecurityElement.Escape(Author)));
                                    sw.WriteLine(string.Format("{0:s}<GeneratedBy>", PadLeft(4)));
                                    sw.WriteLine(string.Format("{0:s}<Tool>{1:s}</Tool>", PadLeft(6), constApplicationName));
                                    string strVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();                                    
                                    sw.WriteLine(string.Format("{0:s}<Version>{1:s}</Version>", PadLeft(6), strVersion));
                                    sw.WriteLine(string.Format("{0:s}</GeneratedBy>", PadLeft(4)));
                                    sw.WriteLine(string.Format("{0:s}</Info>", PadLeft(2)));

                                    sw.WriteLine(string.Format("{0:s}<IncludedSoftPaq>", PadLeft(2)));
                                    // ID of the SoftPaq element currently open; empty means none
                                    // is open yet.
                                    string strOldSoftPaqID = "";
                                    foreach (SummaryRecord record in m_listSuccessfulDirectories)
                                    {
                                        // A change of ID closes the open IncludedDir and SoftPaq
                                        // before opening the next pair.
                                        if (strOldSoftPaqID != record.SoftPaqID)
                                        {
                                            if (!string.IsNullOrEmpty(strOldSoftPaqID))
                                            {
                                                sw.WriteLine(string.Format("{0:s}</IncludedDir>", PadLeft(6)));
                                                sw.WriteLine(string.Format("{0:s}</SoftPaq>", PadLeft(4)));
                                            }

                                            strOldSoftPaqID = record.SoftPaqID;
                                            sw.WriteLine(string.Format("{0:s}<SoftPaq>", PadLeft(4)));
                                            sw.WriteLine(string.Format("{0:s}<SoftPaqNumber>{1:s}</SoftPaqNumber>", PadLeft(6), record.SoftPaqID));
                                            sw.WriteLine(string.Format("{0:s}<SoftPaqTitle>{1:s}</SoftPaqTitle>", PadLeft(6), System.Security.SecurityElement.Escape(record.Name)));
                                            sw.WriteLine(string.Format("{0:s}<Version>{1:s}</Version>", PadLeft(6), System.Security.SecurityElement.Escape(record.Version)));
                                            sw.WriteLine(string.Format("{0:s}<IncludedDir>", PadLeft(6)));
                                            sw.WriteLine(string.Format("{0:s}<Dir>{1:s}</Dir>", PadLeft(8), System.Security.SecurityElement.Escape(record.DpbDirectory)));
                                        }
                                        else
                                        {
                                            // Same ID as the previous record: only another Dir is
                                            // added to the open element.
                                            sw.WriteLine(string.Format("{0:s}<Dir>{1:s}</Dir>", PadLeft(8), System.Security.SecurityElement.Escape(record.DpbDirectory)));
                                        }
                                    }

                                    // Closes the last element; with an empty list no SoftPaq is
                                    // written and IncludedSoftPaq stays empty, which the schema
                                    // allows.
                                    if (!string.IsNullOrEmpty(strOldSoftPaqID))
                                    {
                                        sw.WriteLine(string.Format("{0:s}</IncludedDir>", PadLeft(6)));
                                        sw.WriteLine(string.Format("{0:s}</SoftPaq>", PadLeft(4)));
                                    }
                                    sw.WriteLine(string.Format("{0:s}</IncludedSoftPaq>", PadLeft(2)));
                                    sw.WriteLine(string.Format("{0:s}</HPDriverPack>", PadLeft(0)));

                                    // Flush and close first sw
                                    sw.Flush();
                                    sw.Close();
                                    sw = null;
                                }
                                catch (Exception ex)
                                {
                                    m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
                                }
                                // Flush and close second sw
                                if (sw != null)
                                {
                                    sw.Flush();
                                    sw.Close();
                                }
                            }
                            else
                            {
                                m_Log.LogError(string.Format("Manifest file [{0:s}] already exists", strFilename));
                            }
                        }
                        else
                        {
                            m_Log.LogError(string.Format("Invalid Manifest file calculated"));
                        }
                    }
                    else
                    {
                        m_Log.LogError(string.Format("Directory [{0:s}] does not exist", strReadMeDirectory));
                    }
                }
                else
                {
                    m_Log.LogError(string.Format("Invalid Manifest file calculated"));
                }
            }
            catch (Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
        }

        /// <summary>
        /// PadLeft method
        /// </summary>
        /// <param name="iPad">number of spaces to pad left</param>
        /// <returns>string padded left</returns>
        private string PadLeft(int iPad)
        {
            // Returns iPad spaces, for example 4 for the children of Info.
            return "".PadLeft(iPad);
        }

        /// <summary>
        /// GenerateManifestXsdFile method
        /// </summary>
        public void GenerateManifestXsdFile()
        {
            // Writes a fixed XML schema for the manifest into Level2 under the name the manifest
            // refers to, with the same guards as the other reports. It declares Info with title,
            // created time, author and generator, and IncludedSoftPaq with any number of SoftPaq
            // elements, each holding number, title, version and its Dir list, all as sequences.
            // The manifest writer emits elements in exactly these sequence orders, so changing the
            // order in one requires the same change in the other.
            string strMethodName = "GenerateManifestXsdFile()";
            m_Log.LogRoutineIn(strMethodName);

            string[] arrayFileOutput = { "<?xml version=\"1.0\" encoding=\"UTF-8\"?>",
                "<!--W3C Schema generated by XMLSpy v2008 rel. 2 sp1 (http://www.altova.com)-->",
                "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">",
                "\t<xs:element name=\"SoftPaqTitle\" type=\"xs:string\"/>",
                "\t<xs:element name=\"Version\" type=\"xs:string\"/>",
                "\t<xs:element name=\"SoftPaqNumber\" type=\"xs:string\"/>",
                "\t<xs:element name=\"Dir\" type=\"xs:string\"/>",
                "\t<xs:element name=\"IncludedDir\">",
                "\t\t<xs:complexType>",
                "\t\t\t<xs:annotation>",
                "\t\t\t\t<xs:documentation>The list of locations to driver files in a SoftPaq</xs:documentation>",
                "\t\t\t</xs:annotation>",
                "\t\t\t<xs:sequence>",
                "\t\t\t\t<xs:element ref=\"Dir\" minOccurs=\"0\" maxOccurs=\"unbounded\"/>",
                "\t\t\t</xs:sequence>",
                "\t\t</xs:complexType>",
                "\t</xs:element>",
                "\t<xs:element name=\"SoftPaq\">",
                "\t\t<xs:complexType>",
                "\t\t\t<xs:sequence>",
                "\t\t\t\t<xs:element ref=\"SoftPaqNumber\"/>",
                "\t\t\t\t<xs:element ref=\"SoftPaqTitle\"/>",
                "\t\t\t\t<xs:element ref=\"Version\"/>",
                "\t\t\t\t<xs:element ref=\"IncludedDir\"/>",
                "\t\t\t</xs:sequence>",
                "\t\t</xs:complexType>",
                "\t</xs:element>",
                "\t<xs:element name=\"DriverPackTitle\" type=\"xs:string\"/>",
                "\t<xs:element name=\"CreatedTime\" type=\"xs:dateTime\"/>",
                "\t<xs:element name=\"Author\" type=\"xs:string\"/>",
                "\t<xs:element name=\"Tool\" type=\"xs:string\"/>",
                "\t<xs:element name=\"GeneratedBy\">",
                "\t\t<xs:complexType>",
                "\t\t\t<xs:sequence>",
                "\t\t\t\t<xs:element ref=\"Tool\"/>",
                "\t\t\t\t<xs:element ref=\"Version\"/>",
                "\t\t\t</xs:sequence>",
                "\t\t</xs:complexType>",
                "\t</xs:element>",
                "\t<xs:element name=\"Info\">",
                "\t\t<xs:complexType>",
                "\t\t\t<xs:annotation>",
                "\t\t\t\t<xs:documentation>The general information about an IXVEVO driver pack</xs:documentation>",
                "\t\t\t</xs:annotation>",
                "\t\t\t<xs:sequence>",
                "\t\t\t\t<xs:element ref=\"DriverPackTitle\"/>",
                "\t\t\t\t<xs:element ref=\"CreatedTime\"/>",
                "\t\t\t\t<xs:element ref=\"Author\"/>",
                "\t\t\t\t<xs:element ref=\"GeneratedBy\"/>",
                "\t\t\t</xs:sequence>",
                "\t\t</xs:complexType>",
                "\t</xs:element>",
                "\t<xs:element name=\"IncludedSoftPaq\">",
                "\t\t<xs:complexType>",
                "\t\t\t<xs:sequence>",
                "\t\t\t\t<xs:element ref=\"SoftPaq\" minOccurs=\"0\" maxOccurs=\"unbounded\"/>",
                "\t\t\t</xs:sequence>",
                "\t\t</xs:complexType>",
                "\t</xs:element>",
                "\t<xs:element name=\"HPDriverPack\">",
                "\t\t<xs:annotation>",
                "\t\t\t<xs:documentation>All the information about an IXVEVO driver pack</xs:documentation>",
                "\t\t</xs:annotation>",
                "\t\t<xs:complexType>",
                "\t\t\t<xs:sequence>",
                "\t\t\t\t<xs:element ref=\"Info\"/>",
                "\t\t\t\t<xs:element ref=\"IncludedSoftPaq\"/>",
                "\t\t\t</xs:sequence>",
                "\t\t\t<xs:attribute name=\"schemaVersion\" use=\"required\">",
                "\t\t\t\t<xs:simpleType>",
                "\t\t\t\t\t<xs:restriction base=\"xs:string\">",
                "\t\t\t\t\t\t<xs:pattern value=\"\\d{1,5}\\.\\d{1,5}\"/>",
                "\t\t\t\t\t</xs:restriction>",
                "\t\t\t\t</xs:simpleType>",
                "\t\t\t</xs:attribute>",
                "\t\t</xs:complexType>",
                "\t</xs:element>",
                "</xs:schema>"
            };

            StreamWriter sw = null;
            try
            {
                string strReadMeDirectory = m_strLevel2.Trim();
                if (!string.IsNullOrEmpty(strReadMeDirectory))
                {
                    if (Directory.Exists(strReadMeDirectory))
                    {
                        string strFilename = Path.Combine(strReadMeDirectory, constManifestXsdFilename);
                        if (!string.IsNullOrEmpty(strFilename))
                        {
                            if (File.Exists(strFilename) == false)
                            {
                                // Create Manifest XSD File
                                try
                                {
                                    // Create XSD file
                                    sw = File.CreateText(strFilename);
                                    // Lines are written as stored; their tab characters provide
                                    // the indentation.
                                    foreach (string s in arrayFileOutput)
                                    {
                                        sw.WriteLine(s);
                                    }

                                    // Flush and close first sw
                                    sw.Flush();
                                    sw.Close();
                                    sw = null;
                                }
                                catch (Exception ex)
                                {
                                    m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
                                }
                                // Flush and close second sw
                                if (sw != null)
                                {
                                    sw.Flush();
                                    sw.Close();
                                }
                            }
                            else
                            {
                                m_Log.LogError(string.Format("Manifest file [{0:s}] already exists", strFilename));
                            }
                        }
                        else
                        {
                            m_Log.LogError(string.Format("Invalid Manifest XSD file calculated"));
                        }
                    }
                    else
                    {
                        m_Log.LogError(string.Format("Directory [{0:s}] does not exist", strReadMeDirectory));
                    }
                }
                else
                {
                    m_Log.LogError(string.Format("Invalid Manifest XSD file calculated"));
                }
            }
            catch (Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
        }

        /// <summary>
        /// LogAnalyzeSummary method
        /// </summary>
        public void LogAnalyzeSummary()
        {
            // Writes the candidate and rejected lists to the log as comma-separated text, each
            // block between START and END markers and headed by the build column names. The header
            // is built by appending each name with a comma and space and then cutting the last two
            // characters, so it ends with CVA rather than a separator.
            string strMethodName = "LogAnalyzeSummary()";
            string strColumn = "";
            m_Log.LogRoutineIn(strMethodName);

            try
            {
                string strBuildColumns = "";
                foreach (string colName in m_arrayBuildColumnNames)
                {
                    strBuildColumns += string.Format("{0:s}, ", colName);
                }
                strBuildColumns = strBuildColumns.Substring(0, strBuildColumns.Length - 2);

                // Log candidates
                foreach (BuildRecord record in m_listCandidateSoftPaqs)
                {
                    // One line per record, each ending in a newline, gathered into a single string
                    // that is logged at once.
                    strColumn += string.Format("{0:s}, {1:s}, {2:s}, {3:s}, {4:s}, {5:s}, {6:s}\n", record.Name, record.Version, record.Category, record.Type, record.SoftPaqID, record.CvaFilename, record.DpbCompliant);
                }
                m_Log.LogStatus(string.Format("** START ** Candidate SoftPaqs for Driver Pack\n{0:s}\n{1:s}", strBuildColumns, strColumn));
                m_Log.LogStatus(string.Format("**  END  ** Candidate SoftPaqs for Driver Pack"));

                // Log rejects
                strColumn = "";
                // strColumn was reset just before, so rejected rows do not repeat the candidate
                // rows.
                foreach (BuildRecord rejectRecord in m_listRejectedSoftPaqs)
                {
                    strColumn += string.Format("{0:s}, {1:s}, {2:s}, {3:s}, {4:s}, {5:s}, {6:s}\n", rejectRecord.Name, rejectRecord.Version, rejectRecord.Category, rejectRecord.Type, rejectRecord.SoftPaqID, rejectRecord.CvaFilename, rejectRecord.DpbCompliant);
                }
                m_Log.LogStatus(string.Format("** START ** Rejected SoftPaqs\n{0:s}\n{1:s}", strBuildColumns, strColumn));
                m_Log.LogStatus(string.Format("**  END  ** Rejected SoftPaqs"));
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
        }

        /// <summary>
        /// LogBuildSummary method
        /// </summary>
        public void LogBuildSummary()
        {
            // Same layout as LogAnalyzeSummary for the successful and failed summary lists, headed
            // by the summary column names.
            string strMethodName = "LogBuildSummary()";
            string strColumn = "";
            m_Log.LogRoutineIn(strMethodName);

            try
            {
                string strSummaryColumns = "";
                foreach (string strColumnName in m_arraySummaryColumnNames)
                {
                    strSummaryColumns += string.Format("{0:s}, ", strColumnName);
                }

                // Log successful directories
                foreach (SummaryRecord record in m_listSuccessfulDirectories)
                {
                    strColumn += string.Format("{0:s}, {1:s}, {2:s}, {3:s}, {4:s}, {5:s}, {6:s}\n", record.Status, record.Name, record.Version, record.Category, record.Type, record.SoftPaqID, record.CvaFilename);
                }
                // The trailing separator is cut after the row loop; the header is first used just
                // below, so both blocks get the trimmed version.
                strSummaryColumns = strSummaryColumns.Substring(0, strSummaryColumns.Length - 2);
                m_Log.LogStatus(string.Format("** START ** Successful SoftPaqs in Driver Pack\n{0:s}\n{1:s}", strSummaryColumns, strColumn));
                m_Log.LogStatus(string.Format("**  END  ** Successful SoftPaqs in Driver Pack"));

                // Log failed directories
                strColumn = "";
                // strColumn was reset just before, so the failed block contains only failed rows.
                foreach (SummaryRecord record in m_listFailedDirectories)
                {
                    strColumn += string.Format("{0:s}, {1:s}, {2:s}, {3:s}, {4:s}, {5:s}, {6:s}\n", record.Status, record.Name, record.Version, record.Category, record.Type, record.SoftPaqID, record.CvaFilename);
                }
                m_Log.LogStatus(string.Format("** START ** Failed SoftPaqs in Driver Pack\n{0:s}\n{1:s}", strSummaryColumns, strColumn));
                m_Log.LogStatus(string.Format("**  END  ** Failed SoftPaqs in Driver Pack"));
            }
            catch (System.Exception ex)
            {
                m_Log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }

            m_Log.LogRoutineOut(strMethodName);
        }
    }
}

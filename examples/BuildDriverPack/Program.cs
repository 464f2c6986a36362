/*
 * Runs a driver pack build from the command line by copying six arguments into a DpbClass, then
 * running its analyze, build and compress background workers in turn, each blocking until it
 * finishes. Between the stages it prints the candidate and rejected SoftPaqs, turns driver pack
 * records into Success or Failed summary records, and writes the report files and the log. Exit
 * codes are 1 for too few arguments, 2 for an analyze error, 3 for a compression failure and 0
 * otherwise; a build error is printed but does not end the run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

using IXVEVO.Libraries.DriverPackBuilder;
using IXVEVO.Libraries.TextLog;

namespace IXVEVO.Examples.BuildDriverPack
{
    /// <summary>
    /// Builds a driver pack from a folder of extracted SoftPaqs, doing the caller's part of DpbClass
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 6)
            {
                Console.WriteLine("Usage: BuildDriverPack <input folder> <build folder> <output folder> <OS-bitness, e.g. wt64> <pack name> <author>");
                return 1;
            }

            // The output folder must exist before LogClass opens its writer on the log file inside
            // it.
            Directory.CreateDirectory(args[1]);
            Directory.CreateDirectory(args[2]);
            LogClass log = new LogClass(Path.Combine(args[2], "DriverPackBuilder.log"));
            DpbClass dpb = new DpbClass(log);
            dpb.InputDirectory = args[0];
            dpb.BuildDirectory = args[1];
            dpb.OutputDirectory = args[2];
            dpb.OsBitness = args[3];
            dpb.OsBitnessText = args[3];
            dpb.Name = args[4];
            dpb.Author = args[5];
            // For example, build folder C:\b, name Pack and bitness wt64 give Level1 C:\b\Pack
            // (when the name has nothing to replace) and Level2 C:\b\Pack\wt64.
            dpb.Level1 = Path.Combine(dpb.BuildDirectory, DpbClass.ReplaceInvalidCharacters(dpb.Name));
            dpb.Level2 = Path.Combine(dpb.Level1, dpb.OsBitness);

            // Analyze
            object analyzeResult = RunWorker(dpb.backgroundWorker_Analyze, null);
            // A non-null analyze result is taken as an error message, and null as success.
            if (analyzeResult != null)
            {
                Console.WriteLine(analyzeResult);
                return 2;
            }
            PrintRecords("Candidate SoftPaqs", dpb.ArrayBuildColumnNames, dpb.ListCandidateSoftPaqs);
            PrintRecords("Rejected SoftPaqs", dpb.ArrayBuildColumnNames, dpb.ListRejectedSoftPaqs);
            dpb.LogAnalyzeSummary();

            // Build
            object buildResult = RunWorker(dpb.backgroundWorker_Build, dpb.ListCandidateSoftPaqs.Select(record => record.CvaFilename).ToArray());
            // A build error is only printed, so summaries, reports and compression still run for
            // whatever the build produced.
            if (buildResult != null)
            {
                Console.WriteLine(buildResult);
            }
            // Directories placed in the pack become Success summaries and the rest become Failed
            // ones, ready for LogBuildSummary and the report files.
            foreach (DpbClass.DriverPackRecord record in dpb.ListDirectoriesInDriverPack)
            {
                dpb.ListSuccessfulDirectories.Add(NewSummaryRecord(dpb, "Success", record));
            }
            foreach (DpbClass.DriverPackRecord record in dpb.ListDirectoriesNotInDriverPack)
            {
                dpb.ListFailedDirectories.Add(NewSummaryRecord(dpb, "Failed", record));
            }
            dpb.LogBuildSummary();

            // Report files and log
            dpb.GenerateReadMeFile();
            dpb.GenerateCommaSeparatedValuesFile();
            dpb.GenerateManifestXmlFile();
            dpb.GenerateManifestXsdFile();
            dpb.SaveLogFile();

            // Compress
            string[] arrayStatus = (string[])RunWorker(dpb.backgroundWorker_Compress, new string[] { Path.Combine(dpb.OutputDirectory, dpb.GetNewZipFilename()), dpb.GetBuildDirectory() });
            // The compress worker was given the zip path in the output folder and the build
            // directory; a non-empty third element of its result is an error text, and the first
            // element is the path printed on success.
            if ((arrayStatus == null) || (arrayStatus[2] != ""))
            {
                Console.WriteLine(string.Format("Compression failed: [{0:s}], see [{1:s}]", (arrayStatus == null) ? "" : arrayStatus[2], log.LogFilename));
                return 3;
            }
            Console.WriteLine(string.Format("Driver pack: [{0:s}]", arrayStatus[0]));
            return 0;
        }

        /// <summary>
        /// Runs a background worker and waits for its result
        /// </summary>
        private static object RunWorker(BackgroundWorker worker, object argument)
        {
            object result = null;
            using (ManualResetEvent evtDone = new ManualResetEvent(false))
            {
                // The handler stores e.Result in the captured local and signals; in a console
                // process there is no synchronization context, so it runs on a pool thread while
                // WaitOne blocks this one.
                worker.RunWorkerCompleted += (sender, e) => { result = e.Result; evtDone.Set(); };
                worker.RunWorkerAsync(argument);
                evtDone.WaitOne();
            }
            return result;
        }

        /// <summary>
        /// Prints SoftPaq records under the build column names
        /// </summary>
        private static void PrintRecords(string strTitle, string[] arrayColumnNames, List<DpbClass.BuildRecord> list)
        {
            // Prints the count, a header row, then one row per record with its seven fields joined
            // by " | ".
            Console.WriteLine(string.Format("{0:s}: {1:d}", strTitle, list.Count));
            Console.WriteLine(string.Join(" | ", arrayColumnNames));
            foreach (DpbClass.BuildRecord record in list)
            {
                Console.WriteLine(string.Join(" | ", record.Name, record.Version, record.Category, record.Type, record.DpbCompliant, record.SoftPaqID, record.CvaFilename));
            }
        }

        /// <summary>
        /// Summary record of a driver pack record, with the fields of its candidate SoftPaq
        /// </summary>
        private static DpbClass.SummaryRecord NewSummaryRecord(DpbClass dpb, string strStatus, DpbClass.DriverPackRecord record)
        {
            // The SoftPaq ID is the CVA file name without folder or extension, so sp12345.cva
            // matches the candidate whose SoftPaqID is sp12345; that candidate supplies name,
            // version, category and type.
            string strSoftPaqID = Path.GetFileNameWithoutExtension(record.CvaFilename);
            DpbClass.BuildRecord candidate = dpb.ListCandidateSoftPaqs.Find(buildRecord => buildRecord.SoftPaqID == strSoftPaqID);
            return new DpbClass.SummaryRecord
            {
                Status = strStatus,
                Name = candidate.Name,
                Version = candidate.Version,
                Category = candidate.Category,
                Type = candidate.Type,
                SoftPaqID = candidate.SoftPaqID,
                CvaFilename = record.CvaFilename,
                DpbDirectory = record.DpbDirectory,
                Message = record.Message,
            };
        }
    }
}

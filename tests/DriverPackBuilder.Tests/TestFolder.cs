using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using IXVEVO.Libraries.TextLog;
using Xunit;

namespace IXVEVO.Libraries.DriverPackBuilder.Tests
{
    /// <summary>
    /// Temporary folder that the tests write their input into, deleted afterwards
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        /// <summary>
        /// Each instance gets its own uniquely named directory, so tests do not share files.
        /// </summary>
        public readonly string Root = Directory.CreateTempSubdirectory("dpb-tests-").FullName;

        /// <summary>
        /// Writes a file under the folder, creating its directories; returns its full path
        /// </summary>
        public string Write(string strRelativePath, string strContent = "content")
        {
            string strFilename = Path.Combine(Root, strRelativePath);
            // CreateDirectory does nothing if the directory already exists, so several files can
            // share a subfolder.
            Directory.CreateDirectory(Path.GetDirectoryName(strFilename));
            File.WriteAllText(strFilename, strContent);
            return strFilename;
        }

        /// <summary>
        /// Writes input/spNNNN/spNNNN.cva with the given [General] category and vendor and [Private] lines
        /// </summary>
        public string WriteCva(string strSoftPaqID, string strCategory, string strVendorName, string strPrivate)
        {
            // The title becomes "spNNNN Driver" and the version "1.0 A"; the analyze tests expect
            // these values.
            return Write(Path.Combine("input", strSoftPaqID, strSoftPaqID + ".cva"), string.Format(
                "[Software Title]\nUS={0:s} Driver\n[General]\nVersion=1.0 A\nCategory={1:s}\nType=Driver\nVendorName={2:s}\n[Private]\n{3:s}\n",
                strSoftPaqID, strCategory, strVendorName, strPrivate));
        }

        /// <summary>
        /// Creates a DpbClass on input/ and build/ for OS-bitness wt64, logging to test.log
        /// </summary>
        public DpbClass NewDpbClass()
        {
            Directory.CreateDirectory(Path.Combine(Root, "input"));
            Directory.CreateDirectory(Path.Combine(Root, "build"));
            // The log sits outside input/ and build/, so the analyzed and zipped trees contain
            // only the files the tests wrote.
            DpbClass dpb = new DpbClass(new LogClass(Path.Combine(Root, "test.log")));
            dpb.InputDirectory = Path.Combine(Root, "input");
            dpb.BuildDirectory = Path.Combine(Root, "build");
            // Matches the WT64_INFPATH keys that the tests put in the CVA files.
            dpb.OsBitness = "wt64";
            return dpb;
        }

        /// <summary>
        /// Runs a worker the way a caller does and waits for its completion
        /// </summary>
        public static RunWorkerCompletedEventArgs Run(BackgroundWorker worker, object argument = null)
        {
            RunWorkerCompletedEventArgs result = null;
            using ManualResetEventSlim done = new ManualResetEventSlim();
            // Attached before RunWorkerAsync so the completion cannot be missed.
            worker.RunWorkerCompleted += (sender, e) => { result = e; done.Set(); };
            worker.RunWorkerAsync(argument);
            // The time limit makes a hung worker fail the test instead of blocking the run.
            Assert.True(done.Wait(TimeSpan.FromMinutes(1)));
            return result;
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}

/*
 * Runs one profiler test for the Visual Studio test framework. It resolves the TestComplete and
 * AQtime project paths, opens the AQtime project, selects the profiler and starts it with two
 * result XML paths in a fresh temporary folder. It can run TestComplete to drive the profiled
 * application, then waits for profiling to end and for both files to appear. After patching a
 * stylesheet link in each file, it snapshots them into a ProfilerTestResult and passes the file
 * paths to the derived class's AnalyseProfilerResults, which decides Passed or Failed. An
 * exception inside the main try turns the result into Error with the exception message, and the
 * result is then added to the context's result sink.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Xml.XPath;
using Microsoft.VisualStudio.TestTools.Execution;
using Microsoft.VisualStudio.TestTools.Common;
using Microsoft.VisualStudio.TestTools.TestAdapter;

namespace AQtime.VSI.Tests
{
    /// Derived adapters should analyze profiler results
    /// in case of failed results we also should write failed reasons
    abstract public class AQtimeTestAdapter : ITestAdapter
    {
        private IRunContext m_runContext;
        /// <summary>
        /// Stamped on each ProfilerTestResult that Run creates; stays Guid.Empty unless Initialize
        /// found a test run.
        /// </summary>
        private Guid m_runId;
        /// <summary>
        /// How long a test may run before it ends with an error: Visual Studio's default test timeout.
        /// </summary>
        private static readonly TimeSpan TestTimeout = TimeSpan.FromMinutes(30);
        /// <summary>
        /// Pattern searched for by FixInvalidStylesheetLinks, which overwrites the byte at offset 5
        /// of a match, so the pattern and that offset must stay in step.
        /// </summary>
        private static readonly byte[] STYLESHEET_FIX = new byte[] {
            0x3c, 0x3f, 0x78, 0x6d, 0x6c, 0x3a, 0x73, 0x74, 0x79, 0x6c, 0x65, 0x73, 0x68, 0x65, 0x65, 0x74
        };


       /// Fixes AQtime\TestComplete invalid links to the stylesheet in the xml-file: 
       ///	"<?xml:stylesheet" to "<?xml-stylesheet" (adding '-')
       ///	and writes the fix into the same file.
       ///	<param name="fileName">Path of the xml-file to fix.</param>
        public static void FixInvalidStylesheetLinks(string fileName)
        {
            // Opened for read and write so the patch lands in place: one byte changes and the file
            // length stays the same.
            using (var file = new FileStream(fileName, FileMode.Open))
            {
                byte[] fileContents = new byte[file.Length];
                file.Read(fileContents, 0, fileContents.Length);

                // Compares the pattern at each start offset in turn; the first match ends the
                // search, so at most one link per file is patched.
                for (int i = 0; i < fileContents.Length - STYLESHEET_FIX.Length; i++)
                {
                    bool equal = true;
                    for (int j = 0; j < STYLESHEET_FIX.Length; j++)
                    {
                        if (fileContents[i + j] != STYLESHEET_FIX[j])
                        {
                            equal = false;
                            break;
                        }
                    }

                    if (equal)
                    {
                        // Seeks back into the same stream and overwrites one byte, e.g. for a
                        // match starting at byte 40 it rewrites byte 45.
                        file.Position = i + 5;
                        file.WriteByte((byte)'-');
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Called before Run; caches the context and takes the run id only when the context, its
        /// run config and its test run are all non-null.
        /// </summary>
        public void Initialize(IRunContext runContext)
        {
            m_runContext = runContext;
            m_runId = Guid.Empty;

            if (m_runContext != null && m_runContext.RunConfig != null && m_runContext.RunConfig.TestRun != null)
            {
                m_runId = m_runContext.RunConfig.TestRun.Id;
            }
        }

        public void ReceiveMessage(object obj)
        {
        }

        public void PreTestRunFinished(IRunContext runContext)
        {
        }

        /// <summary>
        /// Never throws out of the main try: failures there become an Error result, and the result
        /// is then reported through testContext.ResultSink.
        /// </summary>
        public void Run(ITestElement testElement, ITestContext testContext)
        {
            AQtimeTestAssertHelper.ParameterNotNull(testElement, "testElement");

            ProfilerTestElement profilerTest = testElement as ProfilerTestElement;
            // The cast result is checked as well, so an element of another type is treated like a
            // null one.
            AQtimeTestAssertHelper.ParameterNotNull(profilerTest, "testElement");

            // Created before the try so the catch block has a result to mark as Error.
            ProfilerTestResult result = new ProfilerTestResult(Environment.MachineName, m_runId, profilerTest);

            object deploymentPath;
            string testAssemblyFolder = null;
            // The deployment folder, when the context supplies it as a string, is the second place
            // to look for relative project paths.
            if (testContext.Properties.TryGetValue("TestDeploymentDir", out deploymentPath))
                testAssemblyFolder = deploymentPath as string; 

            // Declared outside the try so the cleanup and timing code after the catch can reach
            // them.
            Stopwatch testTimer = null;
            bool resultsDirectoryMustBeRemoved = false;
            string resultsDirectory = null;
          
            try
            {
                testTimer = new Stopwatch();
                testTimer.Start();

                int testCompleteVersion = 0;
                string testCompleteProjectPath;

                // first we should determine is test complete specified and correct
                if (string.IsNullOrEmpty(profilerTest.TestCompleteProject))
                    testCompleteProjectPath = string.Empty;
                else
                {
                    testCompleteProjectPath = profilerTest.TestCompleteProject;
                    string workCopyPath = null;
                    // A relative path is resolved first against the folder of the test's storage
                    // file, and a second candidate is built against the deployment folder; if
                    // MakeAbsolutePath throws ArgumentException, that candidate keeps its previous
                    // value.
                    if (!Path.IsPathRooted(testCompleteProjectPath))
                    {
                        try
                        {
                            testCompleteProjectPath = Utils.MakeAbsolutePath(profilerTest.TestCompleteProject, Path.GetDirectoryName(profilerTest.Storage));
                        }
                        catch (ArgumentException) { }
                        if (!String.IsNullOrEmpty(testAssemblyFolder))
                        {
                            try
                            {
                                workCopyPath = Utils.MakeAbsolutePath(profilerTest.TestCompleteProject, testAssemblyFolder);
                            }
                            catch (ArgumentException) { }
                        }
                    }
                    // Lookup order: the storage-relative path if it exists, else the deployment
                    // copy. With no second candidate (rooted path or no deployment folder), a
                    // missing file fails at once. Each else binds to the inner if.
                    if (!File.Exists(testCompleteProjectPath))
                        if (String.IsNullOrEmpty(workCopyPath))
                            throw new ApplicationException(string.Format("Unable to find TestComplete project (project suite) file \"{0}\".", testCompleteProjectPath));
                        else if (File.Exists(workCopyPath))
                            testCompleteProjectPath = workCopyPath;
                        else throw new ApplicationException(string.Format("TestComplete project (project suite) file \"{0}\" was found neither in the \"{1}\" nor in the \"{2}\" folder.", Path.GetFileName(testCompleteProjectPath), Path.GetDirectoryName(testCompleteProjectPath), Path.GetDirectoryName(workCopyPath)));

                }

                // An empty path means no TestComplete step; otherwise the file must pass the
                // signature and version check before profiling starts.
                if (testCompleteProjectPath != string.Empty &&
                    !TestCompleteConnector.CheckTestCompleteProject(testCompleteProjectPath, ref testCompleteVersion))
                    throw new ApplicationException(string.Format("TestComplete is not installed or file {0} is not TestComplete Project",
                        testCompleteProjectPath));


                // now we will check AQtime Project
                string aqtimeProjectPath = profilerTest.AQtimeProject;
                string workCopyAqProjectPath = null;
                // Null and whitespace-only paths are rejected separately because Trim cannot be
                // called on null.
                if (aqtimeProjectPath == null)
                    throw new ApplicationException("Path to AQtime project is not specified.");

                if (string.IsNullOrEmpty(aqtimeProjectPath.Trim()))
                    throw new ApplicationException("Path to AQtime project is not specified."); 

                // Same two-candidate lookup as for the TestComplete project, but the AQtime
                // project is mandatory.
                if (!Path.IsPathRooted(aqtimeProjectPath))
                {
                    try
                    {
                        aqtimeProjectPath = Utils.MakeAbsolutePath(profilerTest.AQtimeProject, Path.GetDirectoryName(profilerTest.Storage));
                    }
                    catch (ArgumentException) { }
                    if (!String.IsNullOrEmpty(testAssemblyFolder))
                    {
                        try
                        {
                            workCopyAqProjectPath = Utils.MakeAbsolutePath(profilerTest.AQtimeProject, testAssemblyFolder);
                        }
                        catch (ArgumentException) { }
                    }
                }
                    
                if (!File.Exists(aqtimeProjectPath))
                    if (String.IsNullOrEmpty(workCopyAqProjectPath))
                        throw new ApplicationException(string.Format("AQtime project file \"{0}\" not found.", aqtimeProjectPath));
                    else if (File.Exists(workCopyAqProjectPath))
                        aqtimeProjectPath = workCopyAqProjectPath;
                    else throw new ApplicationException(string.Format("AQtime project file \"{0}\" was found neither in the \"{1}\" nor in the \"{2}\" folder.", Path.GetFileName(aqtimeProjectPath), Path.GetDirectoryName(aqtimeProjectPath), Path.GetDirectoryName(workCopyAqProjectPath)));


                // The connector is disposed when this block exits, whether analysis succeeds or an
                // exception is thrown.
                using (AQtimeConnector aqtime = new AQtimeConnector())
                {
                    // GetTempFileName reserves a unique name by creating an empty file; deleting
                    // it and creating a directory of that name gives this run its own results
                    // folder.
                    resultsDirectory = Path.GetTempFileName();
                    File.Delete(resultsDirectory);
                    Directory.CreateDirectory(resultsDirectory);

                    // Each false return aborts the test with an Error result naming the project or
                    // profiler.
                    if (!aqtime.Integration.OpenProject(aqtimeProjectPath))
                        throw new ApplicationException("Cannot open the AQtime project: " + aqtimeProjectPath);

                    if (!aqtime.Integration.SelectProfiler(profilerTest.Profiler))
                        throw new ApplicationException("Cannot select the profiler: " + profilerTest.Profiler);

                    // in testComplete project paths for results files should not contain folders 
                    // because Link to DTD in result XML files will not work correctly
                    string summaryFile = resultsDirectory + "\\summary.xml";
                    string resultFile = resultsDirectory + "\\results.xml";
                    // The loops below wait until both of these paths exist before analysis.
                    if (!aqtime.Integration.Start(summaryFile, resultFile))
                        throw new ApplicationException("Cannnot run the profiler: " + profilerTest.Profiler);
					
					if (testCompleteProjectPath != string.Empty)
					{
						// Blocks with no time limit until TestComplete exits while the timer keeps
						// running, so this time counts toward TestTimeout for the waits below;
						// e.g. 29 minutes here leaves one minute for them.
						using (Process testComplete = TestCompleteConnector.RunTestComplete(testCompleteProjectPath))
							testComplete.WaitForExit();						
					}

					// Both waits poll once a second until the test has run for TestTimeout; if the
					// profiler never stops or never writes both files the test ends with an error.
					while (aqtime.Integration.ProfilingStarted)
					{
						if (testTimer.Elapsed > TestTimeout)
							throw new ApplicationException("The profiler did not stop in time: " + profilerTest.Profiler);
						Thread.Sleep(1000);
					}

					while (!File.Exists(summaryFile) || !File.Exists(resultFile))
					{
						if (testTimer.Elapsed > TestTimeout)
							throw new ApplicationException("The profiler did not write the result files in time: " + profilerTest.Profiler);
						Thread.Sleep(1000);
					}

                    // Patched before SetResults so that the in-memory snapshot taken there holds
                    // the corrected files.
                    FixInvalidStylesheetLinks(summaryFile);
                    FixInvalidStylesheetLinks(resultFile);

                    // Provisional outcome; FormProfilerResult replaces it with the derived
                    // adapter's verdict.
                    result.Outcome = TestOutcome.Passed;
                    // Snapshots every file in the folder and records the two names relative to it.
                    result.SetResults(resultsDirectory, "summary.xml", "results.xml");

                    // From here the folder belongs to the result's directory handle, whose
                    // finalizer deletes it, so the cleanup below must leave it alone; this holds
                    // even if analysis then throws.
                    resultsDirectoryMustBeRemoved = true;
                    
                    FormProfilerResult(result, summaryFile, resultFile);
                }
            }
            catch (Exception e)
            {
                // Error, not Failed, marks a problem running the test rather than a failed
                // analysis.
                result.Outcome = TestOutcome.Error;
                result.ErrorMessage = e.Message;
                result.StdErr = e.Message; 
            }

            // Reached only for folders not handed to the result; a null or missing folder makes
            // Delete throw, and that is ignored.
            if (!resultsDirectoryMustBeRemoved)
            {
                try { Directory.Delete(resultsDirectory, true); }
                catch { }
            }

            testTimer.Stop();

            result.EndTime = DateTime.UtcNow;
            // Duration covers path resolution, profiling, waiting and analysis, as measured by the
            // Stopwatch.
            result.Duration = testTimer.Elapsed;

            testContext.ResultSink.AddResult(result);
        }

        /// <summary>
        /// Copies only the top-level files, overwriting existing ones; the target name is the
        /// source path with sourceDir and one separator stripped, and a file that fails to copy is
        /// skipped silently.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destDir)
        {
            string[] sourceFiles = Directory.GetFiles(sourceDir);
            foreach (string file in sourceFiles)
            {
                string destFile = Path.Combine(destDir, file.Substring(sourceDir.Length + 1));
                try
                {
                    File.Copy(file, destFile, true);
                }
                catch (Exception)
                {
                }
            }
        }     

        public void Cleanup()
        {
        }

        /// <summary>
        /// Stop, abort, pause and resume requests do nothing to a test already inside Run.
        /// </summary>
        public void StopTestRun()
        {
        }

        public void AbortTestRun()
        {
        }

        public void PauseTestRun()
        {
        }

        public void ResumeTestRun()
        {
        }

        /// <summary>
        /// Each derived adapter inspects the two result XML files and reports pass or fail plus the
        /// failure text.
        /// </summary>
        abstract public void AnalyseProfilerResults(string summaryFileName, string fullFileName, out  bool testPassed, out string errorMessage);

        /// <summary>
        /// Applies the verdict: pass sets Passed, fail sets Failed and copies errorMessage; an
        /// exception from the analysis propagates to Run's catch.
        /// </summary>
        protected void FormProfilerResult(ProfilerTestResult result, string summaryFileName, string fullFileName)
        {
            bool testPassed;
            string errorMessage;

            AnalyseProfilerResults(summaryFileName, fullFileName,
                out testPassed, out errorMessage);

            if (testPassed)
                result.Outcome = TestOutcome.Passed;
            else
            {
                result.Outcome = TestOutcome.Failed;
                result.ErrorMessage = errorMessage;
            }
        }
    }
}

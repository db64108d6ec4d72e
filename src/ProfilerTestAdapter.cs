/*
 * Runs one profiler test: it opens the test's AQtime project, selects its profiler, starts
 * profiling into two XML report files in a fresh temporary directory, optionally runs a
 * TestComplete project, then waits for profiling to end and the reports to appear. Each outcome,
 * pass or failure, is recorded in a ProfilerTestResult that is handed to the test context's result
 * sink. Subclasses supply AnalyseProfilerResults, which is called last, after the result is marked
 * Passed and its file paths are set. Initialize should run before Run so the result carries the
 * run id.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;

using Microsoft.VisualStudio.TestTools.Common;
using Microsoft.VisualStudio.TestTools.TestAdapter;
using Microsoft.VisualStudio.TestTools.Execution;

namespace AQtime.VSI.Tests
{
	[SuppressMessage ("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
	public abstract class ProfilerTestAdapter : MarshalByRefObject, ITestAdapter
	{	
		/// <summary>
		/// Byte pattern searched for in each report file; FixInvalidStylesheetLinks patches one
		/// byte of its first match.
		/// </summary>
		private static readonly byte[] STYLESHEET_FIX = new byte[] {0x3c, 0x3f, 0x78, 0x6d, 0x6c, 0x3a, 0x73, 0x74, 0x79, 0x6c, 0x65, 0x73, 0x68, 0x65, 0x65, 0x74};

		private IRunContext runContext;
		/// <summary>
		/// Run id stamped on every result; stays Guid.Empty when the context, its RunConfig or its
		/// TestRun is null.
		/// </summary>
		private Guid guidRunId;
		/// <summary>
		/// How long a test may run before it fails: Visual Studio's default test timeout.
		/// </summary>
		private static readonly TimeSpan TestTimeout = TimeSpan.FromMinutes (30);
	
		/// <summary>
		/// Called once the reports exist and are patched; an exception thrown here deletes the
		/// result directory and turns the outcome into Failed.
		/// </summary>
		protected abstract void AnalyseProfilerResults (ProfilerTestResult result, string summaryFileName, string fullFileName);

		public ProfilerTestAdapter ()
		{
		}	
		
		#region ITestAdapter Members

		public void Initialize (IRunContext testContext)
		{
			runContext = testContext;
			guidRunId = Guid.Empty;
			if (runContext != null && runContext.RunConfig != null && runContext.RunConfig.TestRun != null)
			{
				guidRunId = runContext.RunConfig.TestRun.Id;
			}
		}

		public void PreTestRunFinished (IRunContext runContext)
		{
		}

		public void ReceiveMessage (object obj)
		{
		}
		#endregion

		#region IBaseAdapter Members

		public void Run (ITestElement testElement, ITestContext testContext)
		{
			ProfilerTestElement test = (ProfilerTestElement) testElement;

			ProfilerTestResult result = new ProfilerTestResult (new ComputerInfo (Environment.MachineName), guidRunId, test);

			System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

			try
			{
				result.StartTime = DateTime.UtcNow;

				stopwatch.Start ();

				// Checked only when a TestComplete project is set; an empty string skips both this
				// check and the later TestComplete run.
				int processId = 0;
				if (test.TestCompleteProject != String.Empty &&
					!TestCompleteConnector.CheckTestCompleteProject (test.TestCompleteProject, out processId))
					throw new System.ApplicationException (String.Format ("TestComplete is not installed or file {0} is not TestComplete Project", test.TestCompleteProject));
				

				using (AQtimeConnector connector = new AQtimeConnector ())
				{	
					// GetTempFileName creates an empty file with a unique name; deleting it and
					// creating a directory at that path yields a unique directory for the two
					// reports.
					string resultDir = Path.GetTempFileName ();
					File.Delete (resultDir);
					Directory.CreateDirectory (resultDir);
					
					try
					{

						if (!connector.Integration.OpenProject (test.AQtimeProject))	
                            throw new System.ApplicationException ("Cannot open the AQtime project: " + test.AQtimeProject);

						if (!connector.Integration.SelectProfiler (test.AQtimeProfiler.ProfilerName))
							throw new System.ApplicationException ("Cannot select the profiler: " + test.AQtimeProfiler);

						string summaryFile = resultDir + @"\summary.xml";
						string resultFile = resultDir + @"\full.xml";
						if (!connector.Integration.Start (summaryFile, resultFile))
							throw new System.ApplicationException ("Cannnot run the profiler: " + test.AQtimeProfiler);
					
						
						if (test.TestCompleteProject != String.Empty)
						{
							// Blocks until the TestComplete process exits while AQtime keeps
							// profiling.
							using (System.Diagnostics.Process procTC = TestCompleteConnector.RunTestComplete (test.TestCompleteProject))
								procTC.WaitForExit ();
						}

						// Polls once a second until profiling ends and then until both report
						// files exist, as long as the test has run for less than TestTimeout.
						while (connector.Integration.ProfilingStarted)
						{
							if (stopwatch.Elapsed > TestTimeout)
								throw new System.ApplicationException ("The profiler did not stop in time: " + test.AQtimeProfiler);
							System.Threading.Thread.Sleep (1000);
						}

						while (!File.Exists (summaryFile) || !File.Exists (resultFile))
						{
							if (stopwatch.Elapsed > TestTimeout)
								throw new System.ApplicationException ("The profiler did not write the result files in time: " + test.AQtimeProfiler);
							System.Threading.Thread.Sleep (1000);
						}
	
						FixInvalidStylesheetLinks (summaryFile);
						FixInvalidStylesheetLinks (resultFile);					
						
						result.Outcome = TestOutcome.Passed;
						result.ResultDirectory = resultDir;
						result.SummaryFilePath = summaryFile;
						result.FullResultFilePath = resultFile;

						this.AnalyseProfilerResults (result, summaryFile, resultFile);
				
					}
					catch (Exception ex)
					{
						// Removes the partial reports before the outer catch records the failure;
						// failures before the directory exists leave nothing to delete.
						Directory.Delete (resultDir, true);
						throw ex;
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including the timeouts above, becomes a Failed outcome with the
				// exception message as both error text and stderr.
				result.Outcome = TestOutcome.Failed;
				result.ErrorMessage = ex.Message;
				result.StdErr = ex.Message;
			}
			finally
			{
				stopwatch.Stop ();

				result.EndTime = DateTime.UtcNow;
				result.Duration = stopwatch.Elapsed;
			}

			testContext.ResultSink.AddResult (result);
		}

		public void Cleanup ()
		{
		}

		#endregion	

		#region ITmi Members

		public void StopTestRun ()
		{
		}

		public void AbortTestRun ()
		{
		}

		public void PauseTestRun ()
		{
		}

		public void ResumeTestRun ()
		{
		}

		#endregion
		/// <summary>
		/// Reads the whole file, scans for the first occurrence of STYLESHEET_FIX and overwrites
		/// the byte at offset 5 of that match with '-' in place; the file length is unchanged and
		/// later occurrences are left alone.
		/// </summary>
		private void FixInvalidStylesheetLinks(string fileName)
		{
			using (FileStream fileStream = new FileStream(fileName, FileMode.Open))
			{
				byte[] data = new byte[fileStream.Length];
				fileStream.Read (data, 0, data.Length);

				// <?xml:stylesheet -> <?xml-stylesheet
				for (int i = 0 ; i < data.Length - STYLESHEET_FIX.Length ; ++i)
				{
					bool found = true;
					for (int j = 0; j < STYLESHEET_FIX.Length ; ++j)
					{
						if (data[i+j] != STYLESHEET_FIX[j])
						{
							found = false;
							break;
						}
					}
					if (found)
					{
						fileStream.Position = i + 5;
						fileStream.WriteByte ((byte) '-');
						break;
					}
				}

			}
		}
	}
}

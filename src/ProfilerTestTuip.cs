/*
 * Opens profiler test results in Visual Studio tool windows. InvokeResultViewer keeps one summary
 * window per result id in a static table shared by all instances, taking a new tool window id from
 * a counter the first time a result is shown and reusing it afterwards; CloseResultViewer drops
 * the table entry.
 */
namespace AQtime.VSI.Tests
{
	using System;
	using System.Collections;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;

	using Microsoft.VisualStudio.Shell;
	using Microsoft.VisualStudio.Shell.Interop;

	using Microsoft.VisualStudio.TestTools.Common;
	using Microsoft.VisualStudio.TestTools.Vsip;

	public class ProfilerTestTuip : BaseTuip, SAQtimeTestService
	{
		#region Static Members
		[SuppressMessage ("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
		private static Hashtable resultWindowMapping = new Hashtable ();
		/// <summary>
		/// Next tool window id; it only increases, so an id freed by CloseResultViewer is not
		/// handed out again.
		/// </summary>
		private static int idNext = 0;
		#endregion

		public ProfilerTestTuip (IServiceProvider serviceProvider) : base(serviceProvider)
		{
		}		

		#region Overriden ITuip members
		[SuppressMessage ("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
		public override void InvokeResultViewer (TestResultMessage result)
		{
			ProfilerTestResult profilerResult = result as ProfilerTestResult;
			// Results of other types, or whose summary file no longer exists, are silently
			// ignored.
			if (profilerResult == null || !File.Exists (profilerResult.SummaryFilePath))
				return;

			int window;
			if (resultWindowMapping.ContainsKey (result.Id))
			{
				window = (int)resultWindowMapping[result.Id];
			}
			else
			{
				window = idNext++;
			}


			// With create set to true, the window for this id is created if it does not exist yet.
			ToolWindowPane toolWindow = AQtimeTestPackage.Instance.FindToolWindow
				(typeof (ProfilerSummaryWindowHost), window, true);			

			ProfilerSummaryWindowHost host = toolWindow as ProfilerSummaryWindowHost;
			ProfilerSummaryWindow summaryWindow = host.Window as ProfilerSummaryWindow;
			summaryWindow.LoadResult (profilerResult);
			host.Caption = result.TestName;

			((IVsWindowFrame) host.Frame).Show ();	
			
			// Recorded only after the window is shown, so a failure above leaves no entry and the
			// next call for this result takes a new id.
			if (!resultWindowMapping.ContainsKey (result.Id))
			{
				resultWindowMapping.Add (result.Id, window);
			}
		}

		[SuppressMessage ("Microsoft.Usage", "CA2202:DoNotDisposeObjectsMultipleTimes", MessageId = "System.Collections.IList.Remove(System.Object)")]
		public override void CloseResultViewer (TestResultMessage result)
		{
			resultWindowMapping.Remove (result.Id);
		}

		public override IRunConfigurationCustomEditor RunConfigurationEditor
		{
			get
			{
                return null;
			}
		}

		#endregion
	}	
}

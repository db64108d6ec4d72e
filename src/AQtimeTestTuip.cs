/*
 * Opens and closes profiler test results in Visual Studio tool windows hosted by
 * ProfilerSummaryWindowHost. A static dictionary maps each result id to a tool window instance id,
 * so reopening a result reuses its window, while a static counter hands out ids for unseen
 * results. No custom run configuration editor is offered.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TestTools.Vsip;
using Microsoft.VisualStudio.TestTools.Common;
using Microsoft.VisualStudio.TestTools.Exceptions;
using System.Windows.Forms;

namespace AQtime.VSI.Tests
{
    internal sealed class AQtimeTestTuip : BaseTuip, SAQtimeTestService
    {
        /// <summary>
        /// Shared by all instances; entries are added after a window is shown and never removed
        /// here.
        /// </summary>
        internal static Dictionary<TestResultId, int> ResultWindowMapping = new Dictionary<TestResultId, int>();

        public AQtimeTestTuip(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        public override void InvokeResultViewer(TestResultMessage resultMessage)
        {
            ProfilerTestResult profilerResult = resultMessage as ProfilerTestResult;
            if (profilerResult == null)
                return;

            // Validate input parameters
            if (profilerResult.Test == null)
                return;

            // Get The summaryWindow
            int summaryId;
            // A result shown before gets its old window id; otherwise the next counter value is
            // used, e.g. the first new result gets 0 and the next gets 1.
            if (!ResultWindowMapping.TryGetValue(profilerResult.Id, out summaryId))
                summaryId = m_idNext++;


            // create is true, so a tool window is made when this id has none yet.
            var profilerWindow = AQtimeTestPackage.Instance.FindToolWindow(typeof(ProfilerSummaryWindowHost),
                summaryId, true);
            ProfilerSummaryWindow profilerSummaryWindow = profilerWindow.Window as ProfilerSummaryWindow;
            if(profilerSummaryWindow == null || profilerWindow.Frame == null)
                throw new EqtException(Properties.Resources.ResultWindowCouldNotBeCreated);

            // Start profiler viewer
            profilerSummaryWindow.LoadResult(profilerResult);
            ((IVsWindowFrame)profilerWindow.Frame).SetProperty((int)__VSFPROPID.VSFPROPID_Caption, profilerResult.Test.Name);
            ((IVsWindowFrame)profilerWindow.Frame).Show();

            // Recorded only after the window was loaded and shown, so an exception above leaves no
            // mapping although the counter has already advanced.
            if (!ResultWindowMapping.ContainsKey(profilerResult.Id))
                ResultWindowMapping.Add(profilerResult.Id, summaryId);
        }
        private static int m_idNext = 0;

        public override void CloseResultViewer(TestResultMessage resultMessage)
        {
            ProfilerTestResult profilerResult = resultMessage as ProfilerTestResult;
            // Unlike InvokeResultViewer, which returns quietly, this throws for a non-profiler
            // result or one without a test.
            if (profilerResult == null || profilerResult.Test == null)
                throw new ArgumentException("resultMessage");
            
            // Get The summaryWindow
            if (ResultWindowMapping.ContainsKey(profilerResult.Id))
            {
                int currentId = ResultWindowMapping[profilerResult.Id];
                // create is false, so a window that was never created yields nothing to close.
                var toolWindow = AQtimeTestPackage.Instance.FindToolWindow(typeof(ProfilerSummaryWindowHost),
                    currentId, false);
                var host = toolWindow as ProfilerSummaryWindowHost;
                if (host != null)
                    ((IVsWindowFrame)host.Frame).CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_NoSave);
            }
        }

        public override IRunConfigurationCustomEditor RunConfigurationEditor
        {
            // Null means the run configuration editor has no custom page for these tests.
            get { return null; }
        }

    }
}

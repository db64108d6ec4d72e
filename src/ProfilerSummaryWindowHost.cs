/*
 * Tool window pane tied to the package instance that hosts one ProfilerSummaryWindow, created on
 * first access to Window and reused afterwards; the Guid attribute identifies this tool window
 * type to Visual Studio.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using System.Windows.Forms;

namespace AQtime.VSI.Tests
{
    [Guid("FB9C7D2B-F5D5-4be3-9A10-4D0974401660")]
    public class ProfilerSummaryWindowHost : ToolWindowPane
    {
        private ProfilerSummaryWindow window;

        public ProfilerSummaryWindowHost()
            : base(AQtimeTestPackage.Instance)
        {
        }

        public override IWin32Window Window
        {
            get
            {
                if (window == null)
                    window = new ProfilerSummaryWindow();
                return window;
            }
        }
    }
}

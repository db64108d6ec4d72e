using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AQtime.VSI.Tests
{
    /// <summary>
    /// The result viewer's window: shows the text of a result's summary report.
    /// </summary>
    public class ProfilerSummaryWindow : UserControl
    {
        private const string NoResultsMessage = "There are no profiling results for this location.";

        private TextBox tbSummary;

        public ProfilerSummaryWindow()
        {
            tbSummary = new TextBox();
            tbSummary.Multiline = true;
            tbSummary.ReadOnly = true;
            tbSummary.ScrollBars = ScrollBars.Both;
            tbSummary.WordWrap = false;
            tbSummary.Dock = DockStyle.Fill;
            Controls.Add(tbSummary);
            Size = new Size(500, 350);
        }

        /// <summary>
        /// Shows the summary report of the result, or a message when the result has none.
        /// </summary>
        public void LoadResult(ProfilerTestResult result)
        {
            string summaryFile = result.SummaryFilePath;
            if (string.IsNullOrEmpty(summaryFile) || !File.Exists(summaryFile))
                tbSummary.Text = NoResultsMessage;
            else
                tbSummary.Text = File.ReadAllText(summaryFile);
        }
    }
}

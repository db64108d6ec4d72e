/*
 * Fails a profiler test when any MoreInfoText element in the summary XML holds one of five
 * category values; otherwise the test passes.
 */
using System.Xml;

namespace AQtime.VSI.Tests
{
    /// Derived adapters should analyze profiler results
    /// in case of failed results we also should write failed reasons
    class PlatformComplianceTestAdapter : AQtimeTestAdapter
    {
        public PlatformComplianceTestAdapter()
        {

        }

        public override void AnalyseProfilerResults(string summaryFileName,
                                                string fullFileName,
                                                out bool testPassed,
                                                out string errorMessage)
        {
            // Defaults to pass, so a summary with no matching MoreInfoText passes.
            testPassed = true;
            errorMessage = string.Empty;

            // for example parse XML result file
            using (XmlReader reader = XmlReader.Create(summaryFileName))
            {
                // Streams the summary file forward-only instead of loading the whole document.
                while (reader.Read())
                {
                    if (reader.Name == "MoreInfoText")
                    {
                        string value = reader.ReadString();
                        // Exact, case-sensitive comparison; any other value is ignored and
                        // scanning goes on.
                        switch (value)
                        {
                            case "Special Requirements":
                            case "Non-functional":
                            case "Unsupported":
                            case "Unknown":
                            case "Obsolete":
                                {
                                    testPassed = false;
                                    errorMessage = "One or more invalid routines found.";
                                    // The first match ends the scan, and the message names neither
                                    // the routine nor the category.
                                    return;
                                }
                            default:
                                break;
                        }
                    }
                }
            }
        }
    }
}

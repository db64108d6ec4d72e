/*
 * Memory-profiler adapter that judges a run from its summary XML. The test passes unless an
 * element named LiveObjects holds an integer above zero, which fails it with a leak message and
 * stops reading.
 */
using System;
using System.IO;
using System.Xml;

namespace AQtime.VSI.Tests
{
    /// <summary>
    /// Represents a test adapter for memory profiler.
    /// </summary>
    class AllocationTestAdapter : AQtimeTestAdapter 
    {
        public AllocationTestAdapter()
        {
        }

        public override void AnalyseProfilerResults(string summaryFileName, string fullFileName,
            out bool testPassed, out string errorMessage)
        {
            testPassed = true;
            errorMessage = string.Empty;
            using (XmlReader reader = XmlReader.Create(summaryFileName))
            {
                // Matching text must parse as an integer, or Convert.ToInt32 throws
                // FormatException out of this method.
                while (reader.Read())
                    if (reader.Name == "LiveObjects" && Convert.ToInt32(reader.ReadString()) > 0)
                    {
                        testPassed = false;
                        errorMessage = "One or more leaks found.";
                        break;
                    }
            }
        }
    }
}

/*
 * These xUnit facts cover the rules under the jobs: which profiler names a test element accepts
 * and the adapter each maps to, and the path and TestComplete checks a run makes before profiling.
 * They also cover path resolution, stylesheet link repair, the pass or fail analysis of each
 * profiler's summary, where a result keeps its report files, and the viewer's edge cases. Most
 * facts call the package's static helpers or an adapter directly. The run, store and view facts go
 * through Host, as JobTests does.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using AQtime.VSI.Tests.Example;
using Microsoft.VisualStudio.TestTools.Common;
using Microsoft.VisualStudio.TestTools.Exceptions;
using Xunit;

namespace AQtime.VSI.Tests.UnitTests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// This is the XML namespace of a saved test element. The element built by hand below sets
        /// its attributes in it.
        /// </summary>
        private const string TestNamespace = "http://fensarex.com/schemas/VisualStudio/AQtimeTest/2008/05";
        private readonly Host host = new Host();

        [Fact]
        public void TestElement_KnowsOnlyItsProfilersAndTheirAdapters()
        {
            ProfilerTestElement test = Files.NewTest("Resource Profiler", "p.aqt", "u.pjs", "d");
            // A profiler name outside ProfilerNames is refused, and the old value stays in place.
            Assert.Throws<ArgumentException>(() => test.Profiler = "Unknown Profiler");
            Assert.Equal("Resource Profiler", test.Profiler);

            // An element with no attributes loads as empty strings plus the first profiler name.
            // This overwrites the values set before.
            XmlDocument document = new XmlDocument();
            XmlElement element = document.CreateElement("ProfilerTestElement", TestNamespace);
            test.Load(element, null);
            Assert.Equal(new[] { "", "", "", AQtimeTestConsts.ProfilerNames[0] }, new[] { test.AQtimeProject, test.TestCompleteProject, test.Description, test.Profiler });

            // Profiler names are matched case-sensitively, so the lower-case name makes Load throw
            // an EqtException or a subclass of it.
            element.SetAttribute("Profiler", TestNamespace, "resource profiler");
            Assert.ThrowsAny<EqtException>(() => test.Load(element, null));
            // A saved file edited to hold an unknown profiler makes the example program's edit
            // command return 1.
            string saved = File.ReadAllText(Files.WriteTests(Files.NewTest("Resource Profiler", "", "", "")));
            string unknown = Files.Write(Files.NewFolder(), "unknown.aqtimetest", saved.Replace("Resource Profiler", "Unknown"));
            Assert.Equal(1, Program.Main(new[] { "edit", unknown }));

            // Each profiler's Adapter is a type name that Type.GetType resolves. In ProfilerNames
            // order, the profilers map to the platform compliance, allocation and resource
            // adapters.
            Assert.Equal(new[] { "PlatformComplianceTestAdapter", "AllocationTestAdapter", "ResourceTestAdapter" },
                AQtimeTestConsts.ProfilerNames.Select(name => Type.GetType(Files.NewTest(name, "", "", "").Adapter).Name));

            // Clone carries all four values over to the copy.
            ProfilerTestElement copy = (ProfilerTestElement)Files.NewTest("Allocation Profiler", "p.aqt", "u.pjs", "d").Clone();
            Assert.Equal(new[] { "Allocation Profiler", "p.aqt", "u.pjs", "d" }, new[] { copy.Profiler, copy.AQtimeProject, copy.TestCompleteProject, copy.Description });
        }

        [Fact]
        public void Run_RefusesProjectsFoundNowhereAndUiTestProjectsThatFailTheCheck()
        {
            string folder = Files.NewFolder();
            // found.aqt sits next to the test file, so its relative name resolves there.
            // nowhere.aqt exists nowhere, and its error says it was looked for in more than one
            // place.
            Files.Write(folder, "found.aqt", "");
            // This project file is XML but fails CheckTestCompleteProject, so the second test's
            // error names it.
            Files.Write(folder, "wrong.pjs", "<Nodes><Node name=\"root\"><Prp name=\"signature\" value=\"{00000000-0000-0000-0000-000000000000}\"/><Prp name=\"version\" value=\"7\"/></Node></Nodes>");
            string file = Path.Combine(folder, "paths.aqtimetest");
            host.Tip.Save(new ITestElement[]
            {
                Files.NewTest("Allocation Profiler", "nowhere.aqt", "", ""),
                Files.NewTest("Allocation Profiler", "found.aqt", "wrong.pjs", ""),
                Files.NewTest("Allocation Profiler", "found.aqt", "", ""),
            }, file, null);

            var results = host.Run(file);
            Assert.StartsWith("AQtime project file \"nowhere.aqt\" was found neither in the", results[0].ErrorMessage);
            Assert.StartsWith("TestComplete is not installed or file", results[1].ErrorMessage);
            Assert.EndsWith("wrong.pjs is not TestComplete Project", results[1].ErrorMessage);
            // The third test passes both path checks and fails only after them, with the
            // activation message. This shows the path checks run first.
            Assert.Equal("Unmanaged activation is not supported", results[2].ErrorMessage);
            Assert.All(results, r => Assert.Equal(TestOutcome.Error, r.Outcome));
        }

        [Fact]
        public void CheckTestCompleteProject_AcceptsSignedVersionsFourToNineAndNonXml()
        {
            string folder = Files.NewFolder();
            // Each call writes a project file with the given signature and version under a new
            // name, so every call makes its own file.
            Func<string, string, string> project = (signature, number) => Files.Write(folder, Guid.NewGuid() + ".pjs",
                "<Nodes><Node name=\"root\"><Prp name=\"signature\" value=\"" + signature + "\"/><Prp name=\"version\" value=\"" + number + "\"/></Node></Nodes>");
            const string suite = "{24B6FA0B-0143-461A-9758-AEB9E9A9428B}", single = "{362A8EE5-675E-43A9-869D-06ECE80B0CB4}";
            // version is passed by ref, and each accepted check sets it.
            int version = 0;

            // Both signatures are accepted. The major version number (4 from "4.0", 9 from "9.1")
            // must lie from 4 to 9, so 10 and 3 fail. Any other signature fails, and so does a
            // file that doesn't exist.
            Assert.True(TestCompleteConnector.CheckTestCompleteProject(project(suite, "4.0"), ref version));
            Assert.Equal(4, version);
            Assert.True(TestCompleteConnector.CheckTestCompleteProject(project(single, "9.1"), ref version));
            Assert.Equal(9, version);
            Assert.False(TestCompleteConnector.CheckTestCompleteProject(project(suite, "10.0"), ref version));
            Assert.False(TestCompleteConnector.CheckTestCompleteProject(project(single, "3.0"), ref version));
            Assert.False(TestCompleteConnector.CheckTestCompleteProject(project("{0}", "7.0"), ref version));
            Assert.False(TestCompleteConnector.CheckTestCompleteProject(Path.Combine(folder, "missing.pjs"), ref version));
            // A file that isn't XML is accepted and reported as version 3.
            Assert.True(TestCompleteConnector.CheckTestCompleteProject(Files.Write(folder, "old.mds", "not xml"), ref version));
            Assert.Equal(3, version);
        }

        [Fact]
        public void MakeAbsolutePath_ResolvesLeadingPartsAgainstTheBase()
        {
            // Each leading ".." drops one folder from the base: C:\a\b\ less one folder is C:\a,
            // which gives C:\a\x\f.txt. A leading ".\" keeps the base, whether or not the base
            // ends in a separator.
            Assert.Equal("C:\\a\\x\\f.txt", Utils.MakeAbsolutePath("..\\x\\f.txt", "C:\\a\\b\\"));
            Assert.Equal("C:\\a\\b\\f.txt", Utils.MakeAbsolutePath(".\\f.txt", "C:\\a\\b"));
            // A path starting with "/" is left as it is, and an empty base leaves the path
            // unchanged.
            Assert.Equal("/root\\f.txt", Utils.MakeAbsolutePath("/root\\f.txt", "C:\\a"));
            Assert.Equal("x\\f.txt", Utils.MakeAbsolutePath("x\\f.txt", ""));
            // When the ".." parts climb past what the base holds, the result is just the base and
            // the path combined, unresolved.
            Assert.Equal(Path.Combine("C:\\a", "..\\..\\f.txt"), Utils.MakeAbsolutePath("..\\..\\f.txt", "C:\\a"));
        }

        [Fact]
        public void FixInvalidStylesheetLinks_FixesTheFirstLinkOnly()
        {
            string file = Files.Write(Files.NewFolder(), "summary.xml", "<?xml:stylesheet href=\"a.xsl\"?><?xml:stylesheet href=\"b.xsl\"?><r/>");
            // Only the first xml:stylesheet instruction is turned into the standard xml-stylesheet
            // form. Later ones stay as they were.
            AQtimeTestAdapter.FixInvalidStylesheetLinks(file);
            Assert.Equal("<?xml-stylesheet href=\"a.xsl\"?><?xml:stylesheet href=\"b.xsl\"?><r/>", File.ReadAllText(file));
        }

        [Fact]
        public void Analyses_FailOnLeaksErrorsAndInvalidRoutines()
        {
            string folder = Files.NewFolder();
            Func<string, string, Tuple<bool, string>> analyse = (profiler, summary) =>
            {
                // The adapter is created from the type name in the test's Adapter. Each call
                // overwrites the same summary.xml in one folder.
                AQtimeTestAdapter adapter = (AQtimeTestAdapter)Activator.CreateInstance(Type.GetType(Files.NewTest(profiler, "", "", "").Adapter));
                bool passed;
                string message;
                adapter.AnalyseProfilerResults(Files.Write(folder, "summary.xml", summary), null, out passed, out message);
                return Tuple.Create(passed, message);
            };

            // Allocation fails when any LiveObjects value is above zero and ignores Errors. A pass
            // gives an empty message.
            Assert.Equal(Tuple.Create(false, "One or more leaks found."), analyse("Allocation Profiler", "<r><LiveObjects>0</LiveObjects><LiveObjects>2</LiveObjects></r>"));
            Assert.Equal(Tuple.Create(true, ""), analyse("Allocation Profiler", "<r><LiveObjects>0</LiveObjects><Errors>3</Errors></r>"));
            // Resource works the same way on Errors and ignores LiveObjects.
            Assert.Equal(Tuple.Create(false, "One or more errors found."), analyse("Resource Profiler", "<r><Errors>0</Errors><Errors>1</Errors></r>"));
            Assert.Equal(Tuple.Create(true, ""), analyse("Resource Profiler", "<r><Errors>0</Errors><LiveObjects>3</LiveObjects></r>"));
            // Platform Compliance fails on any MoreInfoText holding one of these statuses, even
            // next to a Supported one. It passes on Supported alone.
            foreach (string status in new[] { "Special Requirements", "Non-functional", "Unsupported", "Unknown", "Obsolete" })
                Assert.Equal(Tuple.Create(false, "One or more invalid routines found."), analyse("Platform Compliance", "<r><MoreInfoText>Supported</MoreInfoText><MoreInfoText>" + status + "</MoreInfoText></r>"));
            Assert.Equal(Tuple.Create(true, ""), analyse("Platform Compliance", "<r><MoreInfoText>Supported</MoreInfoText></r>"));
        }

        [Fact]
        public void Result_KeepsReportFilesOnlyWhereItHasThem()
        {
            // This result is made without SetResults, so it has no report folder.
            ProfilerTestResult bare = new ProfilerTestResult(Environment.MachineName, Guid.NewGuid(), Files.NewTest("Allocation Profiler", "", "", ""));
            string stored = Path.Combine(Files.NewFolder(), "bare.results.xml");
            host.StoreResults(stored, new[] { bare });
            // Storing it writes neither report attribute, and it loads back with an empty
            // SummaryFilePath.
            Assert.DoesNotContain("SummaryFileName", File.ReadAllText(stored));
            Assert.DoesNotContain("ResultDirectory", File.ReadAllText(stored));
            Assert.Equal("", ((ProfilerTestResult)host.LoadResults(stored).Single()).SummaryFilePath);

            // An empty folder is refused.
            Assert.Throws<ArgumentException>(() => bare.SetResults("", "summary.xml", "results.xml"));
            string folder = Path.GetDirectoryName(Files.NewResult("<s/>").SummaryFilePath);
            // A folder given with a trailing separator yields a path with a single separator
            // before the file name.
            bare.SetResults(folder + Path.DirectorySeparatorChar, "summary.xml", "results.xml");
            Assert.Equal(folder + Path.DirectorySeparatorChar + "summary.xml", bare.SummaryFilePath);

            // Clone copies the report files into another folder, keeping their content.
            ProfilerTestResult copy = (ProfilerTestResult)bare.Clone();
            Assert.NotEqual(folder, Path.GetDirectoryName(copy.SummaryFilePath));
            Assert.Equal("<s/>", File.ReadAllText(copy.SummaryFilePath));
        }

        [Fact]
        public void Viewer_SaysWhenThereAreNoResultsAndClosesOnlyProfilerResults()
        {
            ProfilerTestElement test = Files.NewTest("Allocation Profiler", "", "", "");
            test.Name = "empty-" + Guid.NewGuid().ToString("N");
            // A result with no report folder shows the fixed no-results text in its viewer.
            ProfilerTestResult empty = new ProfilerTestResult(Environment.MachineName, Guid.NewGuid(), test);
            host.View(new[] { empty });
            Form window = Files.ViewerOf(empty);
            Assert.Equal("There are no profiling results for this location.", Files.Find<TextBox>(window, null).Text);
            host.Tuip.CloseResultViewer(empty);

            // CloseResultViewer refuses a message that isn't a ProfilerTestResult. It also refuses
            // a ProfilerTestResult made with the parameterless constructor.
            Assert.Throws<ArgumentException>(() => host.Tuip.CloseResultViewer(new OtherResult()));
            Assert.Throws<ArgumentException>(() => host.Tuip.CloseResultViewer(new ProfilerTestResult()));
        }

        /// <summary>
        /// This is a result message of another type, used only to check the refusal.
        /// </summary>
        private sealed class OtherResult : TestResultMessage
        {
        }
    }
}

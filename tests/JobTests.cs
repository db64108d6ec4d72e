/*
 * These xUnit facts drive the package through Host: siting and service lookup, editing a test file
 * in its editor pane, saving and loading tests, running them through their adapters, storing and
 * reloading results, and showing results in the viewer. Each fact makes its own files in fresh
 * temp folders through Files. It checks the outcome on those files, on the WinForms controls or on
 * the returned results. The assembly attribute keeps facts from running at the same time. ViewerOf
 * and the form count check both read Application.OpenForms, which all facts share.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AQtime.VSI.Tests;
using AQtime.VSI.Tests.Example;
using Microsoft.VisualStudio.TestTools.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AQtime.VSI.Tests.UnitTests
{
    /// <summary>
    /// One test a job, through the package as the start joins it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each fact, so every fact gets a fresh Host.
        /// </summary>
        private readonly Host host = new Host();

        [Fact]
        public void Start_SitedPackageRegistersItsEditorFactoryAndOffersTheTuip()
        {
            // The package registers exactly one editor factory. The service it offers for
            // SAQtimeTestService is the same object as the tuip the host uses.
            Assert.IsType<AQtimeTestEditorFactory>(Assert.Single(host.Package.EditorFactories));
            object service = ((IServiceProvider)host.Package).GetService(typeof(SAQtimeTestService));
            Assert.Equal("AQtimeTestTuip", service.GetType().Name);
            Assert.Same(service, host.Tuip);
        }

        [Fact]
        public void Edit_ShowsTheTestWritesChangesAndSavesOnClose()
        {
            // One test goes into a fresh file, and the editor must show all four of its values in
            // the named controls.
            string file = Files.WriteTests(Files.NewTest("Resource Profiler", "p.aqt", "u.pjs", "old"));
            var pane = host.OpenEditor(file);
            Control editor = (Control)pane.Window;
            TextBox description = Files.Find<TextBox>(editor, "tbDescription");
            ComboBox profiler = Files.Find<ComboBox>(editor, "cbProfiler");
            Assert.Equal("old", description.Text);
            Assert.Equal(AQtimeTestConsts.ProfilerNames, profiler.Items.Cast<string>());
            Assert.Equal("Resource Profiler", profiler.SelectedItem);
            Assert.Equal("p.aqt", Files.Find<TextBox>(editor, "tbAQtimeProject").Text);
            Assert.Equal("u.pjs", Files.Find<TextBox>(editor, "tbTestCompleteProject").Text);
            // A test that was just loaded is not dirty, and the pane's user context carries the
            // editor's help keyword.
            Assert.False(pane.IsDirty);
            Assert.Equal("AQtime.AQtimeTest.Editor", Host.HelpKeyword(pane));

            // Changing the controls writes into the test being edited at once, before any save,
            // and marks the pane dirty.
            description.Text = "new";
            profiler.SelectedItem = "Allocation Profiler";
            Files.Find<TextBox>(editor, "tbAQtimeProject").Text = "q.aqt";
            ProfilerTestElement test = (ProfilerTestElement)pane.TestInEditing;
            Assert.Equal(new[] { "new", "Allocation Profiler", "q.aqt" }, new[] { test.Description, test.Profiler, test.AQtimeProject });
            Assert.True(pane.IsDirty);

            // The form is shown and then closed. Reopening the same file reads the new values
            // back, which shows that closing the editor saved the test to its file.
            Form window = editor.FindForm();
            window.Show();
            window.Close();
            Control reopened = (Control)host.OpenEditor(file).Window;
            Assert.Equal("new", Files.Find<TextBox>(reopened, "tbDescription").Text);
            Assert.Equal("Allocation Profiler", Files.Find<ComboBox>(reopened, "cbProfiler").SelectedItem);
            Assert.Equal("q.aqt", Files.Find<TextBox>(reopened, "tbAQtimeProject").Text);
        }

        [Fact]
        public void TestFiles_SavedTestsLoadBackWithTheirValuesNamedAfterTheFile()
        {
            // Two tests are saved with one ProjectData object and then loaded with that same
            // object.
            string file = Path.Combine(Files.NewFolder(), "pair.aqtimetest");
            ProjectData project = new ProjectData();
            host.Tip.Save(new ITestElement[] { Files.NewTest("Platform Compliance", "a.aqt", "a.pjs", "first"), Files.NewTest("Resource Profiler", "b.aqt", "", "second") }, file, project);

            // Loaded tests keep their saved order and values, including an empty
            // TestCompleteProject. Each test takes the file name without its extension as its
            // name, the file path as its storage, and the ProjectData passed to Load.
            ProfilerTestElement[] tests = host.Tip.Load(file, project, null).Cast<ProfilerTestElement>().ToArray();
            Assert.Equal(new[] { "first", "second" }, tests.Select(t => t.Description));
            Assert.Equal(new[] { "Platform Compliance", "Resource Profiler" }, tests.Select(t => t.Profiler));
            Assert.Equal(new[] { "a.aqt", "b.aqt" }, tests.Select(t => t.AQtimeProject));
            Assert.Equal(new[] { "a.pjs", "" }, tests.Select(t => t.TestCompleteProject));
            Assert.All(tests, t => Assert.Equal(new object[] { "pair", file, project }, new object[] { t.Name, t.Storage, t.ProjectData }));
        }

        [Fact]
        public void Run_ReportsThePathErrorOfEachTestThroughItsAdapter()
        {
            // The first test's AQtime project is a lone space, which counts as not specified. The
            // second test names an absolute path in a folder that exists but doesn't hold the
            // file.
            string missing = Path.Combine(Files.NewFolder(), "missing.aqt");
            string file = Files.WriteTests(Files.NewTest("Allocation Profiler", " ", "", "empty"), Files.NewTest("Resource Profiler", missing, "", "missing"));

            var results = host.Run(file);
            // One result comes back per test, in file order. Each result is an Error holding its
            // own path message.
            Assert.Equal(2, results.Count);
            Assert.All(results, r => Assert.Equal(TestOutcome.Error, r.Outcome));
            Assert.Equal("Path to AQtime project is not specified.", results[0].ErrorMessage);
            Assert.Equal(string.Format("AQtime project file \"{0}\" not found.", missing), results[1].ErrorMessage);
        }

        [Fact]
        public void KeepResults_StoredResultGivesBackItsReportFiles()
        {
            // A result whose report folder holds a summary and a full report is stored and then
            // loaded back.
            ProfilerTestResult result = Files.NewResult("<Summary>kept</Summary>");
            string stored = Path.Combine(Files.NewFolder(), "run.results.xml");
            host.StoreResults(stored, new[] { result });

            ProfilerTestResult loaded = (ProfilerTestResult)Assert.Single(host.LoadResults(stored));
            Assert.Equal(result.Id, loaded.Id);
            Assert.Equal(result.Test.Name, loaded.Test.Name);
            // The loaded result points into another folder, yet both report files match byte for
            // byte. So storing carries the reports along instead of referring to the old folder.
            Assert.NotEqual(Path.GetDirectoryName(result.SummaryFilePath), Path.GetDirectoryName(loaded.SummaryFilePath));
            Assert.Equal(File.ReadAllBytes(result.SummaryFilePath), File.ReadAllBytes(loaded.SummaryFilePath));
            Assert.Equal(File.ReadAllBytes(result.FullResultFilePath), File.ReadAllBytes(loaded.FullResultFilePath));
        }

        [Fact]
        public void View_ShowsTheSummaryUnderTheTestNameReusesItsWindowAndCloses()
        {
            // The viewer opens as a form titled with the test name. Its text box shows the summary
            // file's text unchanged.
            ProfilerTestResult result = Files.NewResult("<Summary>shown</Summary>");
            host.View(new[] { result });
            Form window = Files.ViewerOf(result);
            Assert.Equal("<Summary>shown</Summary>", Files.Find<TextBox>(window, null).Text);

            // Viewing the same result again opens no new form and keeps the same window.
            int open = Application.OpenForms.Count;
            host.View(new[] { result });
            Assert.Equal(open, Application.OpenForms.Count);
            Assert.Same(window, Files.ViewerOf(result));

            // Closing the viewer through the tuip disposes its form.
            host.Tuip.CloseResultViewer(result);
            Assert.True(window.IsDisposed);
        }
    }
}

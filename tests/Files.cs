/*
 * Helpers shared by the unit tests. NewFolder gives each caller a new empty folder under the temp
 * path, and WriteTests and NewResult each use one, so no two calls share files. Find and ViewerOf
 * then locate the WinForms controls and forms that the editor and the result viewer open.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.Common;

namespace AQtime.VSI.Tests.UnitTests
{
    /// <summary>
    /// Makes the tests' files, tests and results, and finds their windows.
    /// </summary>
    internal static class Files
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each call makes a new, empty
        /// folder. Nothing here deletes these folders.
        /// </summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "aqtime-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static ProfilerTestElement NewTest(string profiler, string aqtimeProject, string uiTestProject, string description)
        {
            ProfilerTestElement test = new ProfilerTestElement();
            test.Profiler = profiler;
            test.AQtimeProject = aqtimeProject;
            test.TestCompleteProject = uiTestProject;
            test.Description = description;
            return test;
        }

        /// <summary>
        /// All the given tests go into one file in a fresh folder. They are saved by a new
        /// AQtimeTestTip with null project data.
        /// </summary>
        public static string WriteTests(params ProfilerTestElement[] tests)
        {
            string file = Path.Combine(NewFolder(), "tests.aqtimetest");
            new AQtimeTestTip().Save(tests, file, null);
            return file;
        }

        public static string Write(string folder, string name, string text)
        {
            string file = Path.Combine(folder, name);
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// A result whose report folder holds the given summary and a full report.
        /// </summary>
        public static ProfilerTestResult NewResult(string summary)
        {
            // The unique name matters because ViewerOf finds the viewer by a window title equal to
            // the test name.
            ProfilerTestElement test = NewTest("Allocation Profiler", "p.aqt", "", "");
            test.Name = "result-" + Guid.NewGuid().ToString("N");
            string folder = NewFolder();
            Write(folder, "summary.xml", summary);
            Write(folder, "results.xml", "<Results />");
            ProfilerTestResult result = new ProfilerTestResult(Environment.MachineName, Guid.NewGuid(), test);
            result.SetResults(folder, "summary.xml", "results.xml");
            return result;
        }

        /// <summary>
        /// The first control of the type below the parent, with the name when one is given.
        /// </summary>
        public static T Find<T>(Control parent, string name) where T : Control
        {
            // The search is depth first. A child that doesn't match is searched all the way down
            // before its next sibling, so a deeper match under an earlier child wins. A null name
            // matches any control of the type.
            foreach (Control child in parent.Controls)
            {
                T found = child is T && (name == null || child.Name == name) ? (T)child : Find<T>(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static Form ViewerOf(TestResult result)
        {
            // Single throws when no open form, or more than one, has the test's name as its title.
            return Application.OpenForms.Cast<Form>().Single(f => f.Text == result.Test.Name);
        }
    }
}

// The start: does the host's part for the package, what Visual Studio does, and no more.
//   Example edit FILE.aqtimetest   edits the test in the editor that the package registered
//   Example run FILE.aqtimetest    runs its tests, prints and stores their results, shows them
//   Example view RESULTS           shows stored results again
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TestTools.Common;
using Microsoft.VisualStudio.TestTools.Execution;
using Microsoft.VisualStudio.TestTools.TestAdapter;
using Microsoft.VisualStudio.TestTools.Tips.TuipPackage;
using Microsoft.VisualStudio.TestTools.Vsip;

namespace AQtime.VSI.Tests.Example
{
    /// <summary>
    /// Loads the package as the host does, and joins its test type's tip, editor, adapters and tuip.
    /// </summary>
    public sealed class Host
    {
        /// <summary>
        /// Takes the first type in the AQtime.VSI.Tests assembly that derives from Package. First
        /// throws when there is none. The type must carry both the test type registration and the
        /// service attribute, or the lines that read them fail on null.
        /// </summary>
        public Host()
        {
            Type packageType = Assembly.Load("AQtime.VSI.Tests").GetTypes().First(t => t.IsSubclassOf(typeof(Package)));
            Registration = packageType.GetCustomAttribute<RegisterTestTypeAttribute>();
            ServiceType = packageType.GetCustomAttribute<ProvideServiceForTestTypeAttribute>().ServiceType;
            Package = (Package)Activator.CreateInstance(packageType, true);
            // Siting runs the package's Initialize, so editor factories and services added there
            // exist before OpenEditor or Tuip look for them.
            Package.SetSite(new Site());
            // The tip is made with the registered type's parameterless constructor, apart from the
            // package. Run, the editor's loading and the save on close all use this one instance.
            Tip = (ITip)Activator.CreateInstance(Registration.TipType);
        }

        public Package Package { get; private set; }
        public RegisterTestTypeAttribute Registration { get; private set; }
        public Type ServiceType { get; private set; }
        public ITip Tip { get; private set; }

        public BaseTuip Tuip
        {
            // The package is asked again on every read and the answer is cast to BaseTuip. If the
            // package added no service of that type, the result is null.
            get { return (BaseTuip)((IServiceProvider)Package).GetService(ServiceType); }
        }

        /// <summary>
        /// Opens the file's test, or a new one, in the registered editor, sited in a window; closing
        /// the window saves the test.
        /// </summary>
        public TuipEditorWindowPane OpenEditor(string file)
        {
            // From here on, file is a full path, so the test's Storage, the existence checks and
            // the save all use the same name.
            file = TestFile(file);
            // The factory must be exactly the registered type, so a subclass does not match. First
            // throws when no such factory was registered.
            IVsEditorFactory factory = Package.EditorFactories.First(f => f.GetType() == Registration.EditorFactoryType);
            IntPtr view, data;
            string caption;
            Guid commandUI;
            int flags;
            // Passing IntPtr.Zero as the existing document data asks the factory for fresh data.
            // The view and the data come back as COM pointers.
            factory.CreateEditorInstance(0, file, null, null, 0, IntPtr.Zero, out view, out data, out caption, out commandUI, out flags);
            TuipEditorWindowPane pane = (TuipEditorWindowPane)Marshal.GetObjectForIUnknown(view);
            // The managed pane has already been taken from the view pointer, so both returned
            // references are released and neither pointer is used again.
            Marshal.Release(view);
            Marshal.Release(data);
            pane.LoadTest(LoadOrCreateTest(file));

            WindowFrame frame = new WindowFrame(pane);
            // The factory's caption is appended to the bare file name to form the window title.
            frame.SetProperty((int)__VSFPROPID.VSFPROPID_Caption, Path.GetFileName(file) + caption);
            frame.Form.KeyPreview = true;
            frame.Form.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.F1)
                    MessageBox.Show(frame.Form, "Help keyword: " + HelpKeyword(pane), "Help");
            };
            frame.Form.FormClosed += delegate
            {
                // A test whose file does not exist yet is saved even when unchanged, so opening a
                // new name and closing the window writes the file.
                if (pane.IsDirty || !File.Exists(file))
                    Tip.Save(new ITestElement[] { pane.TestInEditing }, file, null);
            };
            return pane;
        }

        /// <summary>
        /// The F1 keyword that the editor put in its user context.
        /// </summary>
        public static string HelpKeyword(TuipEditorWindowPane pane)
        {
            string name, keyword;
            // Reads attribute 0 named keyword without searching child contexts; the returned name
            // is not needed.
            pane.UserContext.GetAttribute(0, "keyword", 0, out name, out keyword);
            return keyword;
        }

        /// <summary>
        /// The full path of a file of the registered test type.
        /// </summary>
        private string TestFile(string file)
        {
            // Path.GetExtension includes the dot, so the registered extensions must include it
            // too. Case is ignored: A.AQTIMETEST matches .aqtimetest.
            if (!Registration.Extensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase))
                throw new ArgumentException("No test type is registered for the files of " + file + ".");
            return Path.GetFullPath(file);
        }

        private ITestElement LoadOrCreateTest(string file)
        {
            if (File.Exists(file))
                return Tip.Load(file, null, null).Cast<ITestElement>().First();
            // A new test takes its name from the file name without its extension and keeps the
            // full path as its Storage.
            ITestElement test = (ITestElement)Activator.CreateInstance(Registration.TestElementType);
            test.Name = Path.GetFileNameWithoutExtension(file);
            test.Storage = file;
            return test;
        }

        /// <summary>
        /// Runs each test of the file through the adapter that it names, deployed in the file's folder.
        /// </summary>
        public List<TestResult> Run(string file)
        {
            file = TestFile(file);
            // One context serves every test in the file, so all adapters share the deployment
            // folder and post into one result list.
            RunContext context = new RunContext(Path.GetDirectoryName(file));
            foreach (ITestElement test in Tip.Load(file, null, null))
            {
                // Each test names its adapter by type name, and Type.GetType throws when that type
                // cannot be found. A new adapter is made and initialized for every test.
                ITestAdapter adapter = (ITestAdapter)Activator.CreateInstance(Type.GetType(test.Adapter, true));
                adapter.Initialize(context);
                adapter.Run(test, context);
            }
            // Holds whatever the adapters posted through the sink, in posting order, so there need
            // not be one result per test.
            return context.Results;
        }

        public static string ResultsPath(string file)
        {
            // Only the last extension is replaced: tests/a.aqtimetest gives tests/a.results.xml.
            return Path.ChangeExtension(file, ".results.xml");
        }

        public void StoreResults(string path, IEnumerable<TestResult> results)
        {
            new XmlTestWriter().Write(path, results.ToArray());
        }

        public TestResult[] LoadResults(string path)
        {
            // Every stored item must be a TestResult, or Cast throws.
            return new XmlTestReader().Read(path).Cast<TestResult>().ToArray();
        }

        public void View(IEnumerable<TestResult> results)
        {
            foreach (TestResult result in results)
                Tuip.InvokeResultViewer(result);
        }

        /// <summary>
        /// The host's services; the package asks none of them.
        /// </summary>
        private sealed class Site : Microsoft.VisualStudio.OLE.Interop.IServiceProvider
        {
            public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
            {
                // Every query gets E_NOINTERFACE and a null pointer, so any service the package
                // asks its site for is missing.
                ppvObject = IntPtr.Zero;
                return VSConstants.E_NOINTERFACE;
            }
        }

        private sealed class RunContext : IRunContext, ITestContext, ITestResultSink
        {
            public RunContext(string deploymentFolder)
            {
                RunConfig = new RunConfiguration { TestRun = new TestRun { Id = Guid.NewGuid() } };
                Properties = new Dictionary<string, object> { { "TestDeploymentDir", deploymentFolder } };
                Results = new List<TestResult>();
            }

            public RunConfiguration RunConfig { get; private set; }
            public IDictionary<string, object> Properties { get; private set; }
            public List<TestResult> Results { get; private set; }

            public ITestResultSink ResultSink
            {
                // The context is its own sink, so results the adapters add land in Results.
                get { return this; }
            }

            public void AddResult(TestResultMessage result)
            {
                // Every message must be a TestResult; any other kind makes the cast throw.
                Results.Add((TestResult)result);
            }
        }
    }

    public static class Program
    {
        /// <summary>
        /// Windows Forms and the COM-based editor need a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            string[] commands = { "edit", "run", "view" };
            // The program needs exactly two arguments and a known command. Anything else prints
            // the usage and exits with 2, which is kept apart from 1 for a failed command.
            if (args.Length != 2 || !commands.Contains(args[0]))
            {
                Console.Error.WriteLine("usage: Example edit FILE.aqtimetest | run FILE.aqtimetest | view RESULTS");
                return 2;
            }
            try
            {
                Host host = new Host();
                if (args[0] == "edit")
                {
                    // Runs the message loop on the form that holds the editor's window until it
                    // closes. Its FormClosed handler saves the test before Run returns.
                    Application.Run(((Control)host.OpenEditor(args[1]).Window).FindForm());
                }
                else if (args[0] == "run")
                {
                    List<TestResult> results = host.Run(args[1]);
                    foreach (TestResult result in results)
                        Console.WriteLine("{0}: {1} {2}", result.TestName, result.Outcome, result.ErrorMessage);
                    // The results file is named from the argument as given, so a relative path is
                    // resolved against the current folder.
                    string path = Host.ResultsPath(args[1]);
                    host.StoreResults(path, results);
                    Console.WriteLine("Results stored in " + path);
                    Show(host, results);
                }
                else
                {
                    Show(host, host.LoadResults(args[1]));
                }
                return 0;
            }
            catch (Exception e)
            {
                // Any failure, including a file of the wrong type, is reported by its message only
                // and exits with 1.
                Console.Error.WriteLine("Cannot {0} {1}: {2}", args[0], args[1], e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Opens the results in the viewer and waits until their windows are closed.
        /// </summary>
        private static void Show(Host host, IEnumerable<TestResult> results)
        {
            host.View(results);
            // No message loop runs here, so this pumps events every 20 ms until every open form is
            // closed. If the viewer opened none, it returns at once.
            while (Application.OpenForms.Count > 0)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}

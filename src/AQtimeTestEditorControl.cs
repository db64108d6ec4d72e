/*
 * Windows Forms editor for one profiler test element, with a description box, a profiler drop-down
 * and two project-file paths with browse buttons. LoadTest and HandleChange copy the element's
 * values into the controls through UpdateUI. Each control's change handler writes its value back
 * into the element and then calls HandleChange, so every edit round-trips through the element. The
 * Test property casts whatever test the base editor holds, so only ProfilerTestElement instances
 * work here.
 */
namespace AQtime.VSI.Tests
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.TestTools.Common;
    using Microsoft.VisualStudio.TestTools.Tips.TuipPackage;

    /// <summary>
    /// The class implements the editor control for the test type.
    /// </summary>
    public class AQtimeTestEditorControl : TuipEditorControl
    {
        /// <summary>
        /// Field required by Windows Form Designer.
        /// </summary>
        private IContainer components = null;
        
        private Label lbAQtimeProject;
        private TextBox tbAQtimeProject;
        private Button btAQtimeProject;
        private OpenFileDialog fdAQtimeProject;
        private Button btTestCompleteProject;
        private TextBox tbTestCompleteProject;
        private Label lbTestCompleteProject;
        private OpenFileDialog fdTestCompleteProject;
        private Label lbProfiler;
        private ComboBox cbProfiler;
        private Label lbDescription;
        private TextBox tbDescription;

        /// <summary>
        /// Creates an instance of the class which implements the editor control.
        /// </summary>
        /// <param name="serviceProvider">Service provider provides access to services for the editor.</param>
        public AQtimeTestEditorControl(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            // The combo box exists only after InitializeComponent. The profiler names listed are
            // the ones that ProfilerTestElement.Adapter maps to adapter types.
            InitializeComponent();

            // Fill the profilers list
            for (int p = 0; p < AQtimeTestConsts.ProfilerNames.Length; ++p)
                cbProfiler.Items.Add(AQtimeTestConsts.ProfilerNames[p]);
        }

        /// <summary>
        /// Gets the test element that is currently in the editor.
        /// </summary>
        private ProfilerTestElement Test
        {
            get
            {
                // The cast throws InvalidCastException if the base editor holds any other test
                // type.
                return (ProfilerTestElement)TestInEditing;
            }
        }

        /// <summary>
        /// Update UI with test information
        /// </summary>
        private void UpdateUI()
        {
            // Runs after loading and after every change; after a handler it writes back the values
            // that handler just stored, so controls and element stay equal.
            tbDescription.Text = Test.Description;
            // Profiler only holds a name from ProfilerNames, because the element's setter and Load
            // reject others, and the same list fills the drop-down, so this selects an existing
            // item.
            cbProfiler.SelectedItem = Test.Profiler;
            tbAQtimeProject.Text = Test.AQtimeProject;
            tbTestCompleteProject.Text = Test.TestCompleteProject;
        }

        /// <summary>
        /// Gets the file extension of the test file.
        /// </summary>
        /// <returns>The file extension.</returns>
        public override string FileExtension
        {
            get
            {
                // Must stay equal to the extension registered for the test type in the package's
                // RegisterTestType attribute.
                return ".aqtimetest";
            }
        }
        /// <summary>
        /// Gets the filter name.
        /// </summary>
        /// <returns>The name that appears in the Open File dialog box filter.</returns>
        public override string FilterName
        {
            get
            {
                return "AQtime Test";
            }
        }

        /// <summary>
        /// Loads the test element into the editor.
        /// </summary>
        /// <param name="test">Test element to load into the editor.</param>
        protected override void LoadTest(ITestElement test)
        {
            // IsLoading stays true while the base class loads the test and UpdateUI fills the
            // controls, so the change handlers those assignments trigger run under the flag; the
            // finally clears it even when loading throws.
            IsLoading = true;
            try
            {
                base.LoadTest(test);

                UpdateUI();
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Handles any change to the test in editor.
        /// </summary>
        protected override void HandleChange()
        {
            // Base handling runs first, then the controls are refreshed from the element's current
            // values.
            base.HandleChange();

            UpdateUI();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Components are disposed only on an explicit Dispose; the base class is disposed in
            // both cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbAQtimeProject = new System.Windows.Forms.Label();
            this.tbAQtimeProject = new System.Windows.Forms.TextBox();
            this.btAQtimeProject = new System.Windows.Forms.Button();
            this.fdAQtimeProject = new System.Windows.Forms.OpenFileDialog();
            this.btTestCompleteProject = new System.Windows.Forms.Button();
            this.tbTestCompleteProject = new System.Windows.Forms.TextBox();
            this.lbTestCompleteProject = new System.Windows.Forms.Label();
            this.fdTestCompleteProject = new System.Windows.Forms.OpenFileDialog();
            this.lbProfiler = new System.Windows.Forms.Label();
            this.cbProfiler = new System.Windows.Forms.ComboBox();
            this.lbDescription = new System.Windows.Forms.Label();
            this.tbDescription = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lbAQtimeProject
            // 
            this.lbAQtimeProject.AutoSize = true;
            this.lbAQtimeProject.Location = new System.Drawing.Point(9, 106);
            this.lbAQtimeProject.Name = "lbAQtimeProject";
            this.lbAQtimeProject.Size = new System.Drawing.Size(95, 13);
            this.lbAQtimeProject.TabIndex = 0;
            this.lbAQtimeProject.Text = "AQtime project file:";
            // 
            // tbAQtimeProject
            // 
            this.tbAQtimeProject.Location = new System.Drawing.Point(12, 122);
            this.tbAQtimeProject.Margin = new System.Windows.Forms.Padding(3, 3, 1, 3);
            this.tbAQtimeProject.Name = "tbAQtimeProject";
            this.tbAQtimeProject.Size = new System.Drawing.Size(303, 20);
            this.tbAQtimeProject.TabIndex = 1;
            this.tbAQtimeProject.TextChanged += new System.EventHandler(this.tbAQtimeProject_TextChanged);
            // 
            // btAQtimeProject
            // 
            this.btAQtimeProject.Location = new System.Drawing.Point(318, 122);
            this.btAQtimeProject.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.btAQtimeProject.Name = "btAQtimeProject";
            this.btAQtimeProject.Size = new System.Drawing.Size(28, 20);
            this.btAQtimeProject.TabIndex = 2;
            this.btAQtimeProject.Text = "...";
            this.btAQtimeProject.Click += new System.EventHandler(this.btAQtimeProject_Click);
            // 
            // fdAQtimeProject
            // 
            this.fdAQtimeProject.DefaultExt = "aqt";
            this.fdAQtimeProject.Filter = "AQtime projects|*.aqt|All files|*.*";
            this.fdAQtimeProject.Title = "Open AQtime project";
            // 
            // btTestCompleteProject
            // 
            this.btTestCompleteProject.Location = new System.Drawing.Point(318, 173);
            this.btTestCompleteProject.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.btTestCompleteProject.Name = "btTestCompleteProject";
            this.btTestCompleteProject.Size = new System.Drawing.Size(28, 20);
            this.btTestCompleteProject.TabIndex = 5;
            this.btTestCompleteProject.Text = "...";
            this.btTestCompleteProject.Click += new System.EventHandler(this.btTestCompleteProject_Click);
            // 
            // tbTestCompleteProject
            // 
            this.tbTestCompleteProject.Location = new System.Drawing.Point(12, 173);
            this.tbTestCompleteProject.Margin = new System.Windows.Forms.Padding(3, 3, 1, 3);
            this.tbTestCompleteProject.Name = "tbTestCompleteProject";
            this.tbTestCompleteProject.Size = new System.Drawing.Size(303, 20);
            this.tbTestCompleteProject.TabIndex = 4;
            this.tbTestCompleteProject.TextChanged += new System.EventHandler(this.tbTestCompleteProject_TextChanged);
            // 
            // lbTestCompleteProject
            // 
            this.lbTestCompleteProject.AutoSize = true;
            this.lbTestCompleteProject.Location = new System.Drawing.Point(9, 157);
            this.lbTestCompleteProject.Name = "lbTestCompleteProject";
            this.lbTestCompleteProject.Size = new System.Drawing.Size(126, 13);
            this.lbTestCompleteProject.TabIndex = 3;
            this.lbTestCompleteProject.Text = "TestComplete project file:";
            // 
            // fdTestCompleteProject
            // 
            this.fdTestCompleteProject.DefaultExt = "mds";
            this.fdTestCompleteProject.Filter = "TestComplete projects (*.mds)|*.mds|TestComplete project suites (*.pjs)|*.pjs|Al" +
                "l files|*.*";
            this.fdTestCompleteProject.Title = "Open TestComplete project";
            // 
            // lbProfiler
            // 
            this.lbProfiler.AutoSize = true;
            this.lbProfiler.Location = new System.Drawing.Point(9, 58);
            this.lbProfiler.Name = "lbProfiler";
            this.lbProfiler.Size = new System.Drawing.Size(74, 13);
            this.lbProfiler.TabIndex = 6;
            this.lbProfiler.Text = "Select profiler:";
            // 
            // cbProfiler
            // 
            this.cbProfiler.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbProfiler.FormattingEnabled = true;
            this.cbProfiler.Location = new System.Drawing.Point(12, 74);
            this.cbProfiler.Name = "cbProfiler";
            this.cbProfiler.Size = new System.Drawing.Size(334, 21);
            this.cbProfiler.TabIndex = 7;
            this.cbProfiler.SelectedIndexChanged += new System.EventHandler(this.cbProfiler_SelectedIndexChanged);
            // 
            // lbDescription
            // 
            this.lbDescription.AutoSize = true;
            this.lbDescription.Location = new System.Drawing.Point(9, 9);
            this.lbDescription.Name = "lbDescription";
            this.lbDescription.Size = new System.Drawing.Size(85, 13);
            this.lbDescription.TabIndex = 8;
            this.lbDescription.Text = "Test description:";
            // 
            // tbDescription
            // 
            this.tbDescription.Location = new System.Drawing.Point(12, 25);
            this.tbDescription.Name = "tbDescription";
            this.tbDescription.Size = new System.Drawing.Size(334, 20);
            this.tbDescription.TabIndex = 9;
            this.tbDescription.TextChanged += new System.EventHandler(this.tbDescription_TextChanged);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(354, 266);
            this.Controls.Add(this.tbDescription);
            this.Controls.Add(this.lbDescription);
            this.Controls.Add(this.cbProfiler);
            this.Controls.Add(this.lbProfiler);
            this.Controls.Add(this.btTestCompleteProject);
            this.Controls.Add(this.tbTestCompleteProject);
            this.Controls.Add(this.lbTestCompleteProject);
            this.Controls.Add(this.btAQtimeProject);
            this.Controls.Add(this.tbAQtimeProject);
            this.Controls.Add(this.lbAQtimeProject);
            this.Name = "Form1";
            this.Text = "Form1";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Windows Form Designer generated code

        #region Helper functions

        // This method will generate relative path if there are common directories or an absolute path otherwise
        // dirRelativeTo is the path  which the new path may be relative to
        private static string MakePathRelative(string path, string dirRelativeTo)
        {
            // Check if drives are the same
            string oldRoot = System.IO.Path.GetPathRoot(path);
            // GetPathRoot gives null only for a null path, which is returned unchanged.
            if (oldRoot == null)
                return path;

            // Remove separator chars because otherwise we will find an empty array element at the end
            if (2 < oldRoot.Length && 
                0 == String.Compare(oldRoot, System.IO.Path.GetPathRoot(dirRelativeTo), true))
            {
                if (dirRelativeTo[dirRelativeTo.Length - 1] == '\\')
                    dirRelativeTo = dirRelativeTo.Substring(0, dirRelativeTo.Length - 1);

                // trailBackslash records whether path ended in a backslash, so the result can end
                // the same way.
                bool trailBackslash = (path[path.Length - 1] == '\\');
                if (trailBackslash)
                    path = path.Substring(0, path.Length - 1);
                
                string[] dirTo = path.Split(new char[] { '\\' });
                string[] dirFrom = dirRelativeTo.Split(new char[] { '\\' });

                // Find common root
                int level;
                // level ends at the count of leading parts that match ignoring case. Each
                // remaining base part becomes one ..\ and the remaining path parts are appended.
                // Example: C:\a\b\f.txt against C:\a\c\ splits into [C:,a,b,f.txt] and [C:,a,c],
                // level is 2, and the result is ..\b\f.txt.
                for (level = 0; level < dirTo.Length && level < dirFrom.Length; level++)
                {
                    if (0 != String.Compare(dirTo[level], dirFrom[level], true))
                        break;
                }

                // Add relative '..' folders
                string path2 = "";
                for (int i = level; i < dirFrom.Length; i++)
                    path2 += "..\\";

                // Build path to the file
                for (int i = level; i < dirTo.Length; i++)
                    path2 += dirTo[i] + '\\';

                // Empty when path is the base directory itself; for example, C:\a against C:\a\
                // both split to [C:,a] with level 2.
                if (path2 == "")
                    return ".";

                // Remove final '\'
                if (!trailBackslash)
                    path2 = path2.Substring(0, path2.Length - 1);

                return path2;
            }

            // Reached for a different root, compared ignoring case, or for a root of two
            // characters or fewer, such as C: or an empty root.
            return path;
        }

        /// <summary>
        /// Show AQtime project file selection dialog
        /// </summary>
        private void btAQtimeProject_Click(object sender, EventArgs e)
        {
            // Cancel leaves the box alone; OK puts the chosen full file name into it, and its
            // TextChanged handler then stores that name in the test.
            if (fdAQtimeProject.ShowDialog() == DialogResult.OK)
                tbAQtimeProject.Text = fdAQtimeProject.FileName;
        }

        private void tbAQtimeProject_TextChanged(object sender, EventArgs e)
        {
            // Fires on every keystroke and dialog pick, so the element always holds the box's
            // current text.
            Test.AQtimeProject = tbAQtimeProject.Text;

            HandleChange();
        }

        private void btTestCompleteProject_Click(object sender, EventArgs e)
        {
            if (fdTestCompleteProject.ShowDialog() == DialogResult.OK)
                tbTestCompleteProject.Text = fdTestCompleteProject.FileName;
        }

        private void tbTestCompleteProject_TextChanged(object sender, EventArgs e)
        {
            Test.TestCompleteProject = tbTestCompleteProject.Text;

            HandleChange();
        }

        private void cbProfiler_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is one of the ProfilerNames strings; a null selection would make the
            // Profiler setter throw ArgumentException.
            Test.Profiler = cbProfiler.SelectedItem as string;
            HandleChange();
        }

        private void tbDescription_TextChanged(object sender, EventArgs e)
        {
            Test.Description = tbDescription.Text;
            HandleChange();
        }

        #endregion

        /// <summary>
        /// Called by our inherited Initialize function when the user context is being updated.
        /// </summary>
        protected override int OnUpdateUserContext(IVsUserContext userContext, uint cookie)
        {
            // Adds the F1 help keyword for this editor and marks the user context dirty so the new
            // attribute is picked up; S_OK reports success.
            userContext.AddAttribute(VSUSERCONTEXTATTRIBUTEUSAGE.VSUC_Usage_LookupF1, "keyword", "AQtime.AQtimeTest.Editor");
            userContext.SetDirty(1);
            return VSConstants.S_OK;
        }
    }
}

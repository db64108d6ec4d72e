/*
 * Windows Forms editor for a profiler test element, hosted in Visual Studio's test editor. Binding
 * runs both ways: UpdateUI copies the element's description, profiler and project paths into the
 * controls, and each control's change handler writes its value back to the element and calls
 * HandleChange, which notifies the base class and calls UpdateUI again. The constructor fills the
 * profiler list from AQtimeTestConsts.Profilers, so the list holds ProfilerInfo objects rather
 * than strings.
 */
using System;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TestTools.Common;
using Microsoft.VisualStudio.TestTools.Tips.TuipPackage;

namespace AQtime.VSI.Tests
{
	public class ProfilerTestEditorControl : TuipEditorControl
	{		
		private System.ComponentModel.IContainer components ;

		#region Public Constructors
		/// <summary>
		/// Public default constructor.
		/// </summary>
		public ProfilerTestEditorControl ( Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider ) : base ( serviceProvider )
		{
			InitializeComponent ();

			// Items are the ProfilerInfo objects themselves, so SelectedItem can be assigned from
			// and cast back to the element's AQtimeProfiler.
			for (int i = 0; i < AQtimeTestConsts.Profilers.Length; ++i)
			{
				cbProfiler.Items.Add (AQtimeTestConsts.Profilers[i]);
			}
		}

		#endregion

		#region Private Properties

		private ProfilerTestElement Test
		{
			get
			{
				// Throws InvalidCastException if the editor holds an element of another type.
				return (ProfilerTestElement) this.TestInEditing;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Update the controls on the UI based on the contents of the test.
		/// </summary>
		private void UpdateUI ()
		{
			this.tbDescription.Text = this.Test.Description;
			this.cbProfiler.SelectedItem = this.Test.AQtimeProfiler;
			this.tbAQtimeProject.Text = this.Test.AQtimeProject;
			this.tbTestCompleteProject.Text = this.Test.TestCompleteProject;
		}

		#endregion Private Methods

		#region Overriden IVsWindowPane members

		protected override int OnUpdateUserContext(IVsUserContext userContext, uint cookie)
		{
			// Registers the F1 help keyword for this editor and marks the context as changed.
			userContext.AddAttribute (VSUSERCONTEXTATTRIBUTEUSAGE.VSUC_Usage_LookupF1, "keyword", "AQtime.AQtimeTest.Editor");
			userContext.SetDirty (1);

			return VSConstants.S_OK;
		}


		#endregion

		#region Overriden ITuipEditor members
	
		public override string FileExtension
		{
			get
			{
				return AQtimeTestConsts.StorageFileExtension;
			}
		}

		public override string FilterName
		{
			get
			{
				return AQtimeTestConsts.StorageFilterName;
			}
		}


		protected override void LoadTest ( ITestElement test )
		{
			// The flag stays set while UpdateUI fills the controls, whose change handlers write
			// back to the element; the finally clears it even if loading throws.
			this.IsLoading = true;
			try
			{
				base.LoadTest (test);
				this.UpdateUI();
			}
			finally
			{
				this.IsLoading = false;
			}
		}

		protected override void HandleChange()
		{
			base.HandleChange ();
			// Handlers reach here after writing a value, and UpdateUI then writes the same values
			// back; the cycle ends because assigning an unchanged Text or SelectedItem raises no
			// further change event.
			this.UpdateUI();
		}

		#endregion

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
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
			this.fdTestCompleteProject.Filter = "TestComplete projects|*.mds|All files|*.*";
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
			// ProfilerTestEditorControl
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
		#endregion

		private System.Windows.Forms.Label lbAQtimeProject;
		private System.Windows.Forms.TextBox tbAQtimeProject;
		private System.Windows.Forms.Button btAQtimeProject;
		private System.Windows.Forms.OpenFileDialog fdAQtimeProject;
		private System.Windows.Forms.Button btTestCompleteProject;
		private System.Windows.Forms.TextBox tbTestCompleteProject;
		private System.Windows.Forms.Label lbTestCompleteProject;
		private System.Windows.Forms.OpenFileDialog fdTestCompleteProject;
		private System.Windows.Forms.Label lbProfiler;
		private System.Windows.Forms.ComboBox cbProfiler;
		private System.Windows.Forms.Label lbDescription;
		private System.Windows.Forms.TextBox tbDescription;

		private void btAQtimeProject_Click(object sender, EventArgs e)
		{
			if (this.fdAQtimeProject.ShowDialog () == System.Windows.Forms.DialogResult.OK)
			{
				// Setting Text raises TextChanged, which stores the path on the element; the
				// TestComplete button works the same way.
				this.tbAQtimeProject.Text = fdAQtimeProject.FileName;
			}
		}

		private void btTestCompleteProject_Click(object sender, EventArgs e)
		{
			if (this.fdTestCompleteProject.ShowDialog () == System.Windows.Forms.DialogResult.OK)
			{
				this.tbTestCompleteProject.Text = fdTestCompleteProject.FileName;
			}
		}

		private void tbAQtimeProject_TextChanged(object sender, EventArgs e)
		{
			this.Test.AQtimeProject = this.tbAQtimeProject.Text;
			HandleChange ();
		}

		private void tbTestCompleteProject_TextChanged(object sender, EventArgs e)
		{
			this.Test.TestCompleteProject = this.tbTestCompleteProject.Text;
			HandleChange ();
		}

		private void cbProfiler_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedItem is null when nothing is selected, and the cast passes the null through.
			this.Test.AQtimeProfiler = (ProfilerInfo) cbProfiler.SelectedItem;
			HandleChange ();
		}

		private void tbDescription_TextChanged(object sender, EventArgs e)
		{
			this.Test.Description = tbDescription.Text;
			HandleChange ();
		}
	}
}

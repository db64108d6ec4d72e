/*
 * Supplies the editor for AQtime test documents: CreateEditor builds an AQtimeTestEditorControl
 * from the inherited service provider and wraps it in a TuipEditorWindowPane.
 */
using System;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TestTools.Vsip;
using Microsoft.VisualStudio.TestTools.Tips.TuipPackage;
using System.Runtime.InteropServices;
namespace AQtime.VSI.Tests
{
	[Guid("4CE8D5FC-7707-4619-B989-3ADF9F867680")]
	public class AQtimeTestEditorFactory : EditorFactory
	{
		public AQtimeTestEditorFactory()
		{
		}

		protected override string EditorCaption
		{
			// An empty caption and an empty command-UI Guid are returned unconditionally.
			get { return string.Empty; }
		}
		protected override Guid GuidCmdUI
		{
			get { return Guid.Empty; }
		}

		protected override WindowPane CreateEditor(string monikerDocument)
		{
			AQtimeTestEditorControl editorControl = new AQtimeTestEditorControl(VSServiceProvider);
			// The pane is keyed by this class's Guid attribute.
			return new TuipEditorWindowPane(typeof(AQtimeTestEditorFactory).GUID, editorControl, VSServiceProvider);
		}
	}
}

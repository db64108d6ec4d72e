// Stand-in for Visual Studio 2008's test-type framework: the test type's registration, its UI
// service (tuip), its editor factory and the editor's pane and control. Only what the package's
// files and the example call, doing the host's work plainly.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TestTools.Common;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.TestTools.Vsip
{
    public interface IRunConfigurationCustomEditor
    {
    }

    /// <summary>
    /// The test type's UI service: it shows results.
    /// </summary>
    public abstract class BaseTuip
    {
        protected BaseTuip(IServiceProvider serviceProvider)
        {
        }

        public abstract void InvokeResultViewer(TestResultMessage resultMessage);
        public abstract void CloseResultViewer(TestResultMessage resultMessage);
        public abstract IRunConfigurationCustomEditor RunConfigurationEditor { get; }
    }

    /// <summary>
    /// Registers a test type: its test element, tip and editor factory, and the extensions of its files.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RegisterTestTypeAttribute : Attribute
    {
        public RegisterTestTypeAttribute(Type testElementType, Type tipType, Type editorFactoryType, int id,
            string[] extensions, int[] iconIds, int nameId, int editorCaptionId)
        {
            TestElementType = testElementType;
            TipType = tipType;
            EditorFactoryType = editorFactoryType;
            Id = id;
            Extensions = extensions;
            IconIds = iconIds;
            NameId = nameId;
            EditorCaptionId = editorCaptionId;
        }

        public Type TestElementType { get; private set; }
        public Type TipType { get; private set; }
        public Type EditorFactoryType { get; private set; }
        public int Id { get; private set; }
        public string[] Extensions { get; private set; }
        public int[] IconIds { get; private set; }
        public int NameId { get; private set; }
        public int EditorCaptionId { get; private set; }
    }

    /// <summary>
    /// Names the service that the package offers for a test type: the test type's tuip.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideServiceForTestTypeAttribute : Attribute
    {
        public ProvideServiceForTestTypeAttribute(Type testElementType, Type serviceType)
        {
            TestElementType = testElementType;
            ServiceType = serviceType;
        }

        public Type TestElementType { get; private set; }
        public Type ServiceType { get; private set; }
    }
}

namespace Microsoft.VisualStudio.TestTools.Tips.TuipPackage
{
    /// <summary>
    /// An editor factory: the host asks it for an editor's pane through IVsEditorFactory.
    /// </summary>
    public abstract class EditorFactory : IVsEditorFactory
    {
        protected IOleServiceProvider VSServiceProvider { get; private set; }

        protected abstract string EditorCaption { get; }
        protected abstract Guid GuidCmdUI { get; }
        protected abstract WindowPane CreateEditor(string monikerDocument);

        public int SetSite(IOleServiceProvider psp)
        {
            VSServiceProvider = psp;
            return VSConstants.S_OK;
        }

        public int CreateEditorInstance(uint grfCreateDoc, string pszMkDocument, string pszPhysicalView, IVsHierarchy pvHier,
            uint itemid, IntPtr punkDocDataExisting, out IntPtr ppunkDocView, out IntPtr ppunkDocData,
            out string pbstrEditorCaption, out Guid pguidCmdUI, out int pgrfCDW)
        {
            WindowPane pane = CreateEditor(pszMkDocument);
            ppunkDocView = Marshal.GetIUnknownForObject(pane);
            ppunkDocData = Marshal.GetIUnknownForObject(pane);
            pbstrEditorCaption = EditorCaption;
            pguidCmdUI = GuidCmdUI;
            pgrfCDW = 0;
            return VSConstants.S_OK;
        }

        public int Close()
        {
            return VSConstants.E_NOTIMPL;
        }

        public int MapLogicalView(ref Guid rguidLogicalView, out string pbstrPhysicalView)
        {
            pbstrPhysicalView = null;
            return VSConstants.E_NOTIMPL;
        }
    }

    /// <summary>
    /// The pane of a test editor: the host loads a test into it and saves the test it edits.
    /// </summary>
    public class TuipEditorWindowPane : WindowPane
    {
        private readonly TuipEditorControl control;

        public TuipEditorWindowPane(Guid editorFactoryGuid, TuipEditorControl control, IOleServiceProvider serviceProvider)
            : base(null)
        {
            this.control = control;
        }

        public override IWin32Window Window
        {
            get { return control; }
        }

        public ITestElement TestInEditing
        {
            get { return control.TestInEditing; }
        }

        /// <summary>
        /// True once the test was changed after it was loaded.
        /// </summary>
        public bool IsDirty
        {
            get { return control.IsDirty; }
        }

        /// <summary>
        /// The editor's user context, made when the pane is sited in its frame.
        /// </summary>
        public IVsUserContext UserContext { get; private set; }

        public void LoadTest(ITestElement test)
        {
            control.LoadTestElement(test);
        }

        internal override void OnCreate()
        {
            UserContext = new UserContext();
            control.UpdateUserContext(UserContext);
        }
    }

    /// <summary>
    /// The control of a test editor.
    /// </summary>
    public abstract class TuipEditorControl : UserControl
    {
        protected TuipEditorControl(IOleServiceProvider serviceProvider)
        {
        }

        public abstract string FileExtension { get; }
        public abstract string FilterName { get; }

        public ITestElement TestInEditing { get; private set; }

        protected bool IsLoading { get; set; }

        internal bool IsDirty { get; private set; }

        protected virtual void LoadTest(ITestElement test)
        {
            TestInEditing = test;
            IsDirty = false;
        }

        protected virtual void HandleChange()
        {
            if (!IsLoading)
                IsDirty = true;
        }

        protected virtual int OnUpdateUserContext(IVsUserContext userContext, uint cookie)
        {
            return VSConstants.S_OK;
        }

        internal void LoadTestElement(ITestElement test)
        {
            LoadTest(test);
        }

        internal void UpdateUserContext(IVsUserContext userContext)
        {
            OnUpdateUserContext(userContext, 0);
        }
    }

    /// <summary>
    /// A user context: the attributes, such as the F1 keyword, that the host's help looks up.
    /// </summary>
    internal sealed class UserContext : IVsUserContext
    {
        private readonly List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// The usage argument is ignored in this stub, and duplicates are kept.
        /// </summary>
        public int AddAttribute(VSUSERCONTEXTATTRIBUTEUSAGE usage, string szName, string szValue)
        {
            attributes.Add(new KeyValuePair<string, string>(szName, szValue));
            return VSConstants.S_OK;
        }

        public int GetAttribute(int iAttribute, string pszName, int fIncludeChildren, out string pbstrName, out string pbstrValue)
        {
            List<KeyValuePair<string, string>> named = attributes.FindAll(a => pszName == null || a.Key == pszName);
            pbstrName = pbstrValue = null;
            if (iAttribute < 0 || iAttribute >= named.Count)
                return VSConstants.E_INVALIDARG;
            pbstrName = named[iAttribute].Key;
            pbstrValue = named[iAttribute].Value;
            return VSConstants.S_OK;
        }

        public int SetDirty(int fDirty)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// In this stub, removing attributes, counting them and subcontexts give E_NOTIMPL, unlike
        /// the user contexts of Visual Studio.
        /// </summary>
        public int RemoveAttribute(string szName, string szValue)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int AddSubcontext(IVsUserContext pSubCtx, int lPriority, out uint pdwCookie)
        {
            pdwCookie = 0;
            return VSConstants.E_NOTIMPL;
        }

        public int RemoveSubcontext(uint dwCookie)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int CountAttributes(string pszName, int fIncludeChildren, out int pc)
        {
            pc = 0;
            return VSConstants.E_NOTIMPL;
        }

        public int CountSubcontexts(out int pc)
        {
            pc = 0;
            return VSConstants.E_NOTIMPL;
        }

        public int GetSubcontext(int i, out IVsUserContext ppSubCtx)
        {
            ppSubCtx = null;
            return VSConstants.E_NOTIMPL;
        }

        public int IsDirty(out int pfDirty)
        {
            pfDirty = 0;
            return VSConstants.E_NOTIMPL;
        }

        public int Update()
        {
            return VSConstants.E_NOTIMPL;
        }

        public int AdviseUpdate(IVsUserContextUpdate pUpdate, out uint pdwCookie)
        {
            pdwCookie = 0;
            return VSConstants.E_NOTIMPL;
        }

        public int UnadviseUpdate(uint dwCookie)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int GetAttrUsage(int index, int fIncludeChildren, VSUSERCONTEXTATTRIBUTEUSAGE[] pUsage)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int RemoveAllSubcontext()
        {
            return VSConstants.E_NOTIMPL;
        }

        public int GetPriority(out int lPriority)
        {
            lPriority = 0;
            return VSConstants.E_NOTIMPL;
        }

        public int RemoveAttributeIncludeChildren(string szName, string szValue)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int GetAttributePri(int iAttribute, string pszName, int fIncludeChildren, out int piPriority, out string pbstrName, out string pbstrValue)
        {
            piPriority = 0;
            pbstrName = pbstrValue = null;
            return VSConstants.E_NOTIMPL;
        }
    }
}

// Stand-in for Visual Studio 2008's managed package framework: the package, its services, its
// window panes and their frames, and the registration attributes. Only what the package's files
// and the example call, doing the host's work plainly.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio
{
    public static class VSConstants
    {
        public const int S_OK = 0;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
    }
}

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// A package: a service container that the host sites, with its editor factories and tool windows.
    /// </summary>
    public abstract class Package : IServiceContainer
    {
        private readonly ServiceContainer services = new ServiceContainer();
        private readonly List<IVsEditorFactory> editorFactories = new List<IVsEditorFactory>();
        private readonly Dictionary<KeyValuePair<Type, int>, ToolWindowPane> toolWindows = new Dictionary<KeyValuePair<Type, int>, ToolWindowPane>();
        private OLE.Interop.IServiceProvider site;

        /// <summary>
        /// The editor factories that the package registered, for the host.
        /// </summary>
        public IList<IVsEditorFactory> EditorFactories
        {
            get { return editorFactories.AsReadOnly(); }
        }

        /// <summary>
        /// Sites the package in the host, which initializes it.
        /// </summary>
        public int SetSite(OLE.Interop.IServiceProvider serviceProvider)
        {
            site = serviceProvider;
            Initialize();
            return VSConstants.S_OK;
        }

        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// A service the package did not add gives null here, unlike Visual Studio's Package, which
        /// then asks its site.
        /// </summary>
        protected virtual object GetService(Type serviceType)
        {
            if (serviceType == typeof(IServiceContainer))
                return this;
            return services.GetService(serviceType);
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        public void AddService(Type serviceType, object serviceInstance)
        {
            services.AddService(serviceType, serviceInstance);
        }

        /// <summary>
        /// The container has no parent, so a promoted service stays with the package. Visual
        /// Studio's Package proffers it to the host instead.
        /// </summary>
        public void AddService(Type serviceType, object serviceInstance, bool promote)
        {
            services.AddService(serviceType, serviceInstance, promote);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback)
        {
            services.AddService(serviceType, callback);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
        {
            services.AddService(serviceType, callback, promote);
        }

        public void RemoveService(Type serviceType)
        {
            services.RemoveService(serviceType);
        }

        public void RemoveService(Type serviceType, bool promote)
        {
            services.RemoveService(serviceType, promote);
        }

        /// <summary>
        /// This stub only sites the factory and keeps it in a list. Visual Studio's Package
        /// registers it with the shell's editor registry.
        /// </summary>
        protected void RegisterEditorFactory(IVsEditorFactory factory)
        {
            factory.SetSite(site);
            editorFactories.Add(factory);
        }

        /// <summary>
        /// Returns the tool window of this type and id; with create, makes it and its frame when there is none.
        /// </summary>
        public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
        {
            KeyValuePair<Type, int> key = new KeyValuePair<Type, int>(toolWindowType, id);
            ToolWindowPane pane;
            if (toolWindows.TryGetValue(key, out pane) || !create)
                return pane;

            pane = (ToolWindowPane)Activator.CreateInstance(toolWindowType);
            WindowFrame frame = new WindowFrame(pane);
            frame.Form.Disposed += delegate { toolWindows.Remove(key); };
            pane.Frame = frame;
            toolWindows.Add(key, pane);
            return pane;
        }
    }

    public abstract class WindowPane
    {
        /// <summary>
        /// The provider is dropped here, while Visual Studio's WindowPane keeps it to answer
        /// GetService.
        /// </summary>
        protected WindowPane(IServiceProvider provider)
        {
        }

        public virtual IWin32Window Window
        {
            get { return null; }
        }

        /// <summary>
        /// Called when the pane is sited in its frame.
        /// </summary>
        internal virtual void OnCreate()
        {
        }
    }

    public class ToolWindowPane : WindowPane
    {
        private string caption;

        public ToolWindowPane(IServiceProvider provider)
            : base(provider)
        {
        }

        public object Frame { get; set; }

        public string Caption
        {
            get { return caption; }
            set
            {
                caption = value;
                IVsWindowFrame frame = Frame as IVsWindowFrame;
                if (frame != null)
                    frame.SetProperty((int)__VSFPROPID.VSFPROPID_Caption, value);
            }
        }
    }

    /// <summary>
    /// A window frame: a form that hosts a pane's window.
    /// </summary>
    public sealed class WindowFrame : IVsWindowFrame
    {
        public WindowFrame(WindowPane pane)
        {
            Form = new Form();
            Control window = (Control)pane.Window;
            Form.ClientSize = window.Size;
            window.Dock = DockStyle.Fill;
            Form.Controls.Add(window);
            pane.OnCreate();
        }

        public Form Form { get; private set; }

        public int Show()
        {
            Form.Show();
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The save options are ignored and the form just closes, whereas Visual Studio's frame can
        /// first prompt to save.
        /// </summary>
        public int CloseFrame(uint grfSaveOptions)
        {
            Form.Close();
            return VSConstants.S_OK;
        }

        public int SetProperty(int propid, object var)
        {
            if (propid != (int)__VSFPROPID.VSFPROPID_Caption)
                return VSConstants.E_NOTIMPL;
            Form.Text = (string)var;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// From here on, the frame's members only return E_NOTIMPL in this stub, where Visual
        /// Studio's frame carries them out.
        /// </summary>
        public int Hide()
        {
            return VSConstants.E_NOTIMPL;
        }

        public int IsVisible()
        {
            return VSConstants.E_NOTIMPL;
        }

        public int ShowNoActivate()
        {
            return VSConstants.E_NOTIMPL;
        }

        public int SetFramePos(VSSETFRAMEPOS dwSFP, ref Guid rguidRelativeTo, int x, int y, int cx, int cy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int GetFramePos(VSSETFRAMEPOS[] pdwSFP, out Guid pguidRelativeTo, out int px, out int py, out int pcx, out int pcy)
        {
            pguidRelativeTo = Guid.Empty;
            px = py = pcx = pcy = 0;
            return VSConstants.E_NOTIMPL;
        }

        public int GetProperty(int propid, out object pvar)
        {
            pvar = null;
            return VSConstants.E_NOTIMPL;
        }

        public int GetGuidProperty(int propid, out Guid pguid)
        {
            pguid = Guid.Empty;
            return VSConstants.E_NOTIMPL;
        }

        public int SetGuidProperty(int propid, ref Guid rguid)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int QueryViewInterface(ref Guid riid, out IntPtr ppv)
        {
            ppv = IntPtr.Zero;
            return VSConstants.E_NOTIMPL;
        }

        public int IsOnScreen(out int pfOnScreen)
        {
            pfOnScreen = 0;
            return VSConstants.E_NOTIMPL;
        }
    }

    public enum VsDockStyle
    {
        MDI
    }

    public enum ToolWindowOrientation
    {
        Left
    }

    /// <summary>
    /// Keeps its arguments only; Visual Studio's attribute also writes the tool window's registry
    /// entries.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideToolWindowAttribute : Attribute
    {
        public ProvideToolWindowAttribute(Type toolType)
        {
            ToolType = toolType;
        }

        public Type ToolType { get; private set; }
        public VsDockStyle Style { get; set; }
        public ToolWindowOrientation Orientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultRegistryRootAttribute : Attribute
    {
        public DefaultRegistryRootAttribute(string root)
        {
            Root = root;
        }

        public string Root { get; private set; }
    }

    /// <summary>
    /// Names the package's load key; this stand-in keeps the arguments and writes no key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvideLoadKeyAttribute : Attribute
    {
        public ProvideLoadKeyAttribute(string minimumEdition, string productVersion, string productName, string companyName, int resourceId)
        {
            MinimumEdition = minimumEdition;
            ProductVersion = productVersion;
            ProductName = productName;
            CompanyName = companyName;
            ResourceId = resourceId;
        }

        public string MinimumEdition { get; private set; }
        public string ProductVersion { get; private set; }
        public string ProductName { get; private set; }
        public string CompanyName { get; private set; }
        public int ResourceId { get; private set; }
    }
}

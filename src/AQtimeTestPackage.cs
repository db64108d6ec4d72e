/*
 * Visual Studio package that registers the profiler test type with its tip, editor factory,
 * service and a summary tool window through attributes. The constructor adds a creator callback
 * for SAQtimeTestService and stores itself in a static field read by Instance. Initialize later
 * registers the editor factory. The service object, an AQtimeTestTuip bound to this package, is
 * built only when OnCreateService is first asked for that service type.
 */
namespace AQtime.VSI.Tests
{
    using System;
    using System.ComponentModel.Design;
    using System.Runtime.InteropServices;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.TestTools.Common;
    using Microsoft.VisualStudio.TestTools.Tips.TuipPackage;
    using Microsoft.VisualStudio.TestTools.Vsip;
    using IServiceProvider = System.IServiceProvider;
    using OleConstants = Microsoft.VisualStudio.OLE.Interop.Constants;

    [ProvideToolWindowAttribute(typeof(ProfilerSummaryWindowHost), Style = VsDockStyle.MDI, Orientation = ToolWindowOrientation.Left)]
    [Guid("A50005D3-9F32-4e7b-AF25-6362DFD75641")]
    [DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\9.0")]
    [RegisterTestType(typeof(ProfilerTestElement),
                      typeof(AQtimeTestTip),
                      typeof(AQtimeTestEditorFactory),
                      100,
                      new string[] { ".aqtimetest" },
                      new int[] { AQtimeTestConsts.TestIcon },
                      AQtimeTestConsts.TestName,
                      AQtimeTestConsts.TestEditorCaption)]
    [ProvideLoadKey("Professional", "8", "AQtime Test Type", "RalneRex", 500)]
    [ProvideServiceForTestType(typeof(ProfilerTestElement), typeof(SAQtimeTestService))]
    internal sealed class AQtimeTestPackage : Package 
    {
        // The package instance
        static AQtimeTestPackage m_package;

        /// <summary>
        /// Constructor
        /// </summary>
        public AQtimeTestPackage()
        {
            // Add a callback for the service to the service container
            ServiceCreatorCallback callback = new ServiceCreatorCallback(OnCreateService);
            // GetService here is the hiding wrapper below; if no container comes back, the service
            // is never registered and OnCreateService is never reached.
            IServiceContainer container = GetService(typeof(IServiceContainer)) as IServiceContainer; 
            if (container != null)
            {
                // Passing true promotes the service to parent containers, making it visible beyond
                // this package.
                container.AddService(typeof(SAQtimeTestService), callback, true);
            }

            // Instance stays null until a package is constructed; a later construction would
            // replace it.
            m_package = this;
        }

        /// <summary>
        /// Gets package instance
        /// </summary>
        internal static AQtimeTestPackage Instance
        {
            get { return m_package; }
        }

        /// <summary>
        /// Calls the base class's GetService() function, and hides it from the other (non-derived) VsPackage classes and their editors.
        /// </summary>
        internal new object GetService(Type typeService)
        {
            // Because this hides rather than overrides, calls made through a Package reference
            // still reach the base method directly.
            return base.GetService(typeService);
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Registration happens after base.Initialize, once the package is set up.
            AQtimeTestEditorFactory editorFactory = new AQtimeTestEditorFactory();
            // Register the editor factory
            RegisterEditorFactory(editorFactory);
        }

        private object OnCreateService(IServiceContainer container, Type serviceType)
        {
            if (container == null)
                throw new ArgumentNullException("container");

            if (serviceType == null)
                throw new ArgumentNullException("serviceType");

            // Any other service type yields null.
            if (serviceType == typeof(SAQtimeTestService))
                return new AQtimeTestTuip(this);

            // not the droid we're looking for...
            return null;
        }
    }
}

namespace AQtime.VSI.Tests
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Interop.AQtime;
    using Environment = System.Environment;

    /// <summary>
    /// Establishes and breaks connection to the COM server and encapsulates COM related details.
    /// </summary>
    public class AQtimeConnector : IDisposable
    {
        /// <summary>
        /// These are CLSCTX flags, and combined they give 0x05, in-process or local server.
        /// </summary>
        private const int INPROC_SERVER = 0x01;
        private const int LOCAL_SERVER = 0x04;

        // Placeholders for the version number
        private const string AQtimeProgID = "AQtime.AQtime.{0}";
        private const string IID_AQTIME = "63BD16B6-F03F-11D3-B765-00105A6753FE";

        /// <summary>
        /// Creates an instance of the requested object type, and returns an interface pointer for the requested interface
        /// </summary>
        /// <param name="clsid">Class identifier (CLSID) of the object.</param>
        /// <param name="punkOuter">
        /// Pointer to the controlling IUnknown interface of the aggregate if the created object is being created
        /// as part of an aggregate. Otherwise, this parameter must be NULL.
        /// </param>
        /// <param name="context">Context in which the code that manages the newly created object will run.</param>
        /// <param name="iid">Reference to the identifier of the interface to be used to communicate with the object.</param>
        /// <returns>Returns the new object instance.</returns>
        /// <remarks>
        /// CLASSCTX is a flag used to indicate the restrictions for activating an object's class context in 
        /// CoCreateInstance() and related methods. 
        /// We use CLSCTX_INPROC_SERVER combined with CLSCTX_LOCAL_SERVER.
        /// </remarks>
        [DllImport("Ole32.dll", CharSet = CharSet.Auto, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        private static extern object CoCreateInstance([In] ref Guid clsid,
                                                      [MarshalAs(UnmanagedType.IUnknown)] object punkOuter,
                                                      int context,
                                                      [In] ref Guid iid);

        private bool disposed = false;
        private object comServer;
        private IAQtimeManager comManager;
        private IaqBaseManager baseManager;
        private IaqTimeIntegrationSupportManager integration;

        /// <summary>
        /// Connects to AQtime and initializes necessary members.
        /// </summary>
        public AQtimeConnector()
        {
            // The ProgID placeholder is filled with this assembly's major version, e.g. 7 for
            // version 7.x, so the installed server must register the matching ProgID.
            int majorVersion = new AssemblyName(Assembly.GetExecutingAssembly().FullName).Version.Major;
            // This should return the appropriate ProgID based on environment when running in a Visual Studio add-on
            Type comType = Type.GetTypeFromProgID(string.Format(AQtimeProgID, majorVersion));
            // GetTypeFromProgID returns null when the ProgID is not registered.
            if (comType == null)
                throw new ApplicationException("The product is not installed properly.");

            Guid clsid = comType.GUID;
            Guid iid = new Guid(IID_AQTIME);
            // Only Win32NT with a major version of 5 or less takes this branch. Later versions and
            // any other platform use the elevation moniker.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major <= 5)
            {
                // CoCreateInstance: try to work w/o "run as administrator" under
                // standard users and trigger elevation under administrators. It is not
                // used on Vista due to UAC limitations.
                comServer = CoCreateInstance(ref clsid, null, INPROC_SERVER | LOCAL_SERVER, ref iid);
            }
            else
            {
                // CoGetOject must be used if started w/o "run as administrator"
                string connStr = String.Format("Elevation:Administrator!new:{0}", clsid.ToString());
                // cbStruct must be the marshalled size so COM can tell which bind options version
                // it receives. Only the local server context is requested.
                BIND_OPTS3 bop = new BIND_OPTS3();
                bop.cbStruct = (uint)Marshal.SizeOf(typeof(BIND_OPTS3));
                bop.dwClassContext = LOCAL_SERVER;
                bop.grfFlags = 0;
                bop.grfMode = 0;
                bop.dwTickCountDeadline = 0;
                bop.dwTrackFlags = 0;
                bop.locale = 0;
                bop.pServerInfo = IntPtr.Zero;
                bop.hwnd = IntPtr.Zero;
                comServer = CoGetObject(connStr, ref bop, ref iid);
            }

            // Throws InvalidCastException if the created object lacks IAQtimeManager.
            comManager = (IAQtimeManager)comServer;
            // Both sub-managers are kept as separate COM references and released one by one in
            // Dispose.
            baseManager = comManager.Manager;
            integration = comManager.IntegrationManager;

            // Set the appropriate run mode to avoid possible problems
            baseManager.RunMode = TaqRunMode.rmCommandLine;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~AQtimeConnector()
        {
            // Dispose(false) leaves the COM objects alone: Quit must come from the creating
            // thread, and the runtime releases the wrappers itself.
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // Sub-managers are released before Quit is called on the main manager. Each field is
            // nulled, so a second call skips it.
            if (!disposed && disposing)
            {
                if (integration != null)
                {
                    Marshal.ReleaseComObject(integration);
                    integration = null;
                }
                if (baseManager != null)
                {
                    Marshal.ReleaseComObject(baseManager);
                    baseManager = null;
                }
                // When AQtime is launched using "run as administrator" only Quit method being called from
                // the same thread, as CoGetObject was causing an error.
                if (comManager != null)
                {
                    // Quit runs before the reference to the manager is released.
                    comManager.Quit();
                    Marshal.ReleaseComObject(comManager);
                    comManager = null;
                    // comManager is comServer's own wrapper, so it is released already.
                    comServer = null;
                }
                if (comServer != null)
                {
                    Marshal.ReleaseComObject(comServer);
                    comServer = null;
                }
            }
            disposed = true;
        }

        /// <summary>
        /// IDisposable interface implementation: per MSDN, <see cref="System.IDisposable.Dispose()"/>
        /// should be able to be called multiple times without causing a failure.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer has nothing left to do once the connector is disposed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the integration manager instance.
        /// </summary>
        public IaqTimeIntegrationSupportManager Integration
        {
            // This is null after disposal.
            get { return integration; }
        }

        /// <summary>
        /// Sequential layout with the fields in the native BIND_OPTS3 order. Reordering or retyping
        /// a field changes what COM reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BIND_OPTS3
        {
            public uint cbStruct;                          // size of this structure
            public uint grfFlags;                          // BindFlags
            public uint grfMode;                           // STGM flags
            public uint dwTickCountDeadline;               // TickCount deadline for the operation
            public uint dwTrackFlags;                      // tracking flags (BIND_TRACKFLAGS)
            public uint dwClassContext;                    // Class Context
            public uint locale;                            // locale id
            public IntPtr pServerInfo;                     // Server name!
            public IntPtr hwnd;                            // hwnd for progress notification
        }

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into an exception, so the call either
        /// returns the object or throws.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        private static extern object CoGetObject([In, MarshalAs(UnmanagedType.LPWStr)] string name,
                                                 [In] ref BIND_OPTS3 bindOptions,
                                                 [In] ref Guid clsid);
    }
}

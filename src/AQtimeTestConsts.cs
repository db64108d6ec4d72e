namespace AQtime.VSI.Tests
{
	using System.Diagnostics.CodeAnalysis;
	using Microsoft.VisualStudio.TestTools.Vsip;

	/// <summary>
	/// Definitions of constants for the TestTools extension.
	/// </summary>
	public class AQtimeTestConsts
	{
		#region Constants
        /// <summary>
        /// Kept in sync with the TestTools registration.
        /// </summary>
        public const string DefaultRegistryRoot = @"Software\Microsoft\VisualStudio\8.0";	// vs 2005 default root for TS
        
		// resource IDs
		public const int TestName	= 101;
		public const int TestBaseName = 103;
		public const int TestIcon = 104;
		public const int TestEditorCaption = 105;
		public const int TestPackageLoadKey = 500;

		/// <summary>
		/// Identifies this test type; must stay stable once tests are stored.
		/// </summary>
		public const string TestTypeID = "1787312B-D599-4610-B3A3-B20BC70ADD27";
		/// <summary>
		/// Extension of the files the tip loads and saves.
		/// </summary>
		public const string StorageFileExtension = ".aqtimetest";
		public const string StorageFilterName = "AQtime Test";
		public const string EditorCaption = "[AQtime Test Editor]";
		#endregion
		
		#region Public Properties

		/// <summary>
		/// List of all available profilers
		/// </summary>
		public static readonly ProfilerInfo[] Profilers = new ProfilerInfo[] 
		{
			new ProfilerInfo ("Platform Compliance", typeof (PlatformComplianceTestAdapter)),
			new ProfilerInfo ("Allocation Profiler", typeof (AllocationTestAdapter)),
			new ProfilerInfo ("Resource Profiler",	typeof (ResourceTestAdapter)) };

		/// <summary>
		/// Names of the profilers, in the order of Profilers
		/// </summary>
		public static readonly string[] ProfilerNames = System.Array.ConvertAll (Profilers, profiler => profiler.ProfilerName);

		#endregion
	}
}

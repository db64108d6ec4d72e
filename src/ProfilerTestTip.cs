/*
 * Loads and saves profiler test elements for Visual Studio's test system. Load reads each element
 * from an XML test file and stamps it with the file's name without extension, the file path as its
 * storage and the given project data; Save writes the whole array back through XmlTestWriter.
 */
namespace AQtime.VSI.Tests
{
	using System;
	using System.Collections;
	using System.Diagnostics.CodeAnalysis;
	
	using System.Runtime.InteropServices;

	using Microsoft.VisualStudio.TestTools.Common;

	[Guid ("6535874C-2F0D-4a98-A90D-09A43B47768F")]
	[SuppressMessage ("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	public class ProfilerTestTip : ITip
	{
		ITmi tmi;
		public ProfilerTestTip (ITmi tmiInstance)
		{
			tmi = tmiInstance;
		}

		#region ITip Members

		[SuppressMessage ("Microsoft.Design", "CA1801:ReviewUnusedParameters")]
		public void BeforeRemoveTestRun (Guid runId)
		{
		}

		public TestType TestType
		{
			get
			{
				return ProfilerTestElement.AQtimeTestType;
			}
		}

		[SuppressMessage ("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
		public ICollection Load (string strLocation, ProjectData projectData, IWarningHandler warningHandler)
		{			
			XmlTestReader reader = new XmlTestReader ();
			object[] elements = reader.Read (strLocation);
			ArrayList list = new ArrayList (elements.Length);
			for (int i = 0; i < elements.Length; ++i)
			{
				ITestElement element = (ITestElement) elements[i];
				// Every element read from one file gets the same name, e.g.
				// C:\tests\memory.aqtimetest gives memory.
				element.Name = System.IO.Path.GetFileNameWithoutExtension (strLocation);
				element.Storage = strLocation;
				element.ProjectData = projectData;
				list.Add (elements[i]);
			}
			return list;
		}

		public void Save (ITestElement[] rgTests, string strLocation, ProjectData projectData)
		{
			XmlTestWriter writer = new XmlTestWriter ();
			writer.Write (strLocation, rgTests);
		}

		public TestResult MergeResults
			(TestResult inMemory, TestResultMessage fromTheWire)
		{
			// The result received from the run replaces the in-memory one entirely; nothing is
			// merged.
			return (TestResult) fromTheWire;
		}

		[SuppressMessage ("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId="0#")]
		public void Unload (string location, IWarningHandler warningHandler)
		{
		}

		public void Reset()
		{
		}

		#endregion

		#region IDisposable Members

		public void Dispose ()
		{
			// Only drops the reference; there is no other cleanup.
			tmi = null;
		}

		#endregion
	}
}

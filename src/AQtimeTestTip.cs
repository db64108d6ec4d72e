/*
 * Plugs AQtime tests into the Visual Studio test framework. Load reads test elements from an XML
 * file with XmlTestReader and stamps each with the file's name, path and project data. Save writes
 * them back with XmlTestWriter. MergeResults returns the incoming message as the result, and the
 * remaining members do nothing.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.TestTools.Vsip;
using Microsoft.VisualStudio.TestTools.Common;
using Microsoft.VisualStudio.TestTools.Tips.TuipPackage;

namespace AQtime.VSI.Tests
{
	[Guid("6535874C-2F0D-4a98-A90D-09A43B47768F")]
	public sealed class AQtimeTestTip : ITip, IDisposable
	{
		public AQtimeTestTip(ITmi tmi)
		{
		}

		public AQtimeTestTip()
		{
		}
		#region ITip Members

		public TestType TestType
		{
			get { return ProfilerTestElement.AQtimeTestType; }
		}

		public ICollection Load(string strLocation, ProjectData projectData, IWarningHandler warningHandler)
		{
			XmlTestReader reader = new XmlTestReader();
			object[] tests = reader.Read(strLocation);
			ArrayList testList = new ArrayList(tests.Length);
			for (int i = 0; i < tests.Length; i++)
			{
				// The cast throws InvalidCastException if the reader yields an object that is not
				// an ITestElement.
				ITestElement test = (ITestElement)tests[i];
				// Every test from one file gets the same name, e.g. Tests\Smoke.xml gives Smoke.
				test.Name = Path.GetFileNameWithoutExtension(strLocation);
				test.Storage = strLocation;
				test.ProjectData = projectData;
				testList.Add(tests[i]);
			}

			return testList;
		}

		public void Save(ITestElement[] rgTests, string strLocation, ProjectData projectData)
		{
			XmlTestWriter writer = new XmlTestWriter();
			// projectData is not passed on; only the location and the tests reach the writer.
			writer.Write(strLocation, rgTests);
		}

		public TestResult MergeResults(TestResult inMemory, TestResultMessage fromTheWire)
		{
			// The in-memory result is ignored, and the cast throws if the message is not a
			// TestResult.
			return (TestResult)fromTheWire;
		}

		public void Unload(string location, IWarningHandler warningHandler)
		{
		}

		public void Reset()
		{
		}

		public void BeforeRemoveTestRun(Guid runId)
		{
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
	}
}

/*
 * A test result that carries its profiler result files. SetResults reads every file of the results
 * folder into memory. Save embeds the files in the test store XML as base64, and Load restores
 * them to memory only. The nested DirectoryHandle writes loaded or cloned files to a new temporary
 * folder the first time its Path is read, and its finalizer deletes whatever folder it points at.
 * SummaryFilePath and FullResultFilePath join that folder with the stored file names.
 */
using System;
using System.Xml;
using System.IO;
using Microsoft.VisualStudio.TestTools.Common;
using Microsoft.VisualStudio.TestTools.Common.Xml;
using AQtime.VSI.Tests.Properties;

namespace AQtime.VSI.Tests
{
	// contains reportResult stuff (files, etc.)
	[Serializable]
	public sealed class ProfilerTestResult : TestResult, IXmlTestStoreCustom
	{

        /// <summary>
        /// Attribute, element and namespace names of the stored XML; changing them stops Load from
        /// reading results saved with the old names.
        /// </summary>
        private const string c_SummaryFileName_Attr = "SummaryFileName";
		private const string c_FullResultsFileName_Attr = "FullResultsFileName";
        private const string c_ResultsDirectory_Tag = "ResultDirectory";
        private const string c_Namespace_Uri = "http://schemas.example/VisualStudio/AQtimeTest/2008/05";

        private DirectoryHandle _resultDirectory;
        private string _summaryFileName = "";
        private string _fullResultsFileName = "";
        /// <summary>
        /// Returned by SummaryFilePath when no directory is set, and deleted by the finalizer when
        /// not empty.
        /// </summary>
        private string _errorFileName = "";

		public ProfilerTestResult(string computerName, Guid runId, ProfilerTestElement test)
            : base(computerName, runId, test)
		{
		}


		//copy constructor
		private ProfilerTestResult(ProfilerTestResult copy)
            : base(copy)
		{
            // The copy's handle shares the file snapshot but has no folder, so it writes its own
            // temporary folder on first access and the two finalizers never delete the same
            // folder.
            if (copy._resultDirectory != null)
                _resultDirectory = new DirectoryHandle(copy._resultDirectory);
            _summaryFileName = copy._summaryFileName;
            _fullResultsFileName = copy._fullResultsFileName;
		}

        //serializer constructor
        public ProfilerTestResult()
        {   
        }

        ~ProfilerTestResult()
        {
            if (!String.IsNullOrEmpty(_errorFileName))
                try { File.Delete(_errorFileName); }
                catch { }
        }

        //Determines the full path of the result file.
        public void SetResults(string directory, string summaryFileName, string fullResultsFileName)
        {
            // Throws an ArgumentException with no message for a null or empty directory.
            if (directory == null || directory == String.Empty)
                throw new ArgumentException();

            // Strips one trailing separator so the joined paths don't double it, e.g. C:\res\
            // becomes C:\res and the summary path C:\res\summary.xml.
            if (directory[directory.Length - 1] == Path.DirectorySeparatorChar)
                directory = directory.Substring(0, (directory.Length - 1));

            // Snapshots the files now, so files written later are not part of the result; the
            // handle keeps this path, so its finalizer deletes this very folder.
            _resultDirectory = new DirectoryHandle(directory);
            _summaryFileName = summaryFileName;
            _fullResultsFileName = fullResultsFileName;
        }

        // Returns full path of the file with summary results
        public string SummaryFilePath
        {
            get
            {
                // Reading Path on a loaded or cloned handle first writes the files to disk, so
                // this getter can touch the file system.
                if (_resultDirectory == null)
                    return _errorFileName;
                else
                    return _resultDirectory.Path + Path.DirectorySeparatorChar + _summaryFileName;
            }
        }

        // Returns full path of the file with full results
        public string FullResultFilePath
        {
            get
            {
                if (_resultDirectory == null)
                    return String.Empty;
                else
                    return _resultDirectory.Path + Path.DirectorySeparatorChar + _fullResultsFileName;
            }
        }


		#region ITestResult creation methods 

		public override object Clone()
		{
			return new ProfilerTestResult(this);
		}

		#endregion

		#region IXmlTestStore Members

		//load
		public override void Load(XmlElement element, XmlTestStoreParameters parameters)
		{
			base.Load(element, parameters);

			// Both file-name attributes must be present; otherwise no directory is set and both
			// path properties fall back.
			if (element.HasAttribute(c_SummaryFileName_Attr) && element.HasAttribute(c_FullResultsFileName_Attr)) 
			{
				_summaryFileName = element.Attributes[c_SummaryFileName_Attr].Value;
				_fullResultsFileName = element.Attributes[c_FullResultsFileName_Attr].Value;

                XmlElement tmpElement = element[c_ResultsDirectory_Tag];
                // The files stay in memory until Path is first read.
                _resultDirectory = new DirectoryHandle();
                _resultDirectory.Load(tmpElement);
			}
		}

		//save
        public override void Save(XmlElement element, XmlTestStoreParameters parameters)
		{
			base.Save(element, parameters);

			// if there is no artifacts, dont add filepaths to be saved
            if (_resultDirectory != null)
            {
                /*
                 * add attributes with the summary file name and the main results file name 
                */
                XmlAttribute attribute = element.OwnerDocument.CreateAttribute(c_SummaryFileName_Attr);
                attribute.Value = _summaryFileName;
                element.Attributes.Append(attribute);
                attribute = element.OwnerDocument.CreateAttribute(c_FullResultsFileName_Attr);
                attribute.Value = _fullResultsFileName;
                element.Attributes.Append(attribute);

                /*
                 * add the files (as a new nested xml tag)
                */
                XmlElement resultsDirectoryNode = element.OwnerDocument.CreateElement(c_ResultsDirectory_Tag, c_Namespace_Uri);
                // Each snapshotted file is embedded whole, so the store grows with the size of the
                // result files.
                _resultDirectory.Save(resultsDirectoryNode);
                element.AppendChild(resultsDirectoryNode);
            }
		}

		//ElementName: called when saving in xml to generate the tag name
		public string ElementName
		{
			get
			{
				// Yields the tag name ProfilerTestResult.
				return GetType().Name;
			}
		}

		public string NamespaceUri
		{
			get
			{
				return c_Namespace_Uri;
			}
		}
		#endregion

        /// <summary>
        /// One result file held in memory as its bare name plus all of its bytes, read in a single
        /// call by the path constructor.
        /// </summary>
        [Serializable]
        class FileHandle
        {
            private const string s_FileName_Attr = "FileName";

            private string fileName;
            private byte[] contents;

            public FileHandle()
            {
            }

            public FileHandle(string filePath)
            {
                fileName = Path.GetFileName(filePath);
                contents = File.ReadAllBytes(filePath);
            }

            public void Drop(string path)
            {
                // Writes under the given folder with a backslash separator, overwriting any file
                // of that name.
                File.WriteAllBytes(path + "\\" + fileName, contents);
            }

            public void Load(XmlElement element)
            {
                fileName = element.Attributes[s_FileName_Attr].Value;
                string text = element.InnerText;
                // Decodes the base64 text that Save writes.
                contents = Convert.FromBase64CharArray(text.ToCharArray(), 0, text.Length);
            }

            public void Save(XmlElement element)
            {
                XmlAttribute attribute = element.OwnerDocument.CreateAttribute(s_FileName_Attr);
                attribute.Value = fileName;
                element.Attributes.Append(attribute);
                element.InnerText = Convert.ToBase64String(contents);
            }


        }

        /// <summary>
        /// A folder of result files. Built from a real folder, it has dropped true and path set to
        /// that folder; after Load or copying, path is null and dropped false until Drop writes the
        /// files out.
        /// </summary>
        [Serializable]
        class DirectoryHandle
        {
            private const string s_File_Tag = "ResultFile";

            private string path = null;
            private FileHandle[] files;
            private bool dropped = false;

            public DirectoryHandle()
            {
            }

            public DirectoryHandle(string path)
            {
                this.path = path;
                dropped = true;

                string[] filePaths = Directory.GetFiles(path);
                files = new FileHandle[filePaths.Length];
                for (int i = 0; i < files.Length; i++)
                    files[i] = new FileHandle(filePaths[i]);
            }

            /// <summary>
            /// Shares the FileHandle array; path stays null and dropped stays false.
            /// </summary>
            public DirectoryHandle(DirectoryHandle copy)
            {
                files = copy.files;
            }

            /// <summary>
            /// Runs at most once per handle. It uses the same temp-name-to-folder step as the
            /// adapter's Run.
            /// </summary>
            protected void Drop()
            {
                if (dropped)
                    return;

                string path = System.IO.Path.GetTempFileName();
                File.Delete(path);
                Directory.CreateDirectory(path);
                this.path = path;

                for (int i = 0; i < files.Length; i++)
                    files[i].Drop(this.path);

                dropped = true;
            }

            public string Path
            {
                get
                {
                    Drop();
                    return path;
                }
            }

            /// <summary>
            /// Deletes the folder recursively whatever its origin, including one passed to the path
            /// constructor; failures are ignored.
            /// </summary>
            ~DirectoryHandle()
            {
                try
                {
                    if (path != null) 
                        Directory.Delete(path, true);
                }
                catch (Exception)
                {   
                }
            }

            public void Load(XmlElement element)
            {
                path = null;
                dropped = false;

                // Each child node must be an element; one FileHandle per child, in document order.
                files = new FileHandle[element.ChildNodes.Count];
                for (int i = 0; i < files.Length; i++)
                {
                    files[i] = new FileHandle();
                    files[i].Load((XmlElement)element.ChildNodes[i]);
                }
            }

            public void Save(XmlElement element)
            {
                // A handle without files saves an empty element.
                if (files != null)
                    for (int i = 0; i < files.Length; i++)
                    {
                        XmlElement resultFileNode = element.OwnerDocument.CreateElement(s_File_Tag, c_Namespace_Uri);
                        files[i].Save(resultFileNode);
                        element.AppendChild(resultFileNode);
                    }
            }
        }
      }
}

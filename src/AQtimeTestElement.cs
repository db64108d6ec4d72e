namespace AQtime.VSI.Tests
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Xml;
    using Microsoft.VisualStudio.TestTools.Common;
    using Microsoft.VisualStudio.TestTools.Common.Xml;
    using Microsoft.VisualStudio.TestTools.Exceptions;

    /// <summary>
    /// This structure must be public to avoid linking errors while working with PersistenceElementName attribute applied to the private _profilerInfo field of ProfilerTestElement
    /// </summary>
    [Serializable]
    public struct ProfilerInfo
    {
        /// <summary>
        /// Name of the selected profiler
        /// </summary>
        [PersistenceElementName("ProfilerName")]
        public string ProfilerName;
        /// <summary>
        /// The type of the selected profiler adapter
        /// </summary>
        [PersistenceElementName("AdapterType")]
        public Type AdapterType;

        public ProfilerInfo(string profilerName, Type adapterType)
        {
            ProfilerName = profilerName;
            AdapterType = adapterType;
        }

        /// <summary>
        /// Lets the struct display as the profiler name wherever it is turned into text.
        /// </summary>
        public override string ToString()
        {
            return this.ProfilerName;
        }
    }

    /// <summary>
    /// Represents a test element in a test list file.
    /// The class implements the XmlTestStoreCustom interface, so the test elements can be saved in a test list file using
    /// XML serialization.
    /// </summary>
    [Serializable]
    [Guid("1787312B-D599-4610-B3A3-B20BC70ADD27")]
    public sealed class ProfilerTestElement : TestElement, IXmlTestStoreCustom
    {
        /// <summary>
        /// Exception thrown when a stored test element has an invalid format.
        /// </summary>
        private class InvalidFormatException : EqtException
        {
            /// <summary>
            /// Creates an instance of the class.
            /// </summary>
            public InvalidFormatException()
                : base()
            { }
        }

        /// <summary>
        /// GUID of the test type.
        /// </summary>
        public static readonly Guid Guid = new Guid("1787312B-D599-4610-B3A3-B20BC70ADD27");
        /// <summary>
        /// Test type of AQtime test.
        /// </summary>
        public static readonly TestType AQtimeTestType = new TestType(Guid);

        #region Fields

        /// <summary>
        /// AQtime project file
        /// </summary>
        [PersistenceElementName("AQtimeProject")]
        private string _qtProject = "";
        /// <summary>
        /// Test Complete project file
        /// </summary>
        [PersistenceElementName("TestCompleteProject")]
        private string _tcProject = "";
        /// <summary>
        /// Info about the selected profiler
        /// </summary>
        [PersistenceElementName("AQtimeProfiler")]
        private ProfilerInfo _profilerInfo = new ProfilerInfo(AQtimeTestConsts.ProfilerNames[0], null);

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the ProfilerTestElement class.
        /// </summary>
        public ProfilerTestElement()
            : base("AQtime Test", "")
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProfilerTestElement class from the existing test.
        /// </summary>
        /// <param name="copy">An existing test element.</param>
        public ProfilerTestElement(ProfilerTestElement copy)
            : base(copy)
        {
            // Only the name is copied. AdapterType is reset to null, as Load also does, so a clone
            // never carries it over.
            _profilerInfo.ProfilerName = copy._profilerInfo.ProfilerName;
            _profilerInfo.AdapterType = null;
            _qtProject = copy._qtProject;
            _tcProject = copy._tcProject;
        }

        #region Public properties

        /// <summary>
        /// Gets or sets the name(s) of the profiler(s)
        /// </summary>
        public string Profiler
        {
            get { return _profilerInfo.ProfilerName; }
            // Accepts only an exact, case-sensitive match with one of ProfilerNames. Null or any
            // other value throws ArgumentException and leaves the previous name in place.
            set
            {
                // Check that the specified profiler name is supported
                foreach (string profiler in AQtimeTestConsts.ProfilerNames)
                    if (profiler.Equals(value))
                    {
                        _profilerInfo.ProfilerName = value;
                        return;
                    }
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Gets or sets the info about the selected profiler
        /// </summary>
        public ProfilerInfo AQtimeProfiler
        {
            get { return _profilerInfo; }
            set { _profilerInfo = value; }
        }

        /// <summary>
        /// Gets or sets the AQtime project file
        /// </summary>
        [VisibleProperty]
        [DefaultValue("")]
        public string AQtimeProject
        {
            get { return _qtProject; }
            // Any string is accepted here, including null, and the path is not checked.
            set { _qtProject = value; }
        }

        /// <summary>
        /// Gets or sets the TestComplete project file
        /// </summary>
        [VisibleProperty]
        [DefaultValue("")]
        public string TestCompleteProject
        {
            get { return _tcProject; }
            set { _tcProject = value; }
        }

        #endregion Public properties

        #region Overriden methods

        /// <summary>
        /// Loads the test element from the test list file.
        /// </summary>
        /// <param name="element">Serialized object.</param>
        /// <param name="parameters">Parameters for deserialization.</param>
        public override void Load(XmlElement element, XmlTestStoreParameters parameters)
        {
            // Base state loads first. A missing project or description attribute becomes an empty
            // string, so files without them still load.
            base.Load(element, parameters);
            XmlAttribute attr;

            // Attribute names and the namespace must match those written by Save. Changing either
            // stops existing test files from loading these values.
            attr = element.Attributes["AQtimeProject", "http://fensarex.com/schemas/VisualStudio/AQtimeTest/2008/05"];
            if (attr == null)
            {
                this.AQtimeProject = "";
            }
            else
            {
                this.AQtimeProject = attr.Value;
            }

            attr = element.Attributes["TestCompleteProject", "http://fensarex.com/schemas/VisualStudio/AQtimeTest/2008/05"];
            if (attr == null)
            {
                this.TestCompleteProject = "";
            }
            else
            {
                this.TestCompleteProject = attr.Value;
            }

            attr = element.Attributes["TestDescription", "http://fensarex.com/schemas/VisualStudio/AQtimeTest/2008/05"];
            if (attr == null)
            {
                this.Description = "";
            }
            else
            {
                this.Description = attr.Value;
            }

            attr = element.Attributes["Profiler", "http://fensarex.com/schemas/VisualStudio/AQtimeTest/2008/05"];
            _profilerInfo.AdapterType = null;
            if (attr == null)
            {
                // A missing Profiler attribute falls back to the first name, the same default a
                // new element gets.
                _profilerInfo.ProfilerName = AQtimeTestConsts.ProfilerNames[0];
            }
            else
            {
                // Null marks "not found". The match is case-sensitive, and an unknown name throws
                // InvalidFormatException instead of going through the Profiler setter.
                _profilerInfo.ProfilerName = null;
                foreach (string name in AQtimeTestConsts.ProfilerNames)
                    if (string.Equals(name, attr.Value))
                    {
                        _profilerInfo.ProfilerName = name;
                        break;
                    }
                if (_profilerInfo.ProfilerName == null)
                    throw new InvalidFormatException();
            }
        }

        /// <summary>
        /// Saves the test element.
        /// </summary>
        /// <param name="element">Serialized object.</param>
        /// <param name="parameters">Serialization parameters.</param>
        public override void Save(XmlElement element, XmlTestStoreParameters parameters)
        {
            XmlAttribute attr;

            // Base attributes are written first, and the four attributes below are appended after
            // them.
            base.Save(element, parameters);

            attr = element.OwnerDocument.CreateAttribute("TestDescription", "http://fensarex.com/schemas/VisualStudio/AQtimeTest/2008/05");
            attr.Value = Description;
            element.Attributes.Append(attr);

            attr = element.OwnerDocument.CreateAttribute("AQtimeProject", "http://fensarex.com/schemas/VisualStudio/AQtimeTest/2008/05");
            attr.Value = AQtimeProject;
            element.Attributes.Append(attr);

            attr = element.OwnerDocument.CreateAttribute("TestCompleteProject", "http://fensarex.com/schemas/VisualStudio/AQtimeTest/2008/05");
            attr.Value = TestCompleteProject;
            element.Attributes.Append(attr);

            attr = element.OwnerDocument.CreateAttribute("Profiler", "http://fensarex.com/schemas/VisualStudio/AQtimeTest/2008/05");
            attr.Value = Profiler;
            element.Attributes.Append(attr);
        }

        public override bool ReadOnly
        {
            get
            {
                return false;
            }
            set
            {
                // ReadOnly is always false, and setting it throws EqtException even when the value
                // is false.
                throw new EqtException("The ReadOnly property of the ProfilerTestElement object cannot be changed.");
            }
        }

        /// <summary>
        /// Gets the test type of AQtime test.
        /// </summary>
        public override TestType TestType
        {
            get
            {
                return ProfilerTestElement.AQtimeTestType;
            }
        }

        /// <summary>
        /// Creates a copy of the test element.
        /// </summary>
        /// <returns>A copy of the test element.</returns>
        public override object Clone()
        {
            // Goes through the copy constructor, so the copy has a null AdapterType.
            return new ProfilerTestElement(this);
        }

        public override string Adapter
        {
            get
            {
                // Index i of ProfilerNames pairs with ProfilersInformation.Adapters[i], so both
                // must keep the same order. A name outside the list yields null.
                for (int i = 0; i < AQtimeTestConsts.ProfilerNames.Length; ++i)
                    if (AQtimeTestConsts.ProfilerNames[i].Equals(_profilerInfo.ProfilerName))
                        return ProfilersInformation.Adapters[i].AssemblyQualifiedName;
                return null;
            }
        }

        public override bool CanBeAggregated
        {
            get { return true; }
        }

        public override string ControllerPlugin
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the XML element name of the test element.
        /// </summary>
        public string ElementName
        {
            get
            {
                // This is the runtime type name, "ProfilerTestElement", so renaming the class
                // changes the element name used in stored files.
                return this.GetType().Name;
            }
        }

        /// <summary>
        /// Gets the XML namespace of the test element.
        /// </summary>
        public string NamespaceUri
        {
            get
            {
                // Must stay equal to the namespace used for the attributes in Load and Save.
                return "http://fensarex.com/schemas/VisualStudio/AQtimeTest/2008/05";
            }
        }

        #endregion Overriden methods
    }
}

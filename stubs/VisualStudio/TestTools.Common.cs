// Stand-in for Visual Studio 2008's test-type framework: tests, results, the test type's provider
// (tip), and the XML store that keeps tests and results in files. Only what the package's files
// and the example call, doing the host's work plainly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Microsoft.VisualStudio.TestTools.Common.Xml;

namespace Microsoft.VisualStudio.TestTools.Common.Xml
{
    public sealed class XmlTestStoreParameters
    {
    }

    /// <summary>
    /// An item that the XML store keeps: it saves itself into its element and loads itself from it.
    /// </summary>
    public interface IXmlTestStore
    {
        void Load(XmlElement element, XmlTestStoreParameters parameters);
        void Save(XmlElement element, XmlTestStoreParameters parameters);
    }

    /// <summary>
    /// An item that names the XML element it is stored in.
    /// </summary>
    public interface IXmlTestStoreCustom
    {
        string ElementName { get; }
        string NamespaceUri { get; }
    }
}

namespace Microsoft.VisualStudio.TestTools.Exceptions
{
    public class EqtException : Exception
    {
        public EqtException()
        {
        }

        public EqtException(string message)
            : base(message)
        {
        }
    }
}

namespace Microsoft.VisualStudio.TestTools.Common
{
    public sealed class TestType
    {
        public TestType(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; private set; }
    }

    /// <summary>
    /// Only three outcomes here; Visual Studio's TestOutcome also has others, such as Timeout,
    /// Aborted and Inconclusive.
    /// </summary>
    public enum TestOutcome
    {
        Error,
        Failed,
        Passed
    }

    public sealed class ProjectData
    {
    }

    public interface IWarningHandler
    {
    }

    public interface ITmi
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class VisiblePropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PersistenceElementNameAttribute : Attribute
    {
        public PersistenceElementNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public interface ITestElement
    {
        string Name { get; set; }
        string Storage { get; set; }
        ProjectData ProjectData { get; set; }
        /// <summary>
        /// Assembly-qualified name of the adapter type that runs the test.
        /// </summary>
        string Adapter { get; }
    }

    public abstract class TestElement : ITestElement, IXmlTestStore, ICloneable
    {
        private const string NameAttribute = "name";

        protected TestElement(string name, string description)
        {
            Name = name;
            Description = description;
        }

        protected TestElement(TestElement copy)
        {
            Name = copy.Name;
            Description = copy.Description;
            Storage = copy.Storage;
            ProjectData = copy.ProjectData;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Storage { get; set; }
        public ProjectData ProjectData { get; set; }

        public abstract bool ReadOnly { get; set; }
        public abstract TestType TestType { get; }
        public abstract string Adapter { get; }
        public abstract bool CanBeAggregated { get; }
        public abstract string ControllerPlugin { get; }
        public abstract object Clone();

        /// <summary>
        /// Only the name is read and written in this stub. Visual Studio's TestElement also stores
        /// more of the element, such as its id and description.
        /// </summary>
        public virtual void Load(XmlElement element, XmlTestStoreParameters parameters)
        {
            Name = element.GetAttribute(NameAttribute);
        }

        public virtual void Save(XmlElement element, XmlTestStoreParameters parameters)
        {
            element.SetAttribute(NameAttribute, Name);
        }
    }

    /// <summary>
    /// Identifies one result of one run; two ids are equal when their values are.
    /// </summary>
    public sealed class TestResultId
    {
        public TestResultId(Guid runId, Guid executionId)
        {
            RunId = runId;
            ExecutionId = executionId;
        }

        public Guid RunId { get; private set; }
        public Guid ExecutionId { get; private set; }

        public override bool Equals(object obj)
        {
            TestResultId other = obj as TestResultId;
            return other != null && other.RunId == RunId && other.ExecutionId == ExecutionId;
        }

        public override int GetHashCode()
        {
            return RunId.GetHashCode() ^ ExecutionId.GetHashCode();
        }
    }

    public abstract class TestResultMessage
    {
        public TestResultId Id { get; protected set; }
        public string TestName { get; protected set; }
    }

    public abstract class TestResult : TestResultMessage, IXmlTestStore, ICloneable
    {
        private const string TestElementName = "Test";

        protected TestResult()
        {
        }

        protected TestResult(string computerName, Guid runId, ITestElement test)
        {
            Id = new TestResultId(runId, Guid.NewGuid());
            ComputerName = computerName;
            Test = test;
            TestName = test.Name;
            StartTime = DateTime.UtcNow;
        }

        protected TestResult(TestResult copy)
        {
            Id = copy.Id;
            ComputerName = copy.ComputerName;
            Test = copy.Test;
            TestName = copy.TestName;
            Outcome = copy.Outcome;
            ErrorMessage = copy.ErrorMessage;
            StdErr = copy.StdErr;
            StartTime = copy.StartTime;
            EndTime = copy.EndTime;
            Duration = copy.Duration;
        }

        public string ComputerName { get; private set; }
        public ITestElement Test { get; private set; }
        public TestOutcome Outcome { get; set; }
        public string ErrorMessage { get; set; }
        public string StdErr { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan Duration { get; set; }

        public abstract object Clone();

        public virtual void Load(XmlElement element, XmlTestStoreParameters parameters)
        {
            Id = new TestResultId(new Guid(element.GetAttribute("runId")), new Guid(element.GetAttribute("executionId")));
            ComputerName = element.GetAttribute("computerName");
            TestName = element.GetAttribute("testName");
            Outcome = (TestOutcome)Enum.Parse(typeof(TestOutcome), element.GetAttribute("outcome"));
            ErrorMessage = element.GetAttribute("errorMessage");
            StdErr = element.GetAttribute("stdErr");
            StartTime = DateTime.Parse(element.GetAttribute("startTime"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            EndTime = DateTime.Parse(element.GetAttribute("endTime"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            Duration = TimeSpan.Parse(element.GetAttribute("duration"), CultureInfo.InvariantCulture);
            XmlElement test = element[TestElementName];
            if (test != null)
                Test = (ITestElement)XmlTestReader.ReadItem((XmlElement)test.FirstChild);
        }

        public virtual void Save(XmlElement element, XmlTestStoreParameters parameters)
        {
            element.SetAttribute("runId", Id.RunId.ToString());
            element.SetAttribute("executionId", Id.ExecutionId.ToString());
            element.SetAttribute("computerName", ComputerName);
            element.SetAttribute("testName", TestName);
            element.SetAttribute("outcome", Outcome.ToString());
            element.SetAttribute("errorMessage", ErrorMessage);
            element.SetAttribute("stdErr", StdErr);
            element.SetAttribute("startTime", StartTime.ToString("o", CultureInfo.InvariantCulture));
            element.SetAttribute("endTime", EndTime.ToString("o", CultureInfo.InvariantCulture));
            element.SetAttribute("duration", Duration.ToString("c", CultureInfo.InvariantCulture));
            if (Test != null)
            {
                XmlElement test = element.OwnerDocument.CreateElement(TestElementName);
                element.AppendChild(test);
                XmlTestWriter.WriteItem(test, Test);
            }
        }
    }

    /// <summary>
    /// The test type's provider: loads and saves its tests.
    /// </summary>
    public interface ITip : IDisposable
    {
        ICollection Load(string strLocation, ProjectData projectData, IWarningHandler warningHandler);
        void Save(ITestElement[] rgTests, string strLocation, ProjectData projectData);
    }

    /// <summary>
    /// Writes items to a file, each as an element named by its ElementName in its NamespaceUri.
    /// </summary>
    public sealed class XmlTestWriter
    {
        private const string RootElementName = "Items";
        internal const string TypeAttribute = "type";

        public void Write(string location, object[] items)
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement(RootElementName);
            document.AppendChild(root);
            foreach (object item in items)
                WriteItem(root, item);
            document.Save(location);
        }

        internal static void WriteItem(XmlElement parent, object item)
        {
            IXmlTestStoreCustom custom = (IXmlTestStoreCustom)item;
            XmlElement element = parent.OwnerDocument.CreateElement(custom.ElementName, custom.NamespaceUri);
            Type type = item.GetType();
            element.SetAttribute(TypeAttribute, type.FullName + ", " + type.Assembly.GetName().Name);
            parent.AppendChild(element);
            ((IXmlTestStore)item).Save(element, new XmlTestStoreParameters());
        }
    }

    /// <summary>
    /// Reads the items of a file that XmlTestWriter wrote, each re-created as its own type.
    /// </summary>
    public sealed class XmlTestReader
    {
        public object[] Read(string location)
        {
            XmlDocument document = new XmlDocument();
            document.Load(location);
            List<object> items = new List<object>();
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element != null)
                    items.Add(ReadItem(element));
            }
            return items.ToArray();
        }

        internal static object ReadItem(XmlElement element)
        {
            Type type = Type.GetType(element.GetAttribute(XmlTestWriter.TypeAttribute), true);
            if (!typeof(IXmlTestStore).IsAssignableFrom(type))
                throw new XmlException("The element " + element.Name + " names no stored item type.");
            IXmlTestStore item = (IXmlTestStore)Activator.CreateInstance(type, true);
            item.Load(element, new XmlTestStoreParameters());
            return item;
        }
    }
}

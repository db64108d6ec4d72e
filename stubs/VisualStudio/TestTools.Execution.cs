// Stand-in for Visual Studio 2008's test-type framework: what the host hands an adapter to run a
// test. Only what the package's files and the example call.
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.Common;
using Microsoft.VisualStudio.TestTools.Execution;

namespace Microsoft.VisualStudio.TestTools.Execution
{
    public sealed class TestRun
    {
        public Guid Id { get; set; }
    }

    public sealed class RunConfiguration
    {
        public TestRun TestRun { get; set; }
    }

    public interface IRunContext
    {
        RunConfiguration RunConfig { get; }
    }

    public interface ITestResultSink
    {
        void AddResult(TestResultMessage result);
    }

    public interface ITestContext
    {
        /// <summary>
        /// The run's properties, such as "TestDeploymentDir".
        /// </summary>
        IDictionary<string, object> Properties { get; }
        ITestResultSink ResultSink { get; }
    }
}

namespace Microsoft.VisualStudio.TestTools.TestAdapter
{
    public interface ITestAdapter
    {
        void Initialize(IRunContext runContext);
        void Run(ITestElement testElement, ITestContext testContext);
    }
}

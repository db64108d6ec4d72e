// Stand-in for the profiler's COM type library: the interfaces and the enum that AQtimeConnector
// uses, definitions only. Mono can't activate a COM server, so no server stand-in could be reached.
namespace Interop.AQtime
{
    public enum TaqRunMode
    {
        rmCommandLine
    }

    public interface IaqBaseManager
    {
        TaqRunMode RunMode { get; set; }
    }

    public interface IaqTimeIntegrationSupportManager
    {
        bool OpenProject(string projectFileName);
        bool SelectProfiler(string profilerName);
        bool Start(string summaryFileName, string resultsFileName);
        bool ProfilingStarted { get; }
    }

    public interface IAQtimeManager
    {
        IaqBaseManager Manager { get; }
        IaqTimeIntegrationSupportManager IntegrationManager { get; }
        void Quit();
    }
}

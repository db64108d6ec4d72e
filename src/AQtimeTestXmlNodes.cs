/*
 * Names the XML attributes that store an AQtime test's AQtime project, TestComplete project,
 * profiler and description.
 */
namespace AQtime.VSI.Tests
{
    internal static class AQtimeTestXmlNodes
    {
        internal const string s_QtimeProject_Attribute   = "AQtimeProject";
        internal const string s_TCProject_Attribute      = "TestCompleteProject";
        internal const string s_Profiler_Attribute       = "Profiler";
        internal const string s_Description_Attribute    = "TestDescription";
    }
}

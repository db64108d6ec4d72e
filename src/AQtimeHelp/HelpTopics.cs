/*
 * Holds constant help keywords and numeric help-topic IDs for help lookups.
 */
namespace AQtimeHelp
{
    static class HelpTopics
    {
        public const string HelpKeyword_AQtime_test_editor = "AQtime.AQtimeTest.Editor";
        public const int HelpID_Message_There_are_no_profiling_results_for_this_location = 4060;
    }
}

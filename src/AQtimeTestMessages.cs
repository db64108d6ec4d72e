/*
 * Holds the user-facing error texts, some plain and some composite format strings whose numbered
 * items a caller must fill.
 */
namespace AQtime.VSI.Tests
{
    public static class AQtimeTestMessages
    {
        /// <summary>
        /// Plain text with no format items.
        /// </summary>
        public const string QtimeProjectNotSpecified_Error = "Path to AQtime project is not specified.";
        public const string QtimeProjectNotFound_Error = "AQtime project file \"{0}\" not found.";
        /// <summary>
        /// {0} takes the project file name, while {1} and {2} name the two folders that were
        /// searched.
        /// </summary>
        public const string QtimeProjectNotFound2_Error = "AQtime project file \"{0}\" was found neither in the \"{1}\" nor in the \"{2}\" folder.";
        public const string TCProjectNotFound_Error = "Unable to find TestComplete project (project suite) file \"{0}\".";
        /// <summary>
        /// Same layout as the AQtime variant: file name first, then the two searched folders.
        /// </summary>
        public const string TCProjectNotFound2_Error = "TestComplete project (project suite) file \"{0}\" was found neither in the \"{1}\" nor in the \"{2}\" folder.";
        public const string QtimeInstallationCorrupted = "The product is not installed properly.";
        /// <summary>
        /// {0}, {1} and {2} take the exception type, its message and its stack trace, in that
        /// order.
        /// </summary>
        public const string CantConnectToQtime_Exception = "Unable to start AQtime because of the {0} exception with message \"{1}\". Stack:\n{2}";
        public const string TCProjectCheckFailed_Error = "\"{0}\" file is not a vaild TestComplete project (project suite) file.";
        public const string CantOpenProject_Error = "Unable to open AQtime project file \"{0}\"";
        public const string CantSelectProfiler_Error = "Cannot select the profiler: {0}.";
        /// <summary>
        /// {0} takes the profiler's name.
        /// </summary>
        public const string CantStartProfiling_Error = "Start of {0} profiler failed.";
    }
}

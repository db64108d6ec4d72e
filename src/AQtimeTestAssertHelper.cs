/*
 * Argument guards that return silently when a check passes and throw when it fails. A null object
 * gives ArgumentNullException. A null or empty string, or a null or zero-length array, gives
 * ArgumentException with the shared resource message. Each names the argument through
 * parameterName.
 */
using System;

namespace AQtime.VSI.Tests
{
    internal sealed class AQtimeTestAssertHelper
    {
        internal static void ParameterNotNull(object parameter, string parameterName)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }

        internal static void StringNotNullOrEmpty(string parameter, string parameterName)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                throw new ArgumentException(Properties.Resources.Assert_CannotBeNullOrEmpty, parameterName);
            }
        }

        internal static void ArrayNotNullOrEmpty(object[] parameter, string parameterName)
        {
            if (parameter == null || parameter.Length == 0)
            {
                throw new ArgumentException(Properties.Resources.Assert_CannotBeNullOrEmpty, parameterName);
            }
        }
    }
}

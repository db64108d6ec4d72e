/*
 * Numbers the AQtime test resources: values after 101 count up, giving 102 through 107.
 */
namespace AQtime.VSI.Tests
{
    internal enum ResourceIds
    {
        AQtimeTestName = 101,
        AQtimeTestDescription,
        AQtimeTestBaseName,
        AQtimeTestIcon,
        AQtimeTestEditorCaption,
        AQtimeTestNewItemLocation,
        AQtimeTestNewItemBaseName,

        AQtimeTestPackageLoadKey = 500
    }
}

namespace AQtime.VSI.Tests
{
    /// <summary>
    /// The test type's service: the package offers it, and the tuip implements it.
    /// </summary>
    public interface SAQtimeTestService
    {
    }
}

namespace Torritix.GalveVex.Exceptions
{
    /// <summary>
    ///     Thrown when an analysis lacks the data it depends on
    /// </summary>
    public class InsufficientAnalyticsDependenciesException : Exception
    {
        public InsufficientAnalyticsDependenciesException(string message) : base(message)
        {
        }
    }
}

namespace Torritix.GalveVex.Sdk.Common.Utilities.Logging
{
    /// <summary>
    ///     Writes each message to standard error as "LEVEL [logId] message"
    /// </summary>
    public class DtpLog : IDtpLog
    {
        private readonly string _logId;

        public DtpLog(string logId) => _logId = logId;

        public void Debug(string message) => Write("DEBUG", message);

        public void Warning(string message) => Write("WARNING", message);

        private void Write(string level, string message) => Console.Error.WriteLine($"{level} [{_logId}] {message}");
    }
}

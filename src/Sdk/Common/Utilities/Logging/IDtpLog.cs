namespace Torritix.GalveVex.Sdk.Common.Utilities.Logging
{
    /// <summary>
    ///     A plugin's log
    /// </summary>
    public interface IDtpLog
    {
        void Debug(string message);

        void Warning(string message);
    }
}

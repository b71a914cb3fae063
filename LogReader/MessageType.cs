namespace Rendario.Infra.LogReader
{
    /// <summary>
    /// Kind of a log record. The last two names are aliases of the first two, so code that speaks
    /// of binary and plain-text messages means the logging messages.
    /// </summary>
    public enum MessageType
    {
        StandardLogging,
        Diagnostic,
        InfraStateTracking,
        InfraLifecycle,
        LOG_MESSAGE_TYPE_BINARY = StandardLogging,
        LOG_MESSAGE_TYPE_PLAINTEXT = Diagnostic
    }

    public enum SearchDirection
    {
        Next,
        Prev,
        Forward = Next
    }
}

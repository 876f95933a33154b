namespace LORRAVIA.Unit
{
    /// <summary>
    /// Error state of a conversion. A default-initialised value has Type None and no message, so
    /// a result whose error field was never set reads as a success.
    /// </summary>
    public struct ErrorInfo
    {
        public ErrorTypes Type;
        public string Message;

        public ErrorInfo(ErrorTypes type, string message)
        {
            Type = type;
            Message = message;
        }
    }
}

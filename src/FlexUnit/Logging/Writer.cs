/*
 * Declares log severity levels, with All set far above Debug, and a writer interface.
 */
namespace FlexUnit.Logging
{
    public enum LogLevel
    {
        None = 0,
        Error,
        Warning,
        Info,
        Debug,
        All = 9999
    }

    public interface ILogWriter
    {
        void Write(LogMessage message);
        void Close();
    }
}

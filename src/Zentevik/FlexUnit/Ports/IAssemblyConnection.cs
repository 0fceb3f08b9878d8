/*
 * Declares a string connection that starts with a receive callback, stops, and sends strings.
 */
namespace Zentevik.FlexUnit.Ports
{
    public delegate void StringReceived(string s);

    public interface IAssemblyConnection
    {
        void Start(StringReceived handler);
        void Stop();
        bool Send(string s);
    }
}

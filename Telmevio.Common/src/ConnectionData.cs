/*
 * Holds a connection's host and port, the port kept as a string.
 */
namespace Telmevio.Common
{
    public class ConnectionData
    {
        public string Host { get; set; }
        public string Port { get; set; }
    }
}

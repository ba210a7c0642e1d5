/*
 * Internal record of a server's name, IP and port, all stored as strings.
 */
namespace Common.Data.Models.Misc
{
    class ModelDiscoveredServer
    {
        public string ServerName { get; set; }
        public string ServerIp { get; set; }
        public string ServerPort { get; set; }
    }
}

/*
 * A plain record of one server's name, host, ip, available, ping and index fields.
 */
namespace VPN_Client
{
    public class server
    {
        public string name;
        public string host;
        public string ip;
        public bool available;
        public long ping;
        public int index;
    }
}

using System.Net.Sockets;

namespace LANNOTRA
{
    //the module's info
    public class ModuleInfo
    {
        /// <summary>
        /// DCON sends this as text. Modbus parses it as hex, so "1F" is unit 31.
        /// </summary>
        public string ID = "01";
        public short aiCh = 0;
        public short doCh = 0;
        public bool ru87K = false;
        public bool autoConfig = false;
        public string Firmware = string.Empty;
    }

    //the I/O handle: the module and the open connection to it
    public class CIO
    {
        public ModuleInfo module = new ModuleInfo();
        public short useProtocol = 0;//0: DCON, >0: Modbus
        public TcpClient client;

        public CIO(string host, int port)
        {
            // The TcpClient constructor connects at once, so this throws when nothing listens on
            // host:port.
            client = new TcpClient(host, port);
        }
    }
}

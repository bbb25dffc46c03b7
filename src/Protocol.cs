using System.IO;
using System.Text;
using System.Net.Sockets;

namespace LANNOTRA
{
    public static class Protocol
    {
        public static int readTimeout = 1000;//ms

        public static string GetVersion()
        {
            return "1.0.0";
        }

        //send a DCON command and read its reply up to CR
        //0: the module answered !AA, data is what follows; 1: refused; -1: no reply
        public static short SendCmd(CIO io, ref CmdDebug dbg, string cmd, out string data)
        {
            data = string.Empty;
            dbg.sent = cmd;
            try
            {
                NetworkStream stream = io.client.GetStream();
                stream.ReadTimeout = readTimeout;
                byte[] buf = Encoding.ASCII.GetBytes(cmd + "\r");
                stream.Write(buf, 0, buf.Length);

                StringBuilder reply = new StringBuilder();
                int c;
                while ((c = stream.ReadByte()) != '\r')
                {
                    if (c < 0)
                        return -1;
                    reply.Append((char)c);
                }
                dbg.received = reply.ToString();
            }
            catch (IOException)
            {
                return -1;
            }

            string ok = "!" + io.module.ID;
            if (!dbg.received.StartsWith(ok))
                return 1;
            data = dbg.received.Substring(ok.Length);
            return 0;
        }
    }
}

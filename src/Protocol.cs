/*
 * Carries one request and its reply over the module's open TCP connection, either as a DCON text
 * line ended by CR or as a Modbus TCP frame, and records both sides in the caller's CmdDebug. Each
 * call writes and then blocks reading under a one-second timeout. Replies are matched to requests
 * only by order, so calls on one CIO must not overlap.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Net.Sockets;

namespace LANNOTRA
{
    public static class Protocol
    {
        private const int readTimeout = 1000;//ms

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
                NetworkStream stream = Send(io, Encoding.ASCII.GetBytes(cmd + "\r"));

                StringBuilder reply = new StringBuilder();
                int c;
                // The CR ending the reply is dropped; ReadByte gives -1 when the peer closes, and
                // a timeout surfaces as the IOException caught below.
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
            // An acceptance starts with ! and the address, so !01+8.000MD2 yields data +8.000MD2,
            // while ?01 or any other reply gives 1.
            if (!dbg.received.StartsWith(ok))
                return 1;
            data = dbg.received.Substring(ok.Length);
            return 0;
        }

        //send a Modbus TCP request to the unit module.ID (hex) and read its reply
        //0: data is the reply after its function code; 1: exception reply; -1: no reply
        public static short SendModbus(CIO io, ref CmdDebug dbg, byte function, byte[] request, out byte[] data)
        {
            data = new byte[0];
            // In the MBAP header, the transaction and protocol IDs are 0 and the length counts the
            // unit ID, the function and the request; the unit ID is module.ID read as hex, so "01"
            // is unit 1, and a non-hex ID throws here, outside the try.
            byte[] frame = new byte[] { 0, 0, 0, 0, 0, (byte)(2 + request.Length), Convert.ToByte(io.module.ID, 16), function }.Concat(request).ToArray();
            dbg.sent = BitConverter.ToString(frame);
            byte[] header, pdu;
            try
            {
                NetworkStream stream = Send(io, frame);
                // The header's length field counts the unit ID, which was already read, so the
                // rest of the frame is length - 1 bytes.
                header = Read(stream, 7);
                pdu = Read(stream, header[4] * 256 + header[5] - 1);
            }
            catch (IOException)
            {
                return -1;
            }
            dbg.received = BitConverter.ToString(header.Concat(pdu).ToArray());

            // An exception reply carries function | 0x80, so it fails this match and gives 1; for
            // example, -83-02 is function 3 refused with code 2, an illegal data address.
            if (pdu.Length == 0 || pdu[0] != function)
                return 1;
            data = pdu.Skip(1).ToArray();
            return 0;
        }

        private static NetworkStream Send(CIO io, byte[] buf)
        {
            // The timeout is set on every call, so each blocking read throws an IOException after
            // about one second of silence.
            NetworkStream stream = io.client.GetStream();
            stream.ReadTimeout = readTimeout;
            stream.Write(buf, 0, buf.Length);
            return stream;
        }

        private static byte[] Read(NetworkStream stream, int count)
        {
            byte[] buf = new byte[count];
            // The loop is needed because one Read may return fewer bytes than asked for; a return
            // of 0 means the peer closed, and the thrown IOException makes the caller report -1.
            for (int n = 0, got; n < count; n += got)
                if ((got = stream.Read(buf, n, count - n)) == 0)
                    throw new IOException("connection closed");
            return buf;
        }
    }
}

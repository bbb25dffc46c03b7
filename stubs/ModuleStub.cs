// Stand-in for the AI module, a device these machines lack: a console program that plays one module
// answering alarm commands on 127.0.0.1, in DCON (protocol 0) or Modbus TCP (protocol 1).
// Usage: ModuleStub [port] [address] [protocol]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public class ModuleStub
{
    public const int DefaultPort = 10001;

    public TcpListener listener;
    public string ID;
    public int protocol;
    //[hilo, ch]: hilo 0 low, 1 high
    public string[,] limit = new string[2, 8];
    public char[,] mode = new char[2, 8];
    public int[,] doCh = new int[2, 8];
    //Modbus holding registers: low alarms at 256 + 3ch, high alarms at 512 + 3ch: limit, mode, DO channel
    public short[] regs = new short[1024];

    public static void Main(string[] args)
    {
        ModuleStub stub = new ModuleStub(args.Length > 0 ? int.Parse(args[0]) : DefaultPort, args.Length > 1 ? args[1] : "01", args.Length > 2 ? int.Parse(args[2]) : 0);
        Console.WriteLine("module " + stub.ID + " listening on " + stub.listener.LocalEndpoint + (stub.protocol > 0 ? " (Modbus)" : " (DCON)"));
        stub.Serve();
    }

    public ModuleStub(int port, string id, int protocol)
    {
        ID = id;
        this.protocol = protocol;
        for (int hilo = 0; hilo < 2; hilo++)
            for (int ch = 0; ch < 8; ch++)
            {
                limit[hilo, ch] = "+0.000";
                mode[hilo, ch] = 'D';
            }
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
    }

    public void Serve()
    {
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Talk(client)) { IsBackground = true }.Start();
        }
    }

    private void Talk(TcpClient client)
    {
        NetworkStream stream = client.GetStream();
        try
        {
            while (true)
            {
                string request, answer;
                byte[] reply;
                if (protocol > 0)
                {
                    byte[] header = Read(stream, 7);
                    byte[] frame = header.Concat(Read(stream, header[4] * 256 + header[5] - 1)).ToArray();
                    reply = AnswerModbus(frame);
                    request = BitConverter.ToString(frame);
                    answer = reply == null ? null : BitConverter.ToString(reply);
                }
                else
                {
                    StringBuilder cmd = new StringBuilder();
                    for (byte c; (c = Read(stream, 1)[0]) != '\r'; )
                        cmd.Append((char)c);
                    request = cmd.ToString();
                    answer = Answer(request);
                    reply = answer == null ? null : Encoding.ASCII.GetBytes(answer + "\r");
                }
                Console.WriteLine(request + " -> " + (answer ?? "(silent)"));
                if (reply != null)
                    stream.Write(reply, 0, reply.Length);
            }
        }
        catch (IOException)
        {
        }
        client.Close();
    }

    private static byte[] Read(NetworkStream stream, int count)
    {
        byte[] buf = new byte[count];
        for (int n = 0, got; n < count; n += got)
            if ((got = stream.Read(buf, n, count - n)) == 0)
                throw new IOException("connection closed");
        return buf;
    }

    //the reply to one command, null for another address
    public string Answer(string cmd)
    {
        if (cmd.Length < 3 || cmd.Substring(1, 2) != ID)
            return null;
        lock (this)
        {
            Match m = Regex.Match(cmd, @"^@..(HI|LO)([+-][0-9.]+)C(\d)([ML])D(-?\d+)$");
            if (m.Success && int.Parse(m.Groups[3].Value) < 8)
            {
                int hilo = m.Groups[1].Value == "HI" ? 1 : 0, ch = int.Parse(m.Groups[3].Value);
                limit[hilo, ch] = m.Groups[2].Value;
                mode[hilo, ch] = m.Groups[4].Value[0];
                doCh[hilo, ch] = int.Parse(m.Groups[5].Value);
                return "!" + ID;
            }
            m = Regex.Match(cmd, @"^@..([DR])([HL])C(\d)$");
            if (m.Success && int.Parse(m.Groups[3].Value) < 8)
            {
                int hilo = m.Groups[2].Value == "H" ? 1 : 0, ch = int.Parse(m.Groups[3].Value);
                if (m.Groups[1].Value == "R")
                    return "!" + ID + limit[hilo, ch] + mode[hilo, ch] + "D" + doCh[hilo, ch];
                mode[hilo, ch] = 'D';
                return "!" + ID;
            }
            return "?" + ID;
        }
    }

    //the reply to one Modbus TCP request (functions 3, 6, 16), null for another unit
    public byte[] AnswerModbus(byte[] frame)
    {
        if (frame[6] != Convert.ToByte(ID, 16))
            return null;
        byte function = frame[7];
        int reg = frame[8] << 8 | frame[9], count = function == 6 ? 1 : frame[10] << 8 | frame[11];
        byte[] pdu;
        lock (this)
        {
            // A zero register count gets exception code 2 here, and the byte-count field of
            // function 16 is never checked; the Modbus standard answers a count outside 1 to 125,
            // or a byte count other than twice it, with exception code 3.
            if (function != 3 && function != 6 && function != 16)
                pdu = new byte[] { (byte)(function | 0x80), 1 };
            else if (count < 1 || Enumerable.Range(reg, count).Any(r => (r < 256 || r >= 256 + 24) && (r < 512 || r >= 512 + 24)))
                pdu = new byte[] { (byte)(function | 0x80), 2 };
            else if (function == 3)
                pdu = new byte[] { 3, (byte)(2 * count) }.Concat(regs.Skip(reg).Take(count).SelectMany(v => new byte[] { (byte)(v >> 8), (byte)v })).ToArray();
            else
            {
                int data = function == 6 ? 10 : 13;
                for (int i = 0; i < count; i++)
                    regs[reg + i] = (short)(frame[data + 2 * i] << 8 | frame[data + 2 * i + 1]);
                pdu = frame.Skip(7).Take(5).ToArray();
            }
        }
        return frame.Take(4).Concat(new byte[] { 0, (byte)(pdu.Length + 1), frame[6] }).Concat(pdu).ToArray();
    }
}

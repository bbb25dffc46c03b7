// Stand-in for the AI module, a device these machines lack: a console program that plays one module
// answering DCON alarm commands on 127.0.0.1. Usage: ModuleStub [port] [address]
using System;
using System.IO;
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
    //[hilo, ch]: hilo 0 low, 1 high
    public string[,] limit = new string[2, 8];
    public char[,] mode = new char[2, 8];
    public int[,] doCh = new int[2, 8];

    public static void Main(string[] args)
    {
        ModuleStub stub = new ModuleStub(args.Length > 0 ? int.Parse(args[0]) : DefaultPort, args.Length > 1 ? args[1] : "01");
        Console.WriteLine("module " + stub.ID + " listening on " + stub.listener.LocalEndpoint);
        stub.Serve();
    }

    public ModuleStub(int port, string id)
    {
        ID = id;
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
        StringBuilder cmd = new StringBuilder();
        int c;
        try
        {
            while ((c = stream.ReadByte()) >= 0)
            {
                if (c != '\r')
                {
                    cmd.Append((char)c);
                    continue;
                }
                string reply = Answer(cmd.ToString());
                Console.WriteLine(cmd + " -> " + (reply ?? "(silent)"));
                cmd.Clear();
                if (reply == null)
                    continue;
                byte[] buf = Encoding.ASCII.GetBytes(reply + "\r");
                stream.Write(buf, 0, buf.Length);
            }
        }
        catch (IOException)
        {
        }
        client.Close();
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
}

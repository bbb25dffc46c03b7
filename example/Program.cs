using System;
using System.Windows.Forms;
using LANNOTRA;

//hosts MultiAIAlarmCtrl; command line: [host] [port] [protocol] [module ID] [AI channels] [DO channels]
static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        // The TCP connection opens here, so an unreachable host throws before any window appears.
        CIO io = new CIO(args.Length > 0 ? args[0] : "127.0.0.1", args.Length > 1 ? int.Parse(args[1]) : 10001);
        io.useProtocol = args.Length > 2 ? short.Parse(args[2]) : (short)0;
        io.module.ID = args.Length > 3 ? args[3] : "01";
        io.module.aiCh = args.Length > 4 ? short.Parse(args[4]) : (short)8;
        io.module.doCh = args.Length > 5 ? short.Parse(args[5]) : (short)4;

        Form form = new Form();
        form.Text = "AI Alarm";
        form.AutoSize = true;
        form.Controls.Add(new MultiAIAlarmCtrl(io, false));
        Application.Run(form);
    }
}

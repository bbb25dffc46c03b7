/*
 * Reads, writes and disables one AI channel's high or low alarm, each through a single request and
 * reply exchange in Protocol. With io.useProtocol above 0, the alarm is three Modbus holding
 * registers located by AlarmRegister and packed big-endian by Words. Otherwise a DCON text command
 * is built around the module ID. Results pass on Protocol's codes, and the read also returns 1 for
 * a reply it cannot parse.
 */
using System;
using System.Globalization;
using System.Linq;

namespace LANNOTRA
{
    //hilo: 0 low alarm, 1 high alarm; return 0 when the module accepted
    //Modbus (useProtocol > 0): holding registers limit, mode (0 D, 1 M, 2 L), DO channel of each alarm
    public static class AIProtocol
    {
        public static short DisableAI_Alarm(CIO io, ref CmdDebug dbg, short hilo, short ch)
        {
            byte[] reply;
            if (io.useProtocol > 0)
                return Protocol.SendModbus(io, ref dbg, 6, Words(AlarmRegister(hilo, ch) + 1, 0), out reply);

            string data;
            return Protocol.SendCmd(io, ref dbg, "@" + io.module.ID + (hilo == 1 ? "DH" : "DL") + "C" + ch, out data);
        }

        //mode: "M" or "L"; the limit has as many decimals as the type code's data format
        public static short SetMultiAI_ChAlarmSetting_HiLo(CIO io, ref CmdDebug dbg, short hilo, float limit, short ch, string mode, short doCh, short typeCode)
        {
            byte[] reply;
            // The function 16 body is the start register, a count of 3, a byte count of 6, then
            // the limit, the mode index and the DO channel; the limit is only rounded here, so 7.6
            // goes out as 8 and any scaling must be done before the call.
            if (io.useProtocol > 0)
                return Protocol.SendModbus(io, ref dbg, 16, Words(AlarmRegister(hilo, ch), 3).Concat(new byte[] { 6 })
                    .Concat(Words((int)Math.Round(limit), "DML".IndexOf(mode), doCh)).ToArray(), out reply);

            // The decimal count comes from the type code's scale (1000 gives 3, 1 gives 0);
            // typeCode indexes a 256-entry table, so it must lie in 0..255.
            int dec = (int)Math.Round(Math.Log10(Var.gMEnginSize[typeCode]));
            string fmt = dec > 0 ? "0." + new string('0', dec) : "0";
            // The two format sections force a sign and the invariant culture keeps a dot, so 5.25
            // with 3 decimals becomes +5.250, giving for example @01HI+5.250C1LD1.
            string cmd = "@" + io.module.ID + (hilo == 1 ? "HI" : "LO") + limit.ToString("+" + fmt + ";-" + fmt, CultureInfo.InvariantCulture)
                + "C" + ch + mode + "D" + doCh;

            string data;
            return Protocol.SendCmd(io, ref dbg, cmd, out data);
        }

        //mode: index into {"D","M","L"}; on a refusal or no reply: limit 0, mode 0, DO channel -1
        public static short GetMultiAI_ChAlarmSetting_HiLo(CIO io, ref CmdDebug dbg, short hilo, short ch, out float limit, out short mode, out short doCh)
        {
            // The defaults are set first, so every failing path below returns with them untouched.
            limit = 0;
            mode = 0;
            doCh = -1;

            short ret;
            if (io.useProtocol > 0)
            {
                byte[] reply;
                ret = Protocol.SendModbus(io, ref dbg, 3, Words(AlarmRegister(hilo, ch), 3), out reply);
                if (ret != 0)
                    return ret;
                // A good reply is the byte count 6 plus three words, 7 bytes in all; the limit
                // arrives as the raw register, unscaled.
                if (reply.Length != 7)
                    return 1;
                // Each word is big-endian and cast to short, so 0xFFFF reads as -1.
                limit = (short)(reply[1] << 8 | reply[2]);
                mode = (short)(reply[3] << 8 | reply[4]);
                doCh = (short)(reply[5] << 8 | reply[6]);
                return 0;
            }

            string data;
            ret = Protocol.SendCmd(io, ref dbg, "@" + io.module.ID + (hilo == 1 ? "RH" : "RL") + "C" + ch, out data);
            if (ret != 0)
                return ret;

            //(data)TDj
            int t = data.IndexOfAny(new char[] { 'D', 'M', 'L' });
            float value;
            short j;
            // t is the first D, M or L, which is the mode letter: +8.000MD2 gives limit 8, mode 1
            // and DO channel 2, and a disabled +8.000DD2 still parses, with mode 0.
            if (t < 0 || !float.TryParse(data.Substring(0, t), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || !data.Substring(t + 1).StartsWith("D") || !short.TryParse(data.Substring(t + 2), out j))
                return 1;

            limit = value;
            mode = (short)"DML".IndexOf(data[t]);
            doCh = j;
            return 0;
        }

        //first of the alarm's three registers
        private static int AlarmRegister(short hilo, short ch)
        {
            // Low alarms start at 256 and high alarms at 512, three registers per channel, so
            // channel 2's high alarm starts at 518.
            return (hilo == 1 ? 512 : 256) + 3 * ch;
        }

        //16-bit values, high byte first
        private static byte[] Words(params int[] values)
        {
            // Only the low 16 bits of each value are kept: 25000 gives 0x61 0xA8, and -1 gives
            // 0xFF 0xFF.
            return values.SelectMany(v => new byte[] { (byte)(v >> 8), (byte)v }).ToArray();
        }
    }
}

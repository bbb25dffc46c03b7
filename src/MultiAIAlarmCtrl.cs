/*
 * Shows and edits the high and low alarm settings of each analog input channel of the module
 * behind gIO, with one row of controls per channel. The constructor prepares the rows, then
 * ShowAlarmConfig reads every channel from the device through GetAlarmConfig into hiAlarmStruct
 * and loAlarmStruct, fills the rows and hands both arrays to the stacked MultiDOAlarmCtrl. The
 * Setting button copies the rows back into those arrays, writes them with UpdateAIAlarm and reads
 * everything back again. When gIO.useProtocol is above zero, limits are scaled by a factor chosen
 * through the per-channel type code in useChTypeCode.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace LANNOTRA
{
    public partial class MultiAIAlarmCtrl : UserControl
    {
        /// <summary>
        /// Filled in the constructor from the executing assembly's name and version and from
        /// Protocol.GetVersion().
        /// </summary>
        public string assemName = string.Empty;
        public string assemVer = string.Empty;
        public string protoVer = string.Empty;

        private bool activated = false;
        private CIO gIO;
        private bool OffLineFlag = false;

        /// <summary>
        /// Digital output alarm panel placed below this control's own rows; it gets the alarm
        /// arrays each time ShowAlarmConfig runs.
        /// </summary>
        private MultiDOAlarmCtrl alarmDO;
        /// <summary>
        /// Indexed by AI channel and sized to aiCh. Written by GetAlarmConfig and by the Setting
        /// click, then read by UpdateAIAlarm and ShowAlarmConfig.
        /// </summary>
        public AI_AlarmStruc[] loAlarmStruct;
        public AI_AlarmStruc[] hiAlarmStruct;

        /// <summary>
        /// Type code per channel, used to pick the scale factor in Var.gMEnginSize and passed on to
        /// the protocol. It stays all zero until UpdateAlarmTypeCode is called, so the first read
        /// in the constructor uses entry 0 for every channel.
        /// </summary>
        private byte[] useChTypeCode = new byte[256];

        public MultiAIAlarmCtrl(CIO io, bool ifOffline)
        {
            //get version number
            AssemblyName thisAssemName = Assembly.GetExecutingAssembly().GetName();
            assemName = thisAssemName.Name;
            assemVer = thisAssemName.Version.ToString();
            protoVer = Protocol.GetVersion();

            // Must run first, because InitUI and the channel arrays below refer to the designer
            // controls it creates.
            InitializeComponent();

            gIO = io;
            OffLineFlag = ifOffline;

            InitUI();
            // Both arrays must exist before ShowAlarmConfig at the end of the constructor writes
            // into them.
            loAlarmStruct = new AI_AlarmStruc[io.module.aiCh];
            hiAlarmStruct = new AI_AlarmStruc[io.module.aiCh];

            alarmDO = new MultiDOAlarmCtrl(gIO, OffLineFlag);
            // Stacks the DO panel directly below the existing content. For example, with the
            // designer height of 295 and a panel 100 high, the panel's top is 295 and this control
            // grows to 395.
            alarmDO.Top = Height;
            Height += alarmDO.Height;
            Controls.Add(alarmDO);

            activated = false;

            // Queries the device during construction, so the rows start out with the module's
            // current settings.
            ShowAlarmConfig();
        }
        //+++++++++++++++++++++++++++++++++++++++++++++++++++ add for multicount
        private void InitUI()
        {
            //set UI
            Label[] lbAlarm = new Label[] { lbAlarm0, lbAlarm1, lbAlarm2, lbAlarm3, lbAlarm4, lbAlarm5, lbAlarm6, lbAlarm7 };

            // Each array is ordered by channel, so index n in any of them is row n. Other methods
            // rebuild these same arrays, and the order has to match.
            ComboBox[] HiAlarmMode = new ComboBox[] { cboHiAlarm0, cboHiAlarm1, cboHiAlarm2, cboHiAlarm3, cboHiAlarm4, cboHiAlarm5, cboHiAlarm6, cboHiAlarm7 };
            TextBox[] HiAlarmLimit = new TextBox[] { txtHiLimit0, txtHiLimit1, txtHiLimit2, txtHiLimit3, txtHiLimit4, txtHiLimit5, txtHiLimit6, txtHiLimit7 };
            ComboBox[] HiAlarmDO = new ComboBox[] { cboHiAlarmDO0, cboHiAlarmDO1, cboHiAlarmDO2, cboHiAlarmDO3, cboHiAlarmDO4, cboHiAlarmDO5, cboHiAlarmDO6, cboHiAlarmDO7 };
            ComboBox[] LoAlarmMode = new ComboBox[] { cboLoAlarm0, cboLoAlarm1, cboLoAlarm2, cboLoAlarm3, cboLoAlarm4, cboLoAlarm5, cboLoAlarm6, cboLoAlarm7 };
            TextBox[] LoAlarmLimit = new TextBox[] { txtLoLimit0, txtLoLimit1, txtLoLimit2, txtLoLimit3, txtLoLimit4, txtLoLimit5, txtLoLimit6, txtLoLimit7 };
            ComboBox[] LoAlarmDO = new ComboBox[] { cboLoAlarmDO0, cboLoAlarmDO1, cboLoAlarmDO2, cboLoAlarmDO3, cboLoAlarmDO4, cboLoAlarmDO5, cboLoAlarmDO6, cboLoAlarmDO7 };

            //DO combo box
            for (int ch = 0; ch < AICh; ch++)
            {
                // Replaces the designer's fixed list with exactly DOCh entries. Item index then
                // equals the DO channel number, which is how SelectedIndex and alarmDOCh map onto
                // each other.
                HiAlarmDO[ch].Items.Clear();
                LoAlarmDO[ch].Items.Clear();
                for (int i = 0; i < DOCh; i++)
                {
                    HiAlarmDO[ch].Items.Add(i.ToString());
                    LoAlarmDO[ch].Items.Add(i.ToString());
                }
            }
            //unused channels
            for (int ch = AICh; ch < lbAlarm.Length; ch++)
            {
                lbAlarm[ch].Visible = false;

                HiAlarmMode[ch].Visible = false;
                HiAlarmLimit[ch].Visible = false;
                HiAlarmDO[ch].Visible = false;
                LoAlarmMode[ch].Visible = false;
                LoAlarmLimit[ch].Visible = false;
                LoAlarmDO[ch].Visible = false;
            }

            //disable for the specified non-configurable modules
            if (gIO.module.ru87K == true && gIO.module.autoConfig == true)
            {
                for (int ch = 0; ch < AICh; ch++)
                {
                    lbAlarm[ch].Enabled = false;

                    HiAlarmMode[ch].Enabled = false;
                    HiAlarmLimit[ch].Enabled = false;
                    HiAlarmDO[ch].Enabled = false;
                    LoAlarmMode[ch].Enabled = false;
                    LoAlarmLimit[ch].Enabled = false;
                    LoAlarmDO[ch].Enabled = false;
                }
                btnConfigAlarm.Enabled = false;
            }
        }

        private void btnConfigAlarm_Click(object sender, EventArgs e)
        {
            // Listed in the same order as the combo items Disable, Momentary and Latch, so a
            // SelectedIndex can index this array directly.
            string[] almMode = new string[] { "D", "M", "L" };

            //add for multi count
            ComboBox[] HiAlarmMode = new ComboBox[] { cboHiAlarm0, cboHiAlarm1, cboHiAlarm2, cboHiAlarm3, cboHiAlarm4, cboHiAlarm5, cboHiAlarm6, cboHiAlarm7 };
            TextBox[] HiAlarmLimit = new TextBox[] { txtHiLimit0, txtHiLimit1, txtHiLimit2, txtHiLimit3, txtHiLimit4, txtHiLimit5, txtHiLimit6, txtHiLimit7 };
            ComboBox[] HiAlarmDO = new ComboBox[] { cboHiAlarmDO0, cboHiAlarmDO1, cboHiAlarmDO2, cboHiAlarmDO3, cboHiAlarmDO4, cboHiAlarmDO5, cboHiAlarmDO6, cboHiAlarmDO7 };
            ComboBox[] LoAlarmMode = new ComboBox[] { cboLoAlarm0, cboLoAlarm1, cboLoAlarm2, cboLoAlarm3, cboLoAlarm4, cboLoAlarm5, cboLoAlarm6, cboLoAlarm7 };
            TextBox[] LoAlarmLimit = new TextBox[] { txtLoLimit0, txtLoLimit1, txtLoLimit2, txtLoLimit3, txtLoLimit4, txtLoLimit5, txtLoLimit6, txtLoLimit7 };
            ComboBox[] LoAlarmDO = new ComboBox[] { cboLoAlarmDO0, cboLoAlarmDO1, cboLoAlarmDO2, cboLoAlarmDO3, cboLoAlarmDO4, cboLoAlarmDO5, cboLoAlarmDO6, cboLoAlarmDO7 };

            short ch;
            for (ch = 0; ch < AICh; ch++)
            {
                // An empty DO selection gives -1 here. Every mode combo needs a selection, because
                // a SelectedIndex of -1 would fall outside almMode.
                loAlarmStruct[ch].alarmDOCh = Convert.ToInt16(LoAlarmDO[ch].SelectedIndex);
                loAlarmStruct[ch].alarmLimit = Utility.Str2Float(LoAlarmLimit[ch].Text);
                loAlarmStruct[ch].alarmMode = almMode[LoAlarmMode[ch].SelectedIndex];

                hiAlarmStruct[ch].alarmDOCh = Convert.ToInt16(HiAlarmDO[ch].SelectedIndex);
                hiAlarmStruct[ch].alarmLimit = Utility.Str2Float(HiAlarmLimit[ch].Text);
                hiAlarmStruct[ch].alarmMode = almMode[HiAlarmMode[ch].SelectedIndex];
            }

            // The settings are read back right after writing, so the rows and the DO panel show
            // what the device now reports.
            UpdateAIAlarm();
            ShowAlarmConfig();
            
        }

        /// <summary>
        /// Converted by Utility.ToFirmware from the module's firmware value.
        /// </summary>
        public int Firmware
        { get { return Utility.ToFirmware(gIO.module.Firmware); } }
        public string ID
        { get { return gIO.module.ID; } }
        /// <summary>
        /// AICh and DOCh set the bounds of every channel loop and of the DO item lists.
        /// </summary>
        public short AICh
        { get { return gIO.module.aiCh; } }
        public short DOCh
        { get { return gIO.module.doCh; } }

        /// <summary>
        /// For each channel, the low alarm (selector 0) is sent before the high alarm (selector 1).
        /// The method returns only the result of the last protocol call, because each call
        /// overwrites ret.
        /// </summary>
        private short UpdateAIAlarm()
        {
            string[] tag = { "Low_Alarm", "High_Alarm" };

            short ret = 0;
            CmdDebug dbg;

            for (short ch = 0; ch < AICh; ch++)
            {
                //Low Alarm
                if (loAlarmStruct[ch].alarmMode == "D")
                {
                    dbg = new CmdDebug("DisableAI_" + tag[0]);//07.07.18
                    ret = AIProtocol.DisableAI_Alarm(gIO, ref dbg, 0, ch);//10.22.18
                }
                else
                {
                    dbg = new CmdDebug("EnableAI_" + tag[0]);//07.07.18
                    // Scaled by the factor chosen by the channel's type code, and GetAlarmConfig
                    // divides by the same factor. For example, with a factor of 10, a limit of 2.5
                    // is sent as 25 and shows again as 2.5 after the read.
                    if (gIO.useProtocol > 0)
                        ret = AIProtocol.SetMultiAI_ChAlarmSetting_HiLo(gIO, ref dbg, 0, loAlarmStruct[ch].alarmLimit * Var.gMEnginSize[useChTypeCode[ch]], ch, loAlarmStruct[ch].alarmMode, loAlarmStruct[ch].alarmDOCh, useChTypeCode[ch]); //08.09.18
                    else
                        ret = AIProtocol.SetMultiAI_ChAlarmSetting_HiLo(gIO, ref dbg, 0, loAlarmStruct[ch].alarmLimit, ch, loAlarmStruct[ch].alarmMode, loAlarmStruct[ch].alarmDOCh, useChTypeCode[ch]); //08.09.18
                }

                //High Alarm
                if (hiAlarmStruct[ch].alarmMode == "D")
                {
                    dbg = new CmdDebug("DisableAI_" + tag[1]);//07.07.18
                    ret = AIProtocol.DisableAI_Alarm(gIO, ref dbg, 1, ch);//10.22.18
                }
                else
                {
                    dbg = new CmdDebug("EnableAI_" + tag[1]);//07.07.18
                    if (gIO.useProtocol > 0)
                        ret = AIProtocol.SetMultiAI_ChAlarmSetting_HiLo(gIO, ref dbg, 1, hiAlarmStruct[ch].alarmLimit * Var.gMEnginSize[useChTypeCode[ch]], ch, hiAlarmStruct[ch].alarmMode, hiAlarmStruct[ch].alarmDOCh, useChTypeCode[ch]); //08.09.18
                    else
                        ret = AIProtocol.SetMultiAI_ChAlarmSetting_HiLo(gIO, ref dbg, 1, hiAlarmStruct[ch].alarmLimit, ch, hiAlarmStruct[ch].alarmMode, hiAlarmStruct[ch].alarmDOCh, useChTypeCode[ch]); //08.09.18
                }
            }

            return ret;
        }

        //08.09.18
        public void UpdateAlarmTypeCode(byte[] chTypeCode)
        {
            // Copies only chTypeCode.Length entries and leaves the rest as they were; more than
            // 256 entries would overrun the array. Limits already on screen are rescaled only by
            // the next ShowAlarmConfig.
            for (int i = 0; i < chTypeCode.Length; i++)
                this.useChTypeCode[i] = chTypeCode[i];
        }

        /// <summary>
        /// Reads all high alarms first, then all low alarms. The device's mode number 0, 1 or 2 is
        /// turned into "D", "M" or "L" by indexing almMode. Like UpdateAIAlarm, it returns only the
        /// last call's result.
        /// </summary>
        private short GetAlarmConfig()
        {
            short ret = 0;

            string[] almMode = new string[] { "D", "M", "L" };

            CmdDebug dbg = new CmdDebug("DILoLatch");

            float limit = 0;
            short mode = 0, almDOCh = -1;//07.14.18

            // Selector 1 asks the device for the high alarm of channel ch.
            for (short ch = 0; ch < AICh; ch++)//07.05.18
            {
                dbg = new CmdDebug("AI_Hi_Alarm_Ch_" + ch.ToString());//07.07.18
                ret = AIProtocol.GetMultiAI_ChAlarmSetting_HiLo(gIO, ref dbg, 1, ch, out limit, out mode, out almDOCh);
                hiAlarmStruct[ch].alarmMode = almMode[mode];
                if (gIO.useProtocol > 0)
                    //08.09.18
                    hiAlarmStruct[ch].alarmLimit = limit / Var.gMEnginSize[useChTypeCode[ch]];
                else
                    hiAlarmStruct[ch].alarmLimit = limit;
                hiAlarmStruct[ch].alarmDOCh = almDOCh;
            }

            // Selector 0 asks the device for the low alarm of channel ch.
            for (short ch = 0; ch < AICh; ch++)//07.05.18
            {
                dbg = new CmdDebug("AI_Lo_Alarm_Ch_" + ch.ToString());//07.07.18
                ret = AIProtocol.GetMultiAI_ChAlarmSetting_HiLo(gIO, ref dbg, 0, ch, out limit, out mode, out almDOCh);
                loAlarmStruct[ch].alarmMode = almMode[mode];
                if (gIO.useProtocol > 0)
                    //08.09.18
                    loAlarmStruct[ch].alarmLimit = limit / Var.gMEnginSize[useChTypeCode[ch]];
                else
                    loAlarmStruct[ch].alarmLimit = limit;
                loAlarmStruct[ch].alarmDOCh = almDOCh;
            }

            return ret;
        }

        /// <summary>
        /// Public, so callers can refresh the rows from the device, for example after
        /// UpdateAlarmTypeCode changes the scaling.
        /// </summary>
        public void ShowAlarmConfig()
        {
            GetAlarmConfig();

            //add for multi count
            ComboBox[] HiAlarmMode = new ComboBox[] { cboHiAlarm0, cboHiAlarm1, cboHiAlarm2, cboHiAlarm3, cboHiAlarm4, cboHiAlarm5, cboHiAlarm6, cboHiAlarm7 };
            TextBox[] HiAlarmLimit = new TextBox[] { txtHiLimit0, txtHiLimit1, txtHiLimit2, txtHiLimit3, txtHiLimit4, txtHiLimit5, txtHiLimit6, txtHiLimit7 };
            ComboBox[] HiAlarmDO = new ComboBox[] { cboHiAlarmDO0, cboHiAlarmDO1, cboHiAlarmDO2, cboHiAlarmDO3, cboHiAlarmDO4, cboHiAlarmDO5, cboHiAlarmDO6, cboHiAlarmDO7 };
            ComboBox[] LoAlarmMode = new ComboBox[] { cboLoAlarm0, cboLoAlarm1, cboLoAlarm2, cboLoAlarm3, cboLoAlarm4, cboLoAlarm5, cboLoAlarm6, cboLoAlarm7 };
            TextBox[] LoAlarmLimit = new TextBox[] { txtLoLimit0, txtLoLimit1, txtLoLimit2, txtLoLimit3, txtLoLimit4, txtLoLimit5, txtLoLimit6, txtLoLimit7 };
            ComboBox[] LoAlarmDO = new ComboBox[] { cboLoAlarmDO0, cboLoAlarmDO1, cboLoAlarmDO2, cboLoAlarmDO3, cboLoAlarmDO4, cboLoAlarmDO5, cboLoAlarmDO6, cboLoAlarmDO7 };

            short ch;

            for (ch = 0; ch < AICh; ch++)
            {
                //low alarmmode
                LoAlarmDO[ch].SelectedIndex = loAlarmStruct[ch].alarmDOCh;
                LoAlarmLimit[ch].Text = loAlarmStruct[ch].alarmLimit.ToString();

                // alarmMode always holds one of the three codes set by GetAlarmConfig, so one of
                // these cases matches.
                switch (loAlarmStruct[ch].alarmMode)
                {
                    case "D":
                        LoAlarmMode[ch].SelectedIndex = 0;
                        break;

                    case "M":
                        LoAlarmMode[ch].SelectedIndex = 1;
                        break;

                    case "L":
                        LoAlarmMode[ch].SelectedIndex = 2;
                        break;
                }

                //high alarmmode
                HiAlarmDO[ch].SelectedIndex = hiAlarmStruct[ch].alarmDOCh;
                HiAlarmLimit[ch].Text = hiAlarmStruct[ch].alarmLimit.ToString();

                switch (hiAlarmStruct[ch].alarmMode)
                {
                    case "D":
                        HiAlarmMode[ch].SelectedIndex = 0;
                        break;

                    case "M":
                        HiAlarmMode[ch].SelectedIndex = 1;
                        break;

                    case "L":
                        HiAlarmMode[ch].SelectedIndex = 2;
                        break;
                }
            }

            //Alarm constrution 
            alarmDO.UpdateAlarmMap(hiAlarmStruct, loAlarmStruct);
        }
    }
}

/*
 * Runs MultiAIAlarmCtrl against a ModuleStub on a loopback port. Each test seeds the stub's state
 * directly, through Answer or regs, then opens the control in a shown form. It then checks the
 * child controls by name, or the stub's state after a button click. Start can be called again to
 * switch to a Modbus stub, and the earlier stub keeps listening on its background thread.
 */
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using LANNOTRA;
using Xunit;

//the control joined to a module stand-in, as the example joins them
public class MultiAIAlarmCtrlTests
{
    private ModuleStub stub;
    private CIO io;

    /// <summary>
    /// xUnit builds a new instance for each test, so each test starts with its own DCON stub and
    /// connection.
    /// </summary>
    public MultiAIAlarmCtrlTests()
    {
        Start(0);
    }

    private void Start(short protocol)
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for the
        // client.
        stub = new ModuleStub(0, "01", protocol);
        // Serve never returns, so it runs on a background thread that does not keep the test
        // process alive.
        new Thread(stub.Serve) { IsBackground = true }.Start();
        io = new CIO("127.0.0.1", ((IPEndPoint)stub.listener.LocalEndpoint).Port);
        io.useProtocol = protocol;
        io.module.aiCh = 3;
        io.module.doCh = 4;
    }

    private MultiAIAlarmCtrl Open()
    {
        MultiAIAlarmCtrl ctrl = new MultiAIAlarmCtrl(io, false);
        Form form = new Form();
        form.Controls.Add(ctrl);
        form.Show();
        return ctrl;
    }

    /// <summary>
    /// Controls[name] searches direct children only and gives null for an unknown name, so a
    /// misspelt name shows up as a NullReferenceException in the assertion.
    /// </summary>
    private static T Get<T>(Control ctrl, string name) where T : Control
    {
        return (T)ctrl.Controls[name];
    }

    [Fact]
    public void OpenShowsTheModulesAlarms()
    {
        // The stub is seeded by calling Answer directly, without the socket, using the same DCON
        // text the control sends.
        stub.Answer("@01HI+8.000C0MD2");
        stub.Answer("@01LO-1.500C2LD3");
        MultiAIAlarmCtrl ctrl = Open();

        // Mode M is expected as "Momentary", the limit +8.000 as "8", and DO channel 2 as index 2.
        Assert.Equal("Momentary", Get<ComboBox>(ctrl, "cboHiAlarm0").Text);
        Assert.Equal("8", Get<TextBox>(ctrl, "txtHiLimit0").Text);
        Assert.Equal(2, Get<ComboBox>(ctrl, "cboHiAlarmDO0").SelectedIndex);
        Assert.Equal("Latch", Get<ComboBox>(ctrl, "cboLoAlarm2").Text);
        // The expected text is formatted in the current culture, so the check holds in any locale.
        Assert.Equal((-1.5f).ToString(), Get<TextBox>(ctrl, "txtLoLimit2").Text);
        Assert.Equal(3, Get<ComboBox>(ctrl, "cboLoAlarmDO2").SelectedIndex);
        Assert.Equal(new[] { "0", "1", "2", "3" }, Get<ComboBox>(ctrl, "cboLoAlarmDO1").Items.Cast<string>());
        // With aiCh 3, rows 0 to 2 are visible, and row 3 and above, up to row 7, are hidden.
        Assert.True(Get<Label>(ctrl, "lbAlarm2").Visible);
        Assert.False(Get<Label>(ctrl, "lbAlarm3").Visible);
        Assert.False(Get<ComboBox>(ctrl, "cboHiAlarm7").Visible);
    }

    [Fact]
    public void SettingWritesTheRowsAndShowsWhatWasReadBack()
    {
        MultiAIAlarmCtrl ctrl = Open();
        // Index 2 is Latch (mode L); the limit typed with four decimals must reach the stub as
        // +5.250.
        Get<ComboBox>(ctrl, "cboHiAlarm1").SelectedIndex = 2;
        Get<TextBox>(ctrl, "txtHiLimit1").Text = (5.25f).ToString("0.0000");
        Get<ComboBox>(ctrl, "cboHiAlarmDO1").SelectedIndex = 1;
        Get<Button>(ctrl, "btnConfigAlarm").PerformClick();

        Assert.Equal("+5.250", stub.limit[1, 1]);
        Assert.Equal('L', stub.mode[1, 1]);
        Assert.Equal(1, stub.doCh[1, 1]);
        // The textbox is expected to show the value read back, in the float's default formatting.
        Assert.Equal((5.25f).ToString(), Get<TextBox>(ctrl, "txtHiLimit1").Text);
        Assert.Equal("Latch", Get<ComboBox>(ctrl, "cboHiAlarm1").Text);
    }

    [Fact]
    public void DisableSendsTheDisableCommandAndAnEmptyLimitIsZero()
    {
        stub.Answer("@01HI+8.000C0MD2");
        stub.Answer("@01LO+3.000C0MD1");
        MultiAIAlarmCtrl ctrl = Open();
        Get<ComboBox>(ctrl, "cboHiAlarm0").SelectedIndex = 0;
        Get<TextBox>(ctrl, "txtLoLimit0").Text = "";
        Get<TextBox>(ctrl, "txtLoLimit1").Text = "abc";
        Get<ComboBox>(ctrl, "cboLoAlarm1").SelectedIndex = 1;
        Get<Button>(ctrl, "btnConfigAlarm").PerformClick();

        // Selecting index 0 sends the disable command, which resets only the mode to D and leaves
        // the stored limit +8.000.
        Assert.Equal('D', stub.mode[1, 0]);
        Assert.Equal("+8.000", stub.limit[1, 0]);
        Assert.Equal('M', stub.mode[0, 0]);
        // The empty limit and the unparsable "abc" are both expected to reach the module as
        // +0.000.
        Assert.Equal("+0.000", stub.limit[0, 0]);
        Assert.Equal("+0.000", stub.limit[0, 1]);
        Assert.Equal('M', stub.mode[0, 1]);
    }

    [Fact]
    public void RefusalAndNoReplyGiveTheDefaults()
    {
        stub.Answer("@01HI+8.000C0MD2");
        CmdDebug dbg = new CmdDebug("AI_Hi_Alarm_Ch_9");
        float limit;
        short mode, doCh;

        // Channel 9 is outside the stub's eight channels, so the DCON read gets ?01, returns 1 and
        // leaves the defaults.
        Assert.Equal(1, AIProtocol.GetMultiAI_ChAlarmSetting_HiLo(io, ref dbg, 1, 9, out limit, out mode, out doCh));
        Assert.Equal("?01", dbg.received);
        Assert.Equal(new object[] { 0f, (short)0, (short)-1 }, new object[] { limit, mode, doCh });

        // Under Modbus, register 512 + 27 lies outside the stub's ranges, so function 3 is refused
        // with code 2, which is logged ending -83-02.
        Start(1);
        Assert.Equal(1, AIProtocol.GetMultiAI_ChAlarmSetting_HiLo(io, ref dbg, 1, 9, out limit, out mode, out doCh));
        Assert.EndsWith("-83-02", dbg.received);
        Assert.Equal(new object[] { 0f, (short)0, (short)-1 }, new object[] { limit, mode, doCh });

        // For unit 2 the stub stays silent, the one-second read timeout expires and the call
        // returns -1.
        io.module.ID = "02";
        Assert.Equal(-1, AIProtocol.GetMultiAI_ChAlarmSetting_HiLo(io, ref dbg, 1, 0, out limit, out mode, out doCh));
        Assert.Equal(new object[] { 0f, (short)0, (short)-1 }, new object[] { limit, mode, doCh });
    }

    [Fact]
    public void ModbusScalesTheLimitsByTheChannelsTypeCode()
    {
        Start(1);
        // Channel 2's high alarm starts at 512 + 6: limit 7, mode 1 (M).
        stub.regs[512 + 6] = 7;
        stub.regs[512 + 7] = 1;
        MultiAIAlarmCtrl ctrl = Open();
        // Channel 0's code 0x05 scales by 10000 and channel 1's code 0x08 by 1000, so 2.5 must be
        // written as 25000 and 8 as 8000.
        ctrl.UpdateAlarmTypeCode(new byte[] { 0x05, 0x08, 0x00 });
        Get<ComboBox>(ctrl, "cboHiAlarm0").SelectedIndex = 1;
        Get<TextBox>(ctrl, "txtHiLimit0").Text = (2.5f).ToString();
        Get<ComboBox>(ctrl, "cboHiAlarmDO0").SelectedIndex = 1;
        Get<ComboBox>(ctrl, "cboLoAlarm1").SelectedIndex = 2;
        Get<TextBox>(ctrl, "txtLoLimit1").Text = "8";
        Get<ComboBox>(ctrl, "cboLoAlarmDO1").SelectedIndex = 3;
        Get<ComboBox>(ctrl, "cboHiAlarm2").SelectedIndex = 0;
        Get<Button>(ctrl, "btnConfigAlarm").PerformClick();

        // Channel 0 high: 25000, mode 1, DO 1; channel 1 low, at 256 + 3: 8000, mode 2, DO 3;
        // channel 2 high keeps limit 7, and only its mode drops to 0.
        Assert.Equal(new short[] { 25000, 1, 1 }, stub.regs.Skip(512).Take(3));
        Assert.Equal(new short[] { 8000, 2, 3 }, stub.regs.Skip(256 + 3).Take(3));
        Assert.Equal(new short[] { 7, 0 }, stub.regs.Skip(512 + 6).Take(2));
        // Read back, the raw registers are expected to be divided by the same scale, so 25000
        // shows as 2.5.
        Assert.Equal((2.5f).ToString(), Get<TextBox>(ctrl, "txtHiLimit0").Text);
        Assert.Equal("8", Get<TextBox>(ctrl, "txtLoLimit1").Text);
        Assert.Equal("Latch", Get<ComboBox>(ctrl, "cboLoAlarm1").Text);
    }

    [Fact]
    public void NonConfigurableModuleDisablesSettingAndTheUsedRows()
    {
        // With both flags set, the button and the used rows are expected to be disabled.
        io.module.ru87K = true;
        io.module.autoConfig = true;
        MultiAIAlarmCtrl ctrl = Open();

        Assert.False(Get<Button>(ctrl, "btnConfigAlarm").Enabled);
        Assert.False(Get<ComboBox>(ctrl, "cboHiAlarm0").Enabled);
        Assert.False(Get<TextBox>(ctrl, "txtLoLimit2").Enabled);
    }

    [Fact]
    public void AlarmMapShowsTheEnabledAlarmsOfEachDO()
    {
        // DO2 is driven by channel 0 high and channel 2 low, DO3 by channel 1 low, and DO0 and DO1
        // by none.
        stub.Answer("@01HI+8.000C0MD2");
        stub.Answer("@01LO+1.000C2LD2");
        stub.Answer("@01LO+1.000C1MD3");
        MultiAIAlarmCtrl ctrl = Open();

        // The map is looked up inside the child MultiDOAlarmCtrl, of which there must be exactly
        // one.
        ListBox map = Get<ListBox>(ctrl.Controls.OfType<MultiDOAlarmCtrl>().Single(), "lstAlarmMap");
        Assert.Equal(new[] { "DO0:", "DO1:", "DO2: CH0 High, CH2 Low", "DO3: CH1 Low" }, map.Items.Cast<string>());
    }

    [Fact]
    public void ModuleAndVersionInfo()
    {
        io.module.Firmware = "A2.07";
        MultiAIAlarmCtrl ctrl = Open();

        // Firmware "A2.07" is expected as 207, the same digit-joining that Utility.ToFirmware
        // does.
        Assert.Equal(207, ctrl.Firmware);
        Assert.Equal("01", ctrl.ID);
        Assert.Equal(3, ctrl.AICh);
        Assert.Equal(4, ctrl.DOCh);
        Assert.Equal("LANNOTRA", ctrl.assemName);
        // The version is expected to be that of the assembly holding CIO, and the protocol version
        // that of Protocol.GetVersion.
        Assert.Equal(typeof(CIO).Assembly.GetName().Version.ToString(), ctrl.assemVer);
        Assert.Equal(Protocol.GetVersion(), ctrl.protoVer);
    }
}

/*
 * Shows, for each of the module's DO channels, which AI channel alarms drive it, as one list line
 * per DO built from alarm arrays the caller hands in.
 */
using System.Windows.Forms;

namespace LANNOTRA
{
    public partial class MultiDOAlarmCtrl : UserControl
    {
        private CIO gIO;
        private bool OffLineFlag = false;

        public MultiDOAlarmCtrl(CIO io, bool ifOffline)
        {
            InitializeComponent();

            gIO = io;
            OffLineFlag = ifOffline;
        }

        //for each DO channel, the enabled AI alarms that drive it
        public void UpdateAlarmMap(AI_AlarmStruc[] hiAlarmStruct, AI_AlarmStruc[] loAlarmStruct)
        {
            lstAlarmMap.Items.Clear();
            // Both arrays are indexed by AI channel, and loAlarmStruct must be at least as long as
            // hiAlarmStruct.
            for (int doCh = 0; doCh < gIO.module.doCh; doCh++)
            {
                string map = string.Empty;
                for (int ch = 0; ch < hiAlarmStruct.Length; ch++)
                {
                    if (hiAlarmStruct[ch].alarmMode != "D" && hiAlarmStruct[ch].alarmDOCh == doCh)
                        map += ", CH" + ch + " High";
                    if (loAlarmStruct[ch].alarmMode != "D" && loAlarmStruct[ch].alarmDOCh == doCh)
                        map += ", CH" + ch + " Low";
                }
                // Trimming the leading comma leaves "DO2: CH0 High, CH2 Low", or just "DO0:" when
                // no alarm drives that channel.
                lstAlarmMap.Items.Add("DO" + doCh + ":" + map.TrimStart(','));
            }
        }
    }
}

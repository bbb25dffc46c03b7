namespace LANNOTRA
{
    /// <summary>
    /// One alarm as MultiDOAlarmCtrl reads it. Mode "D" counts as disabled.
    /// </summary>
    public struct AI_AlarmStruc
    {
        public string alarmMode;//"D", "M" or "L"
        public float alarmLimit;
        public short alarmDOCh;//-1: none
    }
}

namespace FennoTor.Halcon.Model
{
    /// <summary>
    /// One row of CcCommunications: a link setting (ParamName, Value), an action step
    /// (SequenceIndex, ActionIndex) or a link to a message layout (MsgSettingID).
    /// </summary>
    public class CcCommunications
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int SequenceIndex { get; set; }
        public int ActionIndex { get; set; }
        public bool ActionInTest { get; set; }
        public string ParamName { get; set; }
        public string Value { get; set; }
        public int MsgSettingID { get; set; }
        public string Remark { get; set; }
    }
}

namespace FennoTor.Halcon
{
    /// <summary>
    /// Kinds of program (Config.FormType). -1 is the plain form and 1 the stepless one; 2, 7 and 8
    /// have their own meanings in FrontProcess.
    /// </summary>
    public enum FormType
    {
        /// <summary>
        /// Chip-on-board form: keeps no up-time records.
        /// </summary>
        COB = 3
    }
}

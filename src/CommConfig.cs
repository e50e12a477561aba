/*
 * Holds one set of communication settings in static members and moves it to and from a line-based
 * text file. Each line is split on "||". Two-part lines set a scalar such as CommName, three-part
 * lines starting with ReceiveMsgSetting or SendMsgSetting set one field of that MsgSetting, and
 * Index lines append an ActionSetting pair. LoadConfig fills the statics from the file and
 * SaveConfig writes them back in a form LoadConfig parses, so values round-trip apart from nulls.
 * The state is process-wide, so all callers share the last loaded or assigned values.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using FennoTor.Halcon.Utility.Logging;

namespace FennoTor.Halcon
{
   public static class CommConfig
    {
        public static string  CommName { get; set; }
        public static string  CommType { get; set; }

        public static string  LocIP { get; set; }

        public static string  LocPort { get; set; }
        public static string  RemIP { get; set; }

        public static string  RemPort { get; set; }
        public static string  OpenCommAction { get; set; }
        public static string  CloseCommAction { get; set; }
        public static string  AperiodicAction { get; set; }
        public static string  CallBackAction { get; set; }
        /// <summary>
        /// These are public fields, and LoadConfig replaces both objects with new instances, so
        /// code that kept a reference to an earlier MsgSetting keeps seeing the old values after a
        /// reload.
        /// </summary>
        public static MsgSetting ReceiveMsgSetting = new MsgSetting();
        public static MsgSetting SendMsgSetting = new MsgSetting();
        /// <summary>
        /// Holds Index/ActionIndex pairs in file order, and duplicate pairs are kept as separate
        /// entries. Loading an existing file clears this same list in place, while a missing file
        /// swaps in a new list, so a stored reference stays current only in the first case.
        /// </summary>
        public static List<ActionSetting>ActionSettings=new List<ActionSetting>();

        /// <summary>
        /// Defaults to a file named config next to the application. File.Exists treats the path as
        /// a file, so a directory with that name counts as missing.
        /// </summary>
        public static string ConfigPath { get; set; } = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "config");

        /// <summary>
        /// Uses the current ConfigPath, so assigning ConfigPath first redirects both this overload
        /// and the parameterless SaveConfig.
        /// </summary>
        public static bool LoadConfig()
        {
            return LoadConfig(ConfigPath);
        }

        public static bool LoadConfig(string path)
        {
            // A missing file is not an error: every setting is reset to empty, CommType to "0",
            // and the method reports success, so callers cannot tell a missing file from a loaded
            // one by the return value.
            if (!File.Exists(path))
            {
                CommName = "";
                // CommType is the only field reset to "0" instead of an empty string.
                CommType = "0";

                LocIP = "";

                LocPort = "";
                RemIP = "";

                RemPort = "";
                OpenCommAction = "";
                CloseCommAction = "";
                AperiodicAction = "";
                CallBackAction = "";
                ReceiveMsgSetting = new MsgSetting();
                SendMsgSetting = new MsgSetting();
                ActionSettings = new List<ActionSetting>();

                return true;
            }
            // When the file exists, only the lists and message settings are reset; scalar keys
            // absent from the file keep whatever value they had before this call.
            ActionSettings.Clear();
            // Fresh MsgSetting objects mean a message field absent from the file reverts to an
            // empty string, unlike the scalar keys, which keep their old values.
            ReceiveMsgSetting = new MsgSetting();
            SendMsgSetting = new MsgSetting();
            MsgSetting msgSetting = null;
            try
            {
                // Encoding.Default depends on the runtime and system, so a file should be read
                // where the default encoding matches the one SaveConfig used to write it.
                using (var sr = new StreamReader(path, Encoding.Default))
                {
                    while (true)
                    {
                        // ReadLine returns null at end of file, and both null and empty end the
                        // loop, so the first empty line stops loading and any lines after it are
                        // ignored.
                        var str = sr.ReadLine();
                        if (!string.IsNullOrEmpty(str))
                        {
                            // Trim removes only the line's leading and trailing blanks. A line of
                            // spaces becomes one empty part and is skipped, but spaces next to
                            // "||" stay in the key or value and make the key comparisons below
                            // fail.
                            str = str.Trim();
                            // Example: "RemPort||5000" gives ["RemPort", "5000"] and "Index||2||7"
                            // gives three parts. A scalar value that itself contains "||" is cut
                            // at the first separator, since only s[1] is kept.
                            var s = str.Split(new[] { "||" }, System.StringSplitOptions.None);
                            // Lines with no separator and lines with unknown keys are skipped
                            // without any message; key names are compared case-sensitively.
                            if (s.Length > 1)
                            {
                                if (s[0] == "CommName")
                                {
                                    // When a key appears on several lines, the last one wins
                                    // because each match simply overwrites the value.
                                    CommName = s[1];
                                }
                                else if (s[0] == "CommType")
                                {
                                    CommType = s[1];
                                }
                                else if (s[0] == "LocIP")
                                {
                                    LocIP = s[1];
                                }
                                else if (s[0] == "LocPort")
                                {
                                    LocPort = s[1];
                                }
                                else if (s[0] == "RemIP")
                                {
                                    RemIP = s[1];
                                }
                                else if (s[0] == "RemPort")
                                {
                                    RemPort = s[1];
                                }
                                else if (s[0] == "OpenCommAction")
                                {
                                    OpenCommAction = s[1];
                                }
                                else if (s[0] == "CloseCommAction")
                                {
                                    CloseCommAction = s[1];
                                }
                                else if (s[0] == "AperiodicAction")
                                {
                                    AperiodicAction = s[1];
                                }
                                else if (s[0] == "CallBackAction")
                                {
                                    CallBackAction = s[1];
                                }
                                else if (s[0] == "ReceiveMsgSetting")
                                {
                                    {
                                        // The field name comes from s[1] and the value from s[2].
                                        // A known field name with no third part, such as
                                        // "ReceiveMsgSetting||MessageLength", throws when s[2] is
                                        // read, and the catch below turns that into a false
                                        // result.
                                        msgSetting=ReceiveMsgSetting;
                                        if (s[1] == "MessageLength")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.MessageLength = s[2];
                                        }
                                        else if (s[1] == "ReceivedValue")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.ReceivedValue = s[2];
                                        }
                                        else if (s[1] == "PhotoFinishValue")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.PhotoFinishValue = s[2];
                                        }
                                        else if (s[1] == "SendingValue")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.SendingValue = s[2];
                                        }
                                        else if (s[1] == "Identification")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.Identification = s[2];
                                        }
                                        else if (s[1] == "IDLength")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.IDLength = s[2];
                                        }
                                        else if (s[1] == "IDStartingPosition")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.IDStartingPosition = s[2];
                                        }
                                        else if (s[1] == "ColorPosition")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.ColorPosition = s[2];
                                        }
                                        else if (s[1] == "ResultPosition")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.ResultPosition = s[2];
                                        }
                                        else if (s[1] == "Special1")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.Special1 = s[2];
                                        }
                                        else if (s[1] == "Special2")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.Special2 = s[2];
                                        }
                                        else if (s[1] == "Special3")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.Special3 = s[2];
                                        }
                                    }
                                }
                                else if (s[0] == "SendMsgSetting")
                                {
                                    {
                                        // Same layout as the ReceiveMsgSetting lines, applied to
                                        // SendMsgSetting; unknown field names in s[1] are skipped.
                                        msgSetting = SendMsgSetting;
                                        if (s[1] == "MessageLength")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.MessageLength = s[2];
                                        }
                                        else if (s[1] == "ReceivedValue")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.ReceivedValue = s[2];
                                        }
                                        else if (s[1] == "PhotoFinishValue")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.PhotoFinishValue = s[2];
                                        }
                                        else if (s[1] == "SendingValue")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.SendingValue = s[2];
                                        }
                                        else if (s[1] == "Identification")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.Identification = s[2];
                                        }
                                        else if (s[1] == "IDLength")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.IDLength = s[2];
                                        }
                                        else if (s[1] == "IDStartingPosition")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.IDStartingPosition = s[2];
                                        }
                                        else if (s[1] == "ColorPosition")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.ColorPosition = s[2];
                                        }
                                        else if (s[1] == "ResultPosition")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.ResultPosition = s[2];
                                        }
                                        else if (s[1] == "Special1")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.Special1 = s[2];
                                        }
                                        else if (s[1] == "Special2")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.Special2 = s[2];
                                        }
                                        else if (s[1] == "Special3")
                                        {
                                            if (msgSetting != null)
                                                msgSetting.Special3 = s[2];
                                        }
                                    }
                                }
                                else if (s[0] == "Index")
                                {
                                    // Both numbers go through int.Parse, so a non-numeric or
                                    // out-of-range value throws and ends loading with false; pairs
                                    // added from earlier lines stay in the list.
                                    ActionSettings.Add(new ActionSetting()
                                    {
                                        Index = int.Parse(s[1]),
                                        ActionIndex =int.Parse(s[2]),
                                    });
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, including parse and index errors, is logged with the full exception
                // and reported as false. Settings assigned from earlier lines are not rolled back,
                // so the statics can hold a mix of old and new values.
                Log.Error("Load comm config error " + ex.ToString());
                return false;
            }

            return true;
        }
        public static bool SaveConfig()
        {
            return SaveConfig(ConfigPath);
        }

        public static bool SaveConfig(string path)
        {

            // append is false, so the file is rewritten from scratch. There is no catch here, so
            // an I/O failure throws to the caller instead of returning false, and true only means
            // the write finished.
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.Default))
            {
                    // A null scalar is written as an empty value, for example "CommName||", which
                    // LoadConfig reads back as an empty string, so null does not survive a round
                    // trip.
                    sw.WriteLine("CommName||"+ CommName);
                    sw.WriteLine("CommType||"+ CommType);
                    sw.WriteLine("LocIP||"+ LocIP);
                    sw.WriteLine("LocPort||"+ LocPort );
                    sw.WriteLine("RemIP||"+ RemIP );
                    sw.WriteLine("RemPort||"+ RemPort);
                    sw.WriteLine("OpenCommAction||"+ OpenCommAction);
                    sw.WriteLine("CloseCommAction||"+ CloseCommAction);
                    sw.WriteLine("AperiodicAction||"+AperiodicAction);
                    sw.WriteLine("CallBackAction||"+CallBackAction);
                    // A null ReceiveMsgSetting writes no lines, and the next load leaves it as a
                    // fresh MsgSetting with empty fields.
                    if (ReceiveMsgSetting != null)
                    {
                        // Null fields are left out. MsgSetting starts every field as an empty
                        // string, so a default setting still writes all twelve lines. The write
                        // order differs from the load branches, which does not matter because
                        // loading matches each line by name.
                        if (ReceiveMsgSetting.MessageLength != null)
                            sw.WriteLine("ReceiveMsgSetting||" + "MessageLength||" + ReceiveMsgSetting.MessageLength);
                        if (ReceiveMsgSetting.Identification != null)
                            sw.WriteLine("ReceiveMsgSetting||" + "Identification||" + ReceiveMsgSetting.Identification);
                        if (ReceiveMsgSetting.ReceivedValue != null)
                            sw.WriteLine("ReceiveMsgSetting||" + "ReceivedValue||" + ReceiveMsgSetting.ReceivedValue);
                        if (ReceiveMsgSetting.PhotoFinishValue != null)
                            sw.WriteLine("ReceiveMsgSetting||" + "PhotoFinishValue||" + ReceiveMsgSetting.PhotoFinishValue);
                        if (ReceiveMsgSetting.SendingValue != null)
                            sw.WriteLine("ReceiveMsgSetting||" + "SendingValue||" + ReceiveMsgSetting.SendingValue);
                        if (ReceiveMsgSetting.IDLength != null)
                            sw.WriteLine("ReceiveMsgSetting||" + "IDLength||" + ReceiveMsgSetting.IDLength);
                        if (ReceiveMsgSetting.IDStartingPosition != null)
                            sw.WriteLine("ReceiveMsgSetting||" + "IDStartingPosition||" + ReceiveMsgSetting.IDStartingPosition);
                        if (ReceiveMsgSetting.ColorPosition != null)
                            sw.WriteLine("ReceiveMsgSetting||" + "ColorPosition||" + ReceiveMsgSetting.ColorPosition);
                        if (ReceiveMsgSetting.ResultPosition != null)
                            sw.WriteLine("ReceiveMsgSetting||" + "ResultPosition||" + ReceiveMsgSetting.ResultPosition);
                        if (ReceiveMsgSetting.Special1 != null)
                            sw.WriteLine("ReceiveMsgSetting||" + "Special1||" + ReceiveMsgSetting.Special1);
                        if (ReceiveMsgSetting.Special2 != null)
                            sw.WriteLine("ReceiveMsgSetting||" + "Special2||" + ReceiveMsgSetting.Special2);
                        if (ReceiveMsgSetting.Special3 != null)
                            sw.WriteLine("ReceiveMsgSetting||" + "Special3||" + ReceiveMsgSetting.Special3);
                    }
                    if (SendMsgSetting != null)
                    {
                        if (SendMsgSetting.MessageLength != null)
                            sw.WriteLine("SendMsgSetting||" + "MessageLength||" + SendMsgSetting.MessageLength);
                        if (SendMsgSetting.Identification != null)
                            sw.WriteLine("SendMsgSetting||" + "Identification||" + SendMsgSetting.Identification);
                        if (SendMsgSetting.ReceivedValue != null)
                            sw.WriteLine("SendMsgSetting||" + "ReceivedValue||" + SendMsgSetting.ReceivedValue);
                        if (SendMsgSetting.PhotoFinishValue != null)
                            sw.WriteLine("SendMsgSetting||" + "PhotoFinishValue||" + SendMsgSetting.PhotoFinishValue);
                        if (SendMsgSetting.SendingValue != null)
                            sw.WriteLine("SendMsgSetting||" + "SendingValue||" + SendMsgSetting.SendingValue);
                        if (SendMsgSetting.IDLength != null)
                            sw.WriteLine("SendMsgSetting||" + "IDLength||" + SendMsgSetting.IDLength);
                        if (SendMsgSetting.IDStartingPosition != null)
                            sw.WriteLine("SendMsgSetting||" + "IDStartingPosition||" + SendMsgSetting.IDStartingPosition);
                        if (SendMsgSetting.ColorPosition != null)
                            sw.WriteLine("SendMsgSetting||" + "ColorPosition||" + SendMsgSetting.ColorPosition);
                        if (SendMsgSetting.ResultPosition != null)
                            sw.WriteLine("SendMsgSetting||" + "ResultPosition||" + SendMsgSetting.ResultPosition);
                        if (SendMsgSetting.Special1 != null)
                            sw.WriteLine("SendMsgSetting||" + "Special1||" + SendMsgSetting.Special1);
                        if (SendMsgSetting.Special2 != null)
                            sw.WriteLine("SendMsgSetting||" + "Special2||" + SendMsgSetting.Special2);
                        if (SendMsgSetting.Special3 != null)
                            sw.WriteLine("SendMsgSetting||" + "Special3||" + SendMsgSetting.Special3);
                    }

                    // Each pair becomes one line such as "Index||1||3", the three-part form that
                    // LoadConfig parses with int.Parse.
                    foreach (var actionSetting in ActionSettings)
                    {
                        sw.WriteLine("Index||"+ actionSetting.Index .ToString()+"||"+ actionSetting.ActionIndex.ToString());
                    }
            }
            return true;
        }
    }

    /// <summary>
    /// One pair read from an Index line: Index comes from the second part and ActionIndex from the
    /// third.
    /// </summary>
    public class ActionSetting
    {
        public int Index { get; set; }
        public int ActionIndex { get; set; }
    }
    /// <summary>
    /// Message field values are kept as raw strings exactly as read from the file; nothing in this
    /// class parses or checks them.
    /// </summary>
    public class MsgSetting
    {
        /// <summary>
        /// Every field starts as an empty string rather than null, so SaveConfig writes each one
        /// and readers can compare against "" without null checks.
        /// </summary>
        public MsgSetting()
        {
            MessageLength = "";
            Identification = "";
            ReceivedValue = "";
            SendingValue = "";
            PhotoFinishValue = "";
            IDLength = "";
            IDStartingPosition = "";
            ColorPosition = "";
            ResultPosition = "";
            Special1 = "";
            Special2 = "";
            Special3 = "";
        }
        public string  MessageLength{ get; set; }
        public string  Identification { get; set; }
        public string  ReceivedValue { get; set; }
        public string  SendingValue { get; set; }
        public string  PhotoFinishValue { get; set; }
        public string  IDLength { get; set; }
        public string  IDStartingPosition { get; set; }
        public string  ColorPosition { get; set; }
        public string  ResultPosition { get; set; }
        public string  Special1 { get; set; }
        public string  Special2 { get; set; }
        public string  Special3 { get; set; }
    }
}

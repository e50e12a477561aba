/*
 * Internal settings record made only of integers, each defaulting to 0, with no behavior. It
 * groups a message length, several marker values, positions for the ID, color and result, three
 * Special slots and a Type.
 */
using Dapper;
using System;
using System.Xml.Serialization;


namespace FennoTor.Halcon.Model
{
    class CommMsgSetting
    {
        public int Id { get; set; }
        public int MessageLength { get; set; }
        public int Identification { get; set; }
        public int ReceivedValue { get; set; }
        public int PhotoFinishedValue { get; set; }
        public int SendingValue { get; set; }
        public int IDLength { get; set; }
        public int IDStartingPosition { get; set; }
        public int ColorPosition { get; set; }
        public int ResultPosition { get; set; }
        public int Special1 { get; set; }
        public int Special2 { get; set; }
        public int Special3 { get; set; }
        public int Type { get; set; }
    }
}

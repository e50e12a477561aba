/*
 * Internal record mapping a Classification, FuncName and ParamName to a ShowName, with integer
 * type, union and unit fields; it has no logic.
 */
namespace FennoTor.Halcon.Model
{
    class RcpShowName
    {
        public int Id { get; set; }
        public string Classification { get; set; }
        public string FuncName { get; set; }
        public string ParamName { get; set; }
        public int Type { get; set; }
        public string ShowName { get; set; }
        public int UnionId { get; set; }
        public int UnitType { get; set; }
        public int UnitValue { get; set; }
    }
}

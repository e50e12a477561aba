/*
 * Dictionary header record of code, name and sort order. Its single constructor sets all four
 * members, and no parameterless one exists.
 */
namespace FennoTor.Halcon.Model
{
    public class Dict
    {
        public int Id { get; set; }
        public string DictCode { get; set; }
        public string DictName { get; set; }
        public int Sort { get; set; }

        public Dict(int id, string dictCode, string dictName, int sort)
        {
            Id = id;
            DictCode = dictCode;
            DictName = dictName;
            Sort = sort;
        }
    }
}

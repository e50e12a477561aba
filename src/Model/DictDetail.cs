/*
 * Entry record that shares the DictCode member with Dict and adds its own code, name and sort
 * order. The only constructor requires all five values.
 */
namespace FennoTor.Halcon.Model
{
    public class DictDetail
    {
        public int Id { get; set; }
        public string DictCode { get; set; }
        public string DetailCode { get; set; }
        public string DetailName { get; set; }
        public int Sort { get; set; }

        public DictDetail(int id, string dictCode, string detailCode, string detailName, int sort)
        {
            Id = id;
            DictCode = dictCode;
            DetailCode = detailCode;
            DetailName = detailName;
            Sort = sort;
        }
    }
}

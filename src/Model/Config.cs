/*
 * Key/value setting record with an id and a remark. Its only constructor takes all four values, so
 * creating one always requires them.
 */
namespace FennoTor.Halcon.Model
{
    public class Config
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public string Remark { get; set; }

        public Config(int id, string key, string value, string remark)
        {
            Id = id;
            Key = key;
            Value = value;
            Remark = remark;
        }
    }
}

/*
 * Plain record with Name, NameEn, Priority, ProLevel and Classification; it has no logic.
 */
namespace FennoTor.Halcon.Model
{
    public class PlPriority
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string NameEn { get; set; }
        public int Priority { get; set; }
        public int ProLevel { get; set; }
        public string Classification { get; set; }
    }
}

/*
 * Plain record pairing a Key and a Type with a PasswordValue string; no logic.
 */
namespace FennoTor.Halcon.Model
{
    public class Password
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public string PasswordValue { get; set; }
        public string Type { get; set; }
    }
}

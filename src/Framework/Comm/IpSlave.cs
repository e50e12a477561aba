/*
 * An empty type with only a parameterless constructor and no fields.
 */
namespace FennoTor.Halcon.Framework.Comm
{
    public class IpSlave
    {
        public IpSlave()
        {

        }

    }
}

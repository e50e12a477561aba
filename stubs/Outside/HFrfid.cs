// Stand-in for the RFID reader's library (HFrfid), which no registry serves: a reader is a
// device, so this is only the class with the constructor ICCardTool calls.
namespace HFrfid
{
    public class RfidReader
    {
    }
}

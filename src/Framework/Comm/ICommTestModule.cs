/*
 * Contract of a communication test module: three bool status properties plus methods that drive
 * output signals, send a quality, colour, NG-code and id result, and read inputs, all returning
 * int.
 */
namespace FennoTor.Halcon.Framework.Comm
{
    public interface ICommTestModule
    {
        bool bOnline { get; set; }
        bool bCameraBusy { get; set; }
        bool bResultReady { get; set; }

        int OpenCloseTestComm(bool bOn);

        int OutputOnline(bool bOn);

        int OutputCameraBusy(bool bOn);

        int OutputResultReady(bool bNetwork);

        int OutputResult(int quality, int colorClass, int ngCode, int id);

        int InputOnline();

        int InputTrigger();

        int InputCanReceiveResult();
    }
}

/*
 * Communication element contract: open, close and initialise the link, raise triggers, signal
 * photo completion.
 */
namespace FennoTor.Halcon.Framework.Comm
{
    public interface IComm : IElement
    {
        bool IsCommOn { get; set; }

        event GetTriggerEventHandler OnTrigger;
        bool OpenComm();
        bool CloseComm();

        void Init();
        void SendPhotoCompletionSignal();
    }
}

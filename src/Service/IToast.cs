/*
 * Abstracts showing a short text message to the user as a toast.
 */
namespace AllertaMeteo.Service
{
    public interface IToast
    {
        void SendToast(string message);
    }
}

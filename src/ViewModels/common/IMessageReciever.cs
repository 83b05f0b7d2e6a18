/*
 * Contract for objects notified by a string key, with no other payload.
 */
namespace quant.ViewModels.common
{
    interface IMessageReciever
    {
        void OnRecieveMessageByKey(string key);
    }
}

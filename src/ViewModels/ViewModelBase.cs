/*
 * Abstract base for the view models, giving them property-change notification, one log4net logger,
 * and thin wrappers that register, unregister and send MVVM Light NotificationMessage<object>
 * messages on the default Messenger with a token.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight.Messaging;
using log4net;

namespace quant.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When called without an argument, CallerMemberName fills in the calling member's name.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// The logger is created in a static initializer, so it is keyed to ViewModelBase and
        /// shared by every subclass.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        protected virtual void RegisterDefaultNotificationMessageWithToken(ViewModelBase vm, object token, Action<GalaSoft.MvvmLight.Messaging.NotificationMessage<object>> action)
        {
            Messenger.Default.Register(vm, token, action);
        }

        protected virtual void UnregisterDefaultNotificationMessageWithToken(ViewModelBase vm, object token, Action<GalaSoft.MvvmLight.Messaging.NotificationMessage<object>> action)
        {
            Messenger.Default.Unregister(vm, token, action);
        }
        protected virtual void SendDefaultNotificationMessageWithToken(string messageKey, object message, object token)
        {
            // messageKey becomes the Notification string that receivers switch on, and message
            // becomes the Content. Delivery only reaches handlers registered with the same token.
            Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage<Object>(message, messageKey), token);
        }
    }
   
}

/*
 * Receives Firebase Cloud Messaging callbacks on Android as an exported service matched by the
 * MESSAGING_EVENT intent filter. OnNewToken stores each new registration token in MAUI Preferences
 * under "DeviceToken". OnMessageReceived acts only on messages that carry a notification payload:
 * it first broadcasts a PushNotificationRecieved message in-process through
 * WeakReferenceMessenger, then SendNotification posts a status-bar notification whose tap opens
 * MainActivity with the message's data pairs as intent extras.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using AndroidX.Core.App;
using Firebase.Messaging;
using Application = Android.App.Application;


using Context = Android.Content.Context;
using Intent = Android.Content.Intent;
using ActivityFlags = Android.Content.ActivityFlags;
using CommunityToolkit.Mvvm.Messaging;
using LorbeTo.Services.Messaging;

namespace LorbeTo.Platforms.Android.Service
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseService : Firebase.Messaging.FirebaseMessagingService
    {
        public FirebaseService() { }

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);

            if (Preferences.ContainsKey("DeviceToken"))
                Preferences.Remove("DeviceToken");

            Preferences.Set("DeviceToken", token);
        }
        /// <summary>
        /// Called when the android device received message
        /// </summary>
        /// <param name="message">Contain the Messgae sending from the firebase</param>
        public override async void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);
            // Data-only messages return null here and are dropped with no broadcast and no
            // notification.
            var notification = message.GetNotification();

            if (notification != null)
            {
                var msgData = "Recived";
                // The payload is fixed text, not the message content, so recipients learn only
                // that a push arrived; it goes out before the notification is posted.
                WeakReferenceMessenger.Default.Send(new LorbeTo.Services.Messaging.PushNotificationRecieved(msgData));
                SendNotification(message.GetNotification().Body, message.GetNotification().Title, message.Data); // passing FCM body here
            }
        }
        /// <summary>
        /// Build and Diaply the Notification in status bar 
        /// </summary>
        /// <param name="messageBody">Message Content In the Notification Display</param>
        /// <param name="tittle">Tittle in the Notificaction Display</param>
        /// <param name="data">Additional Data sending from the firebase</param>
        
        void SendNotification(string messageBody, string tittle,IDictionary<string, string> data)
        {
            // Casting the long tick count keeps only its low 32 bits, so the id may be negative;
            // calls at different ticks get different ids, giving each notification its own slot
            // and its own PendingIntent.
            var notificationId = (int)DateTime.Now.Ticks;

            var intent = new Intent(this, typeof(MainActivity));
            // With ClearTop and SingleTop, an existing MainActivity at the top receives the intent
            // instead of a new instance being started.
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.AddFlags(ActivityFlags.SingleTop);
            // Each data pair becomes a string extra, so the FCM data travels to MainActivity when
            // the notification is tapped.
            foreach (string key in data.Keys)
            {
                var value = data[key];
                intent.PutExtra(key, value);
            }

            // The request code equals the notification id, so UpdateCurrent only replaces extras
            // of a PendingIntent with that same id; newer Android versions require an explicit
            // mutability flag such as Immutable.
            var pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            // The notification is bound to the channel named by MainActivity.Channel_ID;
            // AutoCancel removes it once tapped, and Max priority matters where no channel
            // importance applies.
            var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.Channel_ID)
                         .SetContentTitle(tittle)
                         .SetSmallIcon(Resource.Mipmap.appicon)
                         .SetContentText(messageBody)
                         .SetChannelId(MainActivity.Channel_ID)
                         .SetContentIntent(pendingIntent)
                         .SetAutoCancel(true)
                         .SetPriority((int)NotificationPriority.Max);

            var notificationManager = NotificationManagerCompat.From(this);
            // Posting again with an id already shown would replace that notification; distinct
            // tick-based ids keep them side by side.
            notificationManager.Notify(notificationId, notificationBuilder.Build());
        }
    }
}

/*
 * Turns incoming Firebase Cloud Messaging messages into system notifications and records refreshed
 * tokens. OnMessageReceived hands the message's notification part and its data map to
 * SendNotification. SendNotification copies title, body and every data entry into an intent for
 * SplashActivity, wraps it in a pending intent and builds the notification, optionally fetching an
 * icon and a banner image through GetImageTaskAync. OnNewToken writes the token into the static
 * FCMServicesRenderer.InstanceID, the value that renderer's GetToken returns first, and marks the
 * device as not registered in preferences.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Gms.Tasks;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Firebase.Iid;
using Firebase.Messaging;
using WorkOrder.Services;
using Xamarin.Essentials;
using Debug = System.Diagnostics.Debug;
using Task = System.Threading.Tasks.Task;
using jalneRo;

namespace WorkOrder.Droid.Renderer
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FCMService : FirebaseMessagingService
    {
        static readonly string TAG = "FCM";

        public override void OnMessageReceived(RemoteMessage message)
        {
            // GetNotification is null for a data-only message; SendNotification then takes title
            // and body from the data alone.
            var notification = message.GetNotification();

            // A missing data map becomes an empty one, so the loop over keys simply adds nothing.
            SendNotification(notification, message.Data ?? new Dictionary<string, string>());
        }

        public override void OnNewToken(string token)
        {
            ("Receive new IID: " + token).DebugPrint();
            Log.Verbose(TAG, "Receive new IID: " + token);

            FCMServicesRenderer.InstanceID = token;
            base.OnNewToken(token);
            // The flag is stored as false under the "rwo-fcm" shared name, so whatever reads it
            // treats the new token as not yet registered.
            Preferences.Set("deviceRegistered", false, "rwo-fcm");
        }

        /// <summary>
        /// Create and show a simple notification containing the received FCM message.
        /// </summary>
        /// <param name="data">FCM message body received.</param>
        void SendNotification(RemoteMessage.Notification notif, IDictionary<string, string> data)
        {
            // SplashActivity passes these extras on to MainActivity; ClearTop brings an existing
            // instance forward and closes the activities above it.
            var intent = new Intent(this, typeof(SplashActivity));
            intent.AddFlags(ActivityFlags.ClearTop);

            // Empty strings rather than null, so the builder still gets text when neither the
            // notification nor the data has a title or body.
            string title = "";
            string body = "";

            if (notif != null)
            {
                title = notif.Title;
                body = notif.Body;

                intent.PutExtra("title", title);
                intent.PutExtra("body", body);
            }

            var icon = "";
            var banner = "";

            // Data "title"/"body" replace the notification text, and carry it when the message has
            // data only.
            foreach (string key in data.Keys)
            {
                if (key == "title")
                {
                    // overriding push title
                    intent.PutExtra(key, data[key]);
                    title = data[key];
                    continue;
                }

                if (key == "body")
                {
                    intent.PutExtra(key, data[key]);
                    body = data[key];
                    continue;
                }

                // Every other key is forwarded too, and banner and icon are also kept for the
                // images. For data {icon: a, id: 7} the intent gets both extras and icon becomes
                // a.
                intent.PutExtra(key, data[key]);

                if (key == "banner")
                {
                    banner = data[key];
                }

                if (key == "icon")
                {
                    icon = data[key];
                }
            }

            // OneShot means the pending intent can be used only once; the fixed request code means
            // a later notification reuses it, and UpdateCurrent gives it that notification's extras.
            // Immutable is required from Android 12 on.
            var pendingNotificationIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            // Posted as the summary of its own group at maximum priority with all default sound,
            // vibration and lights; tapping opens the pending intent and removes the notification.
            var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                .SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis())
                .SetPriority(NotificationCompat.PriorityMax)
                .SetDefaults(NotificationCompat.DefaultAll)
                .SetSmallIcon(Resource.Drawable.letter_r_24)
                .SetColor(ContextCompat.GetColor(this, Resource.Color.colorRwoDarkBlue))
                .SetContentIntent(pendingNotificationIntent)
                .SetGroup("rwo_notif_group_key")
                .SetContentTitle(title)
                .SetGroupSummary(true)
                .SetContentText(body)
                .SetAutoCancel(true);

            if (icon.IsNotEmpty())
            {
                // get large icon image
                try
                {
                    Log.Verbose(TAG, "try to get icon image...");
                    // GetResult waits for the task's result on this thread; a null bitmap or any
                    // exception leaves the notification without a large icon.
                    var bitmap = new GetImageTaskAync().Execute(icon).GetResult();
                    if (bitmap != null)
                    {
                        notificationBuilder.SetLargeIcon(bitmap);
                        Log.Verbose(TAG, "banner get success.");
                    }
                }
                catch (Exception ex)
                {
                    ex.PrintStackTrace();
                }
            }

            // A fetched banner gives a big picture with the body as summary. A failed fetch or no
            // banner gives big text of the body, and a banner whose fetch returns null leaves no
            // style set.
            if (banner.IsNotEmpty())
            {
                // get expanded image
                try
                {
                    Log.Verbose(TAG, "try to get banner image...");

                    var bitmap = new GetImageTaskAync().Execute(banner).GetResult();

                    if (bitmap != null)
                    {
                        var rootStyle = new NotificationCompat.BigPictureStyle()
                            .BigPicture(bitmap)
                            .SetSummaryText(body);
                        notificationBuilder.SetStyle(rootStyle);
                        Log.Verbose(TAG, "banner get success.");
                    }
                }
                catch (Exception ex)
                {
                    ex.PrintStackTrace();
                    var rootStyle = new NotificationCompat.BigTextStyle();
                    rootStyle.BigText(body);
                    notificationBuilder.SetStyle(rootStyle);
                }
            }
            else
            {
                var rootStyle = new NotificationCompat.BigTextStyle();
                rootStyle.BigText(body);
                notificationBuilder.SetStyle(rootStyle);
            }

            // Without a stored state the app is taken to be in the foreground.
            var state = Preferences.Get("APP_STATE", "FOREGROUND", "APP_LIFE");

            Log.Verbose(TAG, "displaying notification...");

            if (state == "FOREGROUND")
            {
                // Both branches post with the same NOTIFICATION_ID, so a newer message replaces
                // the one still on screen.
                NotificationManagerCompat.From(this)
                    .Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());
            }
            else
            {
                // Outside the foreground the notification is posted as well, with the same id: the
                // messaging service is not made a foreground service, whose notification goes
                // when it stops.
                NotificationManagerCompat.From(this)
                    .Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());
            }
        }
    }

    public sealed class GetImageTaskAync : AsyncTask<string, string, Bitmap>
    {
        static readonly string TAG = "FCM";
    }
}

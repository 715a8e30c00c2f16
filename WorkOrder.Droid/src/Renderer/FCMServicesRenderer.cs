/*
 * Supplies the Firebase messaging token and topic subscriptions to shared code through
 * IFCMServices. The token lives in the static InstanceID, written by OnComplete when a token
 * request succeeds and by FCMService.OnNewToken when Firebase issues a new one.
 */
using System;

using Android.Content;
using Android.Gms.Tasks;
using Android.Runtime;
using Android.Util;

using Firebase.Iid;
using Firebase.Messaging;

using jalneRo;

using WorkOrder.Services;
using Xamarin.Essentials;

using Task = Android.Gms.Tasks.Task;

namespace WorkOrder.Droid.Renderer
{
    [Preserve(AllMembers = true)]
    public class FCMServicesRenderer : Java.Lang.Object,
        IFCMServices,
        IOnCompleteListener
    {
        static readonly string TAG = "FCM";
        internal static string InstanceID { get; set; }

        public string GetToken
        {
            get
            {
                // A stored InstanceID wins; otherwise the result of Coalesce with
                // FirebaseInstanceId's current token is returned.
                return InstanceID.IsNotEmpty() ? InstanceID : InstanceID.Coalesce(FirebaseInstanceId.Instance.Token);
            }
        }

        public Action<string> RegisterDevice { get; set; }

        public void OnComplete(Task task)
        {
            // A failed request is logged and leaves InstanceID as it was.
            if (!task.IsSuccessful)
            {
                Log.Error(TAG, "getInstanceId failed", task.Exception);
                return;
            }
            else
            {
                try
                {
                    InstanceID = task.Result.JavaCast<Java.Lang.String>().ToString();
                    Log.Debug(TAG, "InstanceID: " + InstanceID);
                }
                catch (Exception ex)
                {
                    ex.PrintStackTrace();
                }
                // When the result is an IInstanceIdResult, its token overwrites the value from the
                // string cast above, which may have thrown.
                if (task.Result is IInstanceIdResult result)
                {
                    InstanceID = result.Token;
                    Log.Debug(TAG, "InstanceID: " + InstanceID);
                }
            }
        }

        public void RegisterTopic(string topic)
        {
            // An empty topic throws before any subscription is attempted.
            if (topic.IsEmpty())
            {
                throw new NullReferenceException(nameof(topic));
            }
            FirebaseMessaging.Instance.SubscribeToTopic(topic);
            Log.Debug(TAG, "Subscribed to remote notifications");
            "Subscribed to remote notifications".DebugPrint(TAG);
            return;
        }
    }
}

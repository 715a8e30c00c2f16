/*
 * Implements the app service contract on Android, using the current activity from
 * CrossCurrentActivity for every platform call. Gallery saving asks the media scanner to index a
 * file, sharing sends a file through a chooser, and logging writes to the Android log. App details
 * are read once, on first access, from the package manager. The constructor registers the instance
 * as the static AppService.MockService, so shared code can reach these services.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Util;
using AndroidX.Core.Content.PM;
using Java.IO;
using Java.Net;
using jalneRo;
using jalneRo.Forms.Droid;
using jalneRo.Services;
using Acr.UserDialogs;
using Plugin.CurrentActivity;

[assembly:Android.Runtime.Preserve(AllMembers = true)]
namespace jalneRo.Forms.Droid {
	[Android.Runtime.PreserveAttribute(AllMembers = true)]
	public class AppServicesRenderer : AppService, IAppServices {

		private IAppInfo _appInfo;

		Activity CurrentActivity => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

		/// <summary>
		/// The MIME type comes from the lowercased text after the last dot, so "shot.PNG" gives
		/// "image/png". The scan runs asynchronously and reports to MediaScannerCallback.
		/// </summary>
		public void SaveImageToGallery(string path, Action<string> onError = null) {
			File f = new File(path);
			Android.Media.MediaScannerConnection.ScanFile(
				CurrentActivity,
				new[] { path },
				new[] { "image/" + path.Substring(path.LastIndexOf(".") + 1).ToLower() },
				new MediaScannerCallback()
			);
		}

		public void Log(string message, string tag = null) {
			// An empty tag falls back to a fixed default tag.
			Android.Util.Log.Verbose(tag.IsEmpty() ? "rWO" : tag, message);
		}


		public void ShareFile(string filePath, string message) {
			var intent = new Intent(Intent.ActionSend);

			var newFile = new Java.IO.File(filePath);

			intent.SetType(URLConnection.GuessContentTypeFromName(newFile.Name));

			// Android 7 and later refuse a file:// URI handed to another app, so the file goes out as a
			// content:// URI of the app's FileProvider, which the receiving app may read.
			intent.PutExtra(Intent.ExtraStream, AndroidX.Core.Content.FileProvider.GetUriForFile(CurrentActivity, CurrentActivity.PackageName + ".fileprovider", newFile));
			// Lets the receiving app read the content URI granted through the intent.
			intent.AddFlags(ActivityFlags.GrantReadUriPermission);

			intent.PutExtra(Intent.ExtraText, "Sharing " + message);

			CurrentActivity.StartActivity(Intent.CreateChooser(intent, "Share File"));
		}

		/// <summary>
		/// Built on first access from the activity current at that time, then cached for later
		/// reads.
		/// </summary>
		public IAppInfo AppInfo {
			get {
				if (_appInfo == null) {
					_appInfo = new AppInfoImpl();
				}
				return _appInfo;
			}
		}

		public AppServicesRenderer():base() {
			// The last instance built replaces any earlier registration.
			MockService = this;
		}

		public IDisposable InputDialog(PromptConfig config)
		{
			return null;
		}
	}

	/// <summary>
	/// Only logs the path once the media scanner has finished.
	/// </summary>
	sealed class MediaScannerCallback : Java.Lang.Object, MediaScannerConnection.IOnScanCompletedListener {
		public void OnScanCompleted(string path, Android.Net.Uri uri) {
			Android.Util.Log.Info("SaveGallery", path + " - SAVED");
		}
	}

	/// <summary>
	/// Takes one snapshot of the package info when constructed, and every property reads from that
	/// snapshot.
	/// </summary>
	sealed class AppInfoImpl : IAppInfo {
		PackageManager Manager { get; }
		PackageInfo Info { get; }

		public AppInfoImpl() {
			Activity a = CrossCurrentActivity.Current.Activity;
			Manager = a.PackageManager;
			Info = Manager.GetPackageInfo(a.PackageName, 0);
		}

		public string AppDisplayName => Info.ApplicationInfo.LoadLabel(Manager);

		public string AppPackageID => Info.PackageName;

		public string VersionName => Info.VersionName;

		/// <summary>
		/// The long version code is cast to int, which keeps only its low 32 bits.
		/// </summary>
		public int VersionCode => (int)PackageInfoCompat.GetLongVersionCode(Info);
	}
}

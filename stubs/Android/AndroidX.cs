// Stand-in for the AndroidX bindings (Xamarin.AndroidX.*, not served): AppCompatActivity, notifications, colours, package info,
// the FileProvider's content URIs.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : Activity { }
}

namespace AndroidX.Core.App
{
	public static class NotificationCompat
	{
		public const int PriorityMax = 2;
		public const int DefaultAll = -1;

		public class Builder : Java.Lang.Object
		{
			readonly Notification _n = new Notification();
			public Builder(Context context, string channelId) => _n.ChannelId = channelId;
			/// <summary>
			/// This stub stores nothing for SetWhen, the priority, defaults, icons, colour, group
			/// or auto-cancel, so they have no effect on the posted notification.
			/// </summary>
			public Builder SetWhen(long when) => this;
			public Builder SetPriority(int priority) => this;
			public Builder SetDefaults(int defaults) => this;
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetColor(int argb) => this;
			public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
			public Builder SetGroup(string group) => this;
			public Builder SetContentTitle(string title) { _n.Title = title; return this; }
			public Builder SetGroupSummary(bool summary) => this;
			public Builder SetContentText(string text) { _n.Text = text; return this; }
			public Builder SetAutoCancel(bool autoCancel) => this;
			public Builder SetLargeIcon(Bitmap icon) => this;
			public Builder SetStyle(Style style) { _n.BigText = (style as BigTextStyle)?.Text; return this; }
			public Notification Build() => _n;
		}

		public abstract class Style : Java.Lang.Object { }

		public class BigTextStyle : Style
		{
			internal string Text;
			public BigTextStyle BigText(string text) { Text = text; return this; }
		}

		public class BigPictureStyle : Style
		{
			public BigPictureStyle BigPicture(Bitmap picture) => this;
			public BigPictureStyle SetSummaryText(string text) => this;
		}
	}

	public class NotificationManagerCompat : Java.Lang.Object
	{
		public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
		public void Notify(int id, Notification notification) => NotificationManager.Post(id, notification);
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		/// <summary>The colour named by the id in the app's Resource.Color, from its values/colors.xml (embedded in the head assembly).</summary>
		public static int GetColor(Context context, int id)
		{
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
			{
				var name = asm.GetTypes().Where(t => t.Name == "Color" && t.DeclaringType?.Name == "Resource")
					.SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
					.FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name;
				if (name == null) continue;
				var hex = asm.GetManifestResourceNames().Where(r => r.EndsWith(".xml"))
					.SelectMany(r => XDocument.Load(asm.GetManifestResourceStream(r)).Root.Elements("color"))
					.FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value.Trim().TrimStart('#');
				if (hex == null) break;
				return (int)uint.Parse(hex.Length == 6 ? "FF" + hex : hex, NumberStyles.HexNumber);
			}
			throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
		}
	}

	public class FileProvider : Java.Lang.Object
	{
		/// <summary>A content:// URI for the file, from the provider the app's manifest declares for the authority.</summary>
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
		{
			XNamespace a = "http://schemas.android.com/apk/res/android";
			if (Android.App.Application.Manifest?.Descendants("provider").Any(p => (string)p.Attribute(a + "authorities") == authority) != true)
				throw new Java.Lang.Exception("Couldn't find meta-data for provider with authority " + authority);
			// In this stub the path is only the file name. Android builds it from the paths
			// configured for the provider and throws for a file outside them.
			return Android.Net.Uri.Parse("content://" + authority + "/" + file.Name);
		}
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public class NotFoundException : Java.Lang.Exception { public NotFoundException(string m) : base(m) { } }
	}
}

namespace AndroidX.Core.Content.PM
{
	public static class PackageInfoCompat
	{
		public static long GetLongVersionCode(Android.Content.PM.PackageInfo info) => info.LongVersionCode;
	}
}

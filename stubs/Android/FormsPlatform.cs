// Stand-in for Xamarin.Forms.Platform.Android (XF 5 ships it for MonoAndroid only): Forms.Init installs a headless
// platform (main-thread queue, timers, a ticker that ends animations at once, named sizes, Android/Phone), and
// LoadApplication does what the renderers do that the app can observe.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	public static class Forms
	{
		static bool _initialized;

		public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
		{
			if (_initialized) return;
			var p = new FormsPlatform();
			Device.PlatformServices = p;
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.RegisterSingleton<ISystemResourcesProvider>(p);
			_initialized = true;
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	sealed class FormsPlatform : IPlatformServices, ISystemResourcesProvider
	{
		public bool IsInvokeRequired => !Headless.IsUiThread;
		public void BeginInvokeOnMainThread(Action a) => Headless.Post(a);
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
		public OSAppTheme RequestedTheme => OSAppTheme.Light;
		public string RuntimePlatform => Device.Android;
		public double GetNamedSize(NamedSize s, Type t, bool old) =>
			s == NamedSize.Micro ? 10 : s == NamedSize.Small ? 14 : s == NamedSize.Medium ? 17 : s == NamedSize.Large ? 22 : 14;
		public void StartTimer(TimeSpan interval, Func<bool> cb)
		{
			Timer t = null;
			t = new Timer(_ => Headless.Post(() => { if (cb()) t.Change(interval, Timeout.InfiniteTimeSpan); else t.Dispose(); }),
				null, interval, Timeout.InfiniteTimeSpan);
		}
		public Ticker CreateTicker() => new InstantTicker();
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		public SizeRequest GetNativeSize(VisualElement v, double w, double h) => new SizeRequest(Size.Zero);
		public void QuitApplication() => Headless.Record("quit", "application asked to quit");
		public void OpenUriAction(Uri uri) => Headless.Record("intent", "open " + uri);
		public string GetHash(string input) => throw new NotSupportedException();
		public string GetMD5Hash(string input) => throw new NotSupportedException();
		public Color GetNamedColor(string name) => throw new NotSupportedException();
		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken ct) => throw new NotSupportedException();
		public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

		sealed class InstantTicker : Ticker   // ends each animation at its final value on the next loop turn
		{
			bool _on;
			protected override void EnableTimer() { _on = true; Headless.Post(Pump); }
			protected override void DisableTimer() => _on = false;
			void Pump() { if (!_on) return; SendSignals(long.MaxValue); if (_on) Headless.Post(Pump); }
		}

		// ---- what the renderers did that the app sees -------------------------------------------------------
		static Application _app;
		static List<Page> _shown = new List<Page>();

		/// <summary>The activity showing the app is gone: its pages leave the screen.</summary>
		internal static void Detach(Application app)
		{
			if (_app != app || app == null) return;
			MessagingCenter.Unsubscribe<Page, AlertArguments>(app, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(app, Page.ActionSheetSignalName);
			MessagingCenter.Unsubscribe<Page, PromptArguments>(app, Page.PromptSignalName);
			foreach (var p in Enumerable.Reverse(_shown)) p.SendDisappearing();
			Headless.Open.Clear();          // its dialogs go with the window, unanswered
			_app = null;
			_shown = new List<Page>();
		}

		internal static void Attach(Application app)
		{
			Detach(_app);
			_app = app;
			Application.Current = app;
			_shown = new List<Page>();
			MessagingCenter.Subscribe<Page, AlertArguments>(app, Page.AlertSignalName, async (p, a) =>
				a.SetResult(await Headless.Ask("alert", a.Title, a.Message, a.Cancel, a.Accept, a.Cancel) == a.Accept && a.Accept != null));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(app, Page.ActionSheetSignalName, async (p, a) =>
				a.SetResult(await Headless.Ask("action sheet", a.Title, null, a.Cancel,
					new[] { a.Destruction }.Concat(a.Buttons ?? Enumerable.Empty<string>()).Append(a.Cancel).ToArray()) ?? a.Cancel));
			MessagingCenter.Subscribe<Page, PromptArguments>(app, Page.PromptSignalName, async (p, a) =>
			{
				var d = new Dialog { Kind = "prompt", Title = a.Title, Message = a.Message, Cancel = a.Cancel, Choices = new[] { a.Accept, a.Cancel }, TakesText = true };
				var r = await Headless.Ask(d);
				a.SetResult(r == null || r == a.Cancel ? null : r);
			});
			Sync();
		}

		internal static Application App => _app;

		internal static List<Page> Shown()
		{
			var list = new List<Page>();
			var modal = _app?.MainPage?.Navigation.ModalStack.LastOrDefault();
			for (Page p = modal ?? _app?.MainPage; p != null;)
			{
				list.Add(p);
				p = p is FlyoutPage fp ? (fp.IsPresented ? fp.Flyout : fp.Detail) : (p as IPageContainer<Page>)?.CurrentPage;
			}
			return list;
		}

		/// <summary>After each UI turn: pages that came into view (with a flyout's menu and a tabbed page's tabs) are flagged as
		/// rendered, and get OnAppearing; pages gone get OnDisappearing. Flags stay, as renderers do.</summary>
		internal static void Sync()
		{
			if (_app == null) return;
			var now = Shown();
			if (now.SequenceEqual(_shown)) return;
			foreach (var p in Enumerable.Reverse(_shown).Where(p => !now.Contains(p))) p.SendDisappearing();
			foreach (var p in now) p.IsPlatformEnabled = true;
			foreach (var fp in now.OfType<FlyoutPage>()) fp.Flyout.IsPlatformEnabled = true;        // rendered beside its detail
			foreach (var mp in now.OfType<MultiPage<Page>>()) foreach (var c in mp.Children) c.IsPlatformEnabled = true;
			foreach (var p in now.Where(p => !_shown.Contains(p))) p.SendAppearing();
			_shown = now;
		}
	}
}

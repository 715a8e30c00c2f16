// Stand-in for the Android UI thread and for the part of Xamarin.Forms' Android renderers that the app can observe
// (XF 5 ships its platform for MonoAndroid only): a main-thread queue, dialogs handed to whoever plays the screen,
// pages flagged as rendered and sent OnAppearing/OnDisappearing as they come into and out of view.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
	/// <summary>A question the device puts to the user (alert, confirm, action sheet, prompt, picker).</summary>
	public sealed class Dialog
	{
		readonly TaskCompletionSource<string> _answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
		public string Kind, Title, Message;
		public string[] Choices;        // the buttons, in order; Cancel is one of them when there is one
		public string Cancel;           // what back/dismiss answers (null: the dialog cannot be dismissed that way)
		public bool TakesText;          // a prompt: the answer is the typed text
		public Task<string> Answer => _answer.Task;
		/// <summary>Answers with a choice's text (or the typed text); null = dismissed.</summary>
		public void Reply(string answer) => Headless.Post(() => { Headless.Open.Remove(this); _answer.TrySetResult(answer); });
		public override string ToString() => $"[{Kind}] {Title} {Message}".Trim() + (Choices?.Length > 0 ? "  (" + string.Join(" | ", Choices) + ")" : "") + (TakesText ? "  (type text)" : "");
	}

	public static class Headless
	{
		static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
		static Thread _ui;
		static int _running;
		static long _lastWork;
		static readonly object Gate = new object();

		/// <summary>Dialogs waiting for an answer, oldest first.</summary>
		public static readonly List<Dialog> Open = new List<Dialog>();
		/// <summary>Raised on the UI thread when a dialog opens; a test may answer it right there.</summary>
		public static event Action<Dialog> Asked;
		/// <summary>What the device showed or was asked to do besides pages: ("log", line), ("notification", text), ("toast", text), ("intent", text), ...</summary>
		public static event Action<string, string> Recorded;
		/// <summary>Exceptions nothing caught on the UI thread (on a phone each would end the app).</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		public static bool IsUiThread => Thread.CurrentThread == _ui;

		static void Start()
		{
			lock (Gate)
			{
				if (_ui != null) return;
				_ui = new Thread(Loop) { IsBackground = true, Name = "main" };
				_ui.Start();
			}
		}

		static void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new UiContext());
			foreach (var a in Queue.GetConsumingEnumerable())
			{
				Interlocked.Exchange(ref _running, 1);
				try { a(); FormsPlatform.Sync(); }
				catch (Exception e) { Crash(e); }
				finally { Interlocked.Exchange(ref _lastWork, DateTime.UtcNow.Ticks); Interlocked.Exchange(ref _running, 0); }
			}
		}

		internal static void Crash(Exception e)
		{
			Errors.Add(e);
			var args = new global::Android.Runtime.RaiseThrowableEventArgs(e);
			global::Android.Runtime.AndroidEnvironment.Raise(args);
			Record("crash", e.ToString());
		}

		public static void Post(Action a) { Start(); Queue.Add(a); }

		public static void Record(string kind, string text) => Recorded?.Invoke(kind, text);

		/// <summary>Runs f on the UI thread and waits for the task it returns (rethrows its exception).</summary>
		public static void RunOnUi(Func<Task> f, int timeoutMs = 60000) => RunOnUi(async () => { await f(); return 0; }, timeoutMs);

		public static T RunOnUi<T>(Func<Task<T>> f, int timeoutMs = 60000)
		{
			if (IsUiThread)     // already there (a dialog handler, a callback): waiting on the queue would wait for itself
			{
				var t = f();
				return t.IsCompleted ? t.GetAwaiter().GetResult() : throw new InvalidOperationException("RunOnUi on the UI thread cannot wait for unfinished work");
			}
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			Post(async () => { try { done.SetResult(await f()); } catch (Exception e) { done.SetException(e); } });
			if (!((IAsyncResult)done.Task).AsyncWaitHandle.WaitOne(timeoutMs)) throw new TimeoutException("UI work did not finish in " + timeoutMs + " ms");
			return done.Task.GetAwaiter().GetResult();
		}

		public static T RunOnUi<T>(Func<T> f, int timeoutMs = 60000) => RunOnUi<T>(() => Task.FromResult(f()), timeoutMs);

		/// <summary>Waits until the UI thread has had nothing to do and no HTTP request was open for quietMs.</summary>
		public static bool WaitIdle(int quietMs = 300, int timeoutMs = 60000)
		{
			Start();
			HttpWatch.Start();
			var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			do
			{
				if (Queue.Count == 0 && _running == 0 && HttpWatch.Open == 0
					&& (DateTime.UtcNow - new DateTime(Math.Max(Interlocked.Read(ref _lastWork), HttpWatch.Last), DateTimeKind.Utc)).TotalMilliseconds >= quietMs)
					return true;
				Thread.Sleep(20);
			} while (DateTime.UtcNow < end);
			return false;
		}

		/// <summary>Waits until cond (checked on the UI thread) holds.</summary>
		public static bool Until(Func<bool> cond, int timeoutMs = 60000)
		{
			var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			while (DateTime.UtcNow < end)
			{
				if (RunOnUi(cond)) return true;
				Thread.Sleep(50);
			}
			return false;
		}

		/// <summary>For tests: on the UI thread, Forms.Init, create the app, attach it as LoadApplication does and send OnStart.</summary>
		public static T Load<T>(Func<T> createApp) where T : Application => RunOnUi(() =>
		{
			Forms.Init(global::Android.App.Application.Context, null);
			var app = createApp();
			FormsPlatform.Attach(app);
			app.SendStart();
			FormsPlatform.Sync();
			return app;
		});

		/// <summary>Opens a dialog and waits for its answer (the device shows it; nothing answers on its own).</summary>
		public static Task<string> Ask(string kind, string title, string message, string cancel, params string[] choices) =>
			Ask(new Dialog { Kind = kind, Title = title, Message = message, Cancel = cancel, Choices = choices.Where(c => c != null).ToArray() });

		public static Task<string> Ask(Dialog d)
		{
			Post(() => { Open.Add(d); Asked?.Invoke(d); });
			return d.Answer;
		}

		/// <summary>The page the user sees: modal top, else MainPage, down through navigation, tabs and master-detail.</summary>
		public static Page CurrentPage => FormsPlatform.Shown().LastOrDefault();

		/// <summary>The chain of pages in view, outermost first.</summary>
		public static IReadOnlyList<Page> ShownPages => FormsPlatform.Shown();

		sealed class UiContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => Headless.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) { if (IsUiThread) d(state); else RunOnUi(() => { d(state); return 0; }); }
		}
	}

	/// <summary>Counts HTTP requests in flight (through .NET's own diagnostics events), so "idle" includes the network.</summary>
	static class HttpWatch
	{
		public static int Open;
		public static long Last;
		static int _on;
		public static void Start()
		{
			if (Interlocked.Exchange(ref _on, 1) == 1) return;
			System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new Obs<System.Diagnostics.DiagnosticListener>(l =>
			{
				if (l.Name == "HttpHandlerDiagnosticListener")
					l.Subscribe(new Obs<KeyValuePair<string, object>>(e =>
					{
						if (e.Key.EndsWith(".Start")) Interlocked.Increment(ref Open);
						else if (e.Key.EndsWith(".Stop")) { Interlocked.Decrement(ref Open); Interlocked.Exchange(ref Last, DateTime.UtcNow.Ticks); }
					}));
			}));
		}
		sealed class Obs<T> : IObserver<T>
		{
			readonly Action<T> _next; public Obs(Action<T> next) => _next = next;
			public void OnNext(T v) => _next(v);
			public void OnError(Exception e) { }
			public void OnCompleted() { }
		}
	}
}

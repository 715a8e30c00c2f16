// The device, for the Android head: launches the activity marked MainLauncher as Android does and is its screen.
// After each change it prints the page in view as text, with numbered things to act on, and reads commands on stdin:
//   tap N | type N text | pick N choice | hold N | scroll | scroll up | refresh | swipe left|right | back | menu | home | resume | quit
//   push TITLE|BODY (a Firebase message for the app's messaging service). Dialogs are answered by number or text.
// Pop-ups (Rg.Plugins.Popup stand-in) are modal pages; back closes them. Piped commands run a job without a person; end of input = quit.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

static class DroidHost
{
	const int Screenful = 10;
	sealed class Target { public Action Tap; public Action<string> Type, Pick; public Action Hold; }
	static readonly List<Target> Targets = new List<Target>();
	static readonly Dictionary<object, int> ListTop = new Dictionary<object, int>();        // first row in view, per list
	static readonly HashSet<object> SeenRows = new HashSet<object>();
	static string _loading, _last;
	static readonly StringBuilder Screen = new StringBuilder();

	static int Main()
	{
		var piped = Console.IsInputRedirected;
		Headless.Recorded += (kind, text) => (kind == "log" || kind == "analytics" || kind == "crashlytics" ? Console.Error : Console.Out).WriteLine($"  ({kind}) {text}");
		MessagingCenter.Subscribe<object, string>(typeof(DroidHost), "Stubs.Toast", (s, t) => Console.WriteLine("  (toast) " + t));
		MessagingCenter.Subscribe<object, string>(typeof(DroidHost), "Stubs.Loading", (s, t) => _loading = t);

		var launcher = Launcher();
		if (launcher == null) { Console.Error.WriteLine("no activity with MainLauncher = true"); return 1; }
		Android.App.Application.Context.StartActivity(new Intent(Android.App.Application.Context, launcher) { Action = Intent.ActionMain });

		var lines = new BlockingCollection<string>();
		new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
		while (true)
		{
			var settle = DateTime.UtcNow.AddSeconds(30);
			do { Headless.WaitIdle(300, int.MaxValue); Show(); }        // each screen the app passes through
			while (piped && !(Headless.WaitIdle(2000, 3000) && !WorkersBusy()) && DateTime.UtcNow < settle);   // piped: go on once all has been quiet for 2 s
			if (ActivityStack.All.Count == 0) return 0;                    // the app finished its last activity
			string line;
			while (!lines.TryTake(out line, 500))
			{
				if (lines.IsCompleted) { line = "quit"; break; }
				if (Headless.WaitIdle(300, 0)) Show();     // the app changed the screen on its own (timer, reply)
			}
			line = line.Trim();
			if (line.Length == 0) continue;
			if (piped) Console.WriteLine("> " + line);
			if (line == "quit") break;
			try { Run(line); } catch (Exception e) { Console.WriteLine("  ! " + e.Message); }
			_last = null;
		}
		Headless.RunOnUi(() => { foreach (var a in ActivityStack.All.Reverse()) a.Finish(); return 0; });
		Headless.WaitIdle(300, 10000);
		return 0;
	}

	/// <summary>Work on pool threads (the local database, timers firing) the UI has not heard back from yet.</summary>
	static bool WorkersBusy()
	{
		ThreadPool.GetMaxThreads(out var max, out _);
		ThreadPool.GetAvailableThreads(out var free, out _);
		return max - free > 0 || ThreadPool.PendingWorkItemCount > 0;
	}

	static Type Launcher()
	{
		foreach (var f in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
			try { Assembly.LoadFrom(f); } catch { }
		return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
			.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
	}

	static void Show()
	{
		var text = Headless.RunOnUi(Render);
		if (text == _last) return;
		_last = text;
		Console.WriteLine(text);
	}

	// ---- commands --------------------------------------------------------------------------------------------
	static void Run(string line)
	{
		var dialog = Headless.RunOnUi(() => Headless.Open.FirstOrDefault());
		var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		if (dialog != null && parts[0] != "push")
		{
			var c = dialog.Choices;
			var answer = line == "back" ? dialog.Cancel : dialog.TakesText ? line
				: int.TryParse(line, out var n) && n >= 1 && n <= c.Length ? c[n - 1]
				: c.FirstOrDefault(x => string.Equals(x, line, StringComparison.OrdinalIgnoreCase)) ?? throw new Exception("answer with a number or a choice");
			dialog.Reply(answer);
			return;
		}
		if (parts[0] == "push")
		{
			var tb = line.Substring(4).Trim().Split('|', 2);
			Firebase.Messaging.FirebaseMessaging.Deliver(new Firebase.Messaging.RemoteMessage(tb[0], tb.ElementAtOrDefault(1))).Wait();
			return;
		}
		Headless.RunOnUi(() =>
		{
			Target T() => int.TryParse(parts.ElementAtOrDefault(1), out var i) && i >= 1 && i <= Targets.Count ? Targets[i - 1] : throw new Exception("no such number");
			string Rest() => parts.Length > 2 ? parts[2] : "";
			switch (parts[0])
			{
				case "tap": (T().Tap ?? throw new Exception("cannot tap that"))(); break;
				case "type": (T().Type ?? throw new Exception("cannot type there"))(Rest()); break;
				case "pick": (T().Pick ?? throw new Exception("nothing to pick there"))(Rest()); break;
				case "hold": (T().Hold ?? throw new Exception("no actions there"))(); break;
				// Every list and collection view in ListTop moves by ten rows at once, and the
				// offsets last for the whole run; on a device a swipe scrolls only the list under
				// the finger.
				case "scroll": foreach (var k in ListTop.Keys.ToList()) ListTop[k] = Math.Max(0, ListTop[k] + (Rest() == "up" || parts.ElementAtOrDefault(1) == "up" ? -Screenful : Screenful)); break;
				case "refresh": Refresh(); break;
				case "swipe": Swipe(parts.ElementAtOrDefault(1) == "left" ? 1 : -1); break;
				case "menu": var fp = Headless.ShownPages.OfType<FlyoutPage>().LastOrDefault() ?? throw new Exception("no menu here"); fp.IsPresented = !fp.IsPresented; break;
				case "back": Back(); break;
				case "home": ActivityStack.Home(); break;
				case "resume": ActivityStack.Return(); break;
				default: throw new Exception("commands: tap N, type N text, pick N choice, hold N, scroll [up], refresh, swipe left|right, back, menu, home, resume, push TITLE|BODY, quit");
			}
			return 0;
		});
	}

	static void Back()
	{
		// The popup is always popped here, so a PopupPage that overrides OnBackButtonPressed to
		// stay open is never asked; on Android, Rg.Plugins.Popup asks the page first and pops only
		// when it returns false.
		if (Headless.CurrentPage is Rg.Plugins.Popup.Pages.PopupPage) { Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(); return; }
		var fp = Headless.ShownPages.OfType<FlyoutPage>().LastOrDefault();
		if (fp?.IsPresented == true) { fp.IsPresented = false; return; }
		ActivityStack.Top?.OnBackPressed();
	}

	static void Refresh()
	{
		var root = Headless.CurrentPage;
		var lv = Descendants(root).OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled);
		if (lv != null) { lv.BeginRefresh(); return; }
		var rv = Descendants(root).OfType<RefreshView>().FirstOrDefault() ?? throw new Exception("nothing to refresh here");
		rv.IsRefreshing = true;
	}

	static void Swipe(int by)
	{
		if (Headless.ShownPages.OfType<CarouselPage>().LastOrDefault() is CarouselPage cp)
		{
			var i = cp.Children.IndexOf(cp.CurrentPage) + by;
			if (i >= 0 && i < cp.Children.Count) cp.CurrentPage = cp.Children[i];
			return;
		}
		var cv = Descendants(Headless.CurrentPage).OfType<CarouselView>().FirstOrDefault() ?? throw new Exception("nothing to swipe here");
		var n = cv.ItemsSource?.Cast<object>().Count() ?? 0;
		cv.Position = Math.Max(0, Math.Min(n - 1, cv.Position + by));
	}

	static IEnumerable<Element> Descendants(Element e) =>
		new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants)).Concat(e is ContentPage cp && cp.Content != null && !((IElementController)e).LogicalChildren.Contains(cp.Content) ? Descendants(cp.Content) : Enumerable.Empty<Element>());

	// ---- the screen ----------------------------------------------------------------------------------------------
	static string Render()
	{
		Targets.Clear();
		Screen.Clear();
		var pages = Headless.ShownPages;
		var page = pages.LastOrDefault();
		if (page == null) return "(no page)";
		Screen.AppendLine("==== " + string.Join(" > ", (pages.OfType<NavigationPage>().LastOrDefault()?.Navigation.NavigationStack ?? new[] { page }).Select(p => p.Title ?? "(" + p.GetType().Name + ")")) + " ====");
		var flyout = pages.OfType<FlyoutPage>().LastOrDefault();
		if (flyout != null && !flyout.IsPresented) Screen.AppendLine("  (menu: type 'menu' to open)");
		foreach (var tp in pages.OfType<MultiPage<Page>>())
			Line(0, "tabs: " + string.Join(" | ", tp.Children.Select(c => $"[{Add(new Target { Tap = () => tp.CurrentPage = c })}] {(c == tp.CurrentPage ? "*" + c.Title + "*" : c.Title)}")));
		var toolbar = pages.SelectMany(p => p.ToolbarItems).ToList();
		foreach (var t in toolbar) Line(0, $"[{Add(new Target { Tap = () => ((IMenuItemController)t).Activate() })}] (toolbar) {t.Text}");
		Walk(page, 1);
		if (_loading != null) Screen.AppendLine("  (loading" + (_loading.Length > 0 ? ": " + _loading : "") + " ...)");
		foreach (var d in Headless.Open)
		{
			Screen.AppendLine($"---- {d.Kind}: {d.Title} ----");
			if (!string.IsNullOrEmpty(d.Message)) Screen.AppendLine("  " + d.Message);
			if (!d.TakesText) for (int i = 0; i < d.Choices.Length; i++) Screen.AppendLine($"  {i + 1}) {d.Choices[i]}");
			if (d.TakesText) Screen.AppendLine("  (type the text; back = " + d.Cancel + ")");
		}
		return Screen.ToString().TrimEnd();
	}

	static int Add(Target t) { Targets.Add(t); return Targets.Count; }

	/// <summary>Prints what walk prints as one numbered line (a row, or a tappable group such as an icon and its label).</summary>
	static void Numbered(int n, int d, string empty, Action walk) => OneLine($"[{n}] ", d, empty, walk);

	static void OneLine(string prefix, int d, string empty, Action walk)
	{
		var at = Screen.Length;
		walk();
		var parts = Screen.ToString(at, Screen.Length - at).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
		Screen.Length = at;
		Line(d, prefix + (parts.Count > 0 ? string.Join(" | ", parts) : empty));
	}
	static void Line(int depth, string s) { if (!string.IsNullOrWhiteSpace(s)) Screen.Append(' ', 2 * depth).AppendLine(s); }

	static void Walk(Element e, int d)
	{
		if (e is VisualElement ve && !ve.IsVisible) return;
		var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
		string Tappable(string s) => tap == null ? s : $"[{TapTarget()}] {s}";
		int TapTarget() => Add(new Target { Tap = () => tap.SendTapped((View)e) });
		switch (e)
		{
			case ContentPage p: if (p.Content != null) Walk(p.Content, d); return;
			case Page p: Line(d, $"({p.GetType().Name} {p.Title})"); return;
			case Label l: Line(d, Tappable(l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text)); return;
			case Button b: Line(d, $"[{Add(new Target { Tap = () => { if (b.IsEnabled) ((IButtonController)b).SendClicked(); } })}] [ {b.Text ?? (b.ImageSource as FileImageSource)?.File} ]{(b.IsEnabled ? "" : " (disabled)")}"); return;
			case ImageButton ib: Line(d, $"[{Add(new Target { Tap = () => ((IButtonController)ib).SendClicked() })}] [ image {(ib.Source as FileImageSource)?.File} ]"); return;
			case SearchBar sb: Line(d, $"[{Add(new Target { Type = s => { sb.Text = s; sb.OnSearchButtonPressed(); } })}] search: {sb.Text ?? "__" + sb.Placeholder + "__"}"); return;
			// The whole text arrives in one assignment, so TextChanged fires once and Completed
			// follows at once; on a device each keystroke changes the text and Completed waits for
			// the done key.
			case Entry en: Line(d, $"[{Add(new Target { Type = s => { en.Text = s; en.SendCompleted(); } })}] {en.Placeholder}: [{(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}]{(en.IsEnabled ? "" : " (read-only)")}"); return;
			case Editor ed: Line(d, $"[{Add(new Target { Type = s => { ed.Text = s; ed.SendCompleted(); } })}] {ed.Placeholder}: [{ed.Text}]"); return;
			case Switch sw: Line(d, $"[{Add(new Target { Tap = () => sw.IsToggled = !sw.IsToggled })}] switch: {(sw.IsToggled ? "ON" : "off")}"); return;
			case CheckBox cb: Line(d, $"[{Add(new Target { Tap = () => cb.IsChecked = !cb.IsChecked })}] [{(cb.IsChecked ? "x" : " ")}]"); return;
			case Picker pk:
				var items = pk.Items.ToList();
				Line(d, $"[{Add(new Target { Pick = s => pk.SelectedIndex = Choose(items, s) })}] {pk.Title}: {(pk.SelectedIndex >= 0 ? items[pk.SelectedIndex] : "(none)")}  <{string.Join(" | ", items.Take(12))}{(items.Count > 12 ? " ..." : "")}>");
				return;
			case DatePicker dp: Line(d, $"[{Add(new Target { Pick = s => dp.Date = DateTime.Parse(s) })}] date: {dp.Date.ToString(dp.Format ?? "d")}"); return;
			case TimePicker tmp: Line(d, $"[{Add(new Target { Pick = s => tmp.Time = TimeSpan.Parse(s) })}] time: {tmp.Time}"); return;
			case ActivityIndicator ai: if (ai.IsRunning) Line(d, "(busy ...)"); return;
			case ListView lv: WalkList(lv, d); return;
			case CarouselView cv: var cur = cv.ItemsSource?.Cast<object>().ElementAtOrDefault(cv.Position); Line(d, $"(carousel {cv.Position + 1}/{cv.ItemsSource?.Cast<object>().Count()}: swipe left|right)"); if (cur != null) WalkItem(cv, cv.ItemTemplate, cur, d + 1); return;
			case CollectionView cview: WalkCollection(cview, d); return;
			case TableView tv: foreach (var sec in tv.Root) { Line(d, sec.Title); foreach (var c in sec) WalkCell(c, d + 1, () => ((ITableViewController)tv).Model.RowSelected(c), null); } return;
			case ScrollView sv: if (sv.Content != null) Walk(sv.Content, d); return;
			case ContentView cvw when cvw.Content != null: if (tap != null) Numbered(TapTarget(), d, "(" + e.GetType().Name + ")", () => Walk(cvw.Content, d)); else Walk(cvw.Content, d); return;
			case Layout<View> lay: if (tap != null) Numbered(TapTarget(), d, "(" + e.GetType().Name + ")", () => { foreach (var c in lay.Children) Walk(c, d); }); else foreach (var c in lay.Children) Walk(c, d); return;
			case Layout lay2: foreach (var c in ((IElementController)lay2).LogicalChildren) Walk(c, d); return;
			case Image im: if (tap != null) Line(d, Tappable($"(icon {(im.Source as FileImageSource)?.File})")); return;
			case BoxView _: return;
			default: if (tap != null) Line(d, Tappable("(" + e.GetType().Name + ")")); return;
		}
	}

	static int Choose(IList<string> items, string s) =>
		int.TryParse(s, out var n) && n >= 1 && n <= items.Count && !items.Contains(s) ? n - 1
		: items.ToList().FindIndex(i => string.Equals(i, s, StringComparison.OrdinalIgnoreCase)) is var k && k >= 0 ? k : throw new Exception("no such choice: " + s);

	static void WalkCell(Cell c, int d, Action tap, Action hold)
	{
		var t = Add(new Target { Tap = c is SwitchCell swc ? () => swc.On = !swc.On : tap, Hold = hold });
		if (c is EntryCell ec) Targets[t - 1].Type = s => { ec.Text = s; ec.SendCompleted(); };
		switch (c)
		{
			case TextCell tc: Line(d, $"[{t}] {tc.Text}" + (string.IsNullOrEmpty(tc.Detail) ? "" : " - " + tc.Detail)); break;
			case SwitchCell sc: Line(d, $"[{t}] {sc.Text}: {(sc.On ? "ON" : "off")}"); break;
			case EntryCell ec2: Line(d, $"[{t}] {ec2.Label}: [{ec2.Text}]"); break;
			case ViewCell vc: Numbered(t, d, "(row)", () => { if (vc.View != null) Walk(vc.View, d); }); break;
		}
	}

	static void WalkList(ListView lv, int d)
	{
		if (lv.Header is View hv) Walk(hv, d);
		var top = ListTop.TryGetValue(lv, out var v) ? v : ListTop[lv] = 0;
		var rows = new List<(Cell cell, int g, int i)>();
		ITemplatedItemsList<Cell> ti = lv.TemplatedItems;
		if (lv.IsGroupingEnabled)
			for (int g = 0; g < ti.Count; g++) { var grp = ti.GetGroup(g); rows.Add((grp.HeaderContent, g, -1)); for (int i = 0; i < grp.Count; i++) rows.Add((grp[i], g, i)); }
		else
			for (int i = 0; i < ti.Count; i++) rows.Add((ti[i], -1, i));
		top = ListTop[lv] = Math.Min(top, Math.Max(0, rows.Count - Screenful));
		if (lv.IsRefreshing) Line(d, "(refreshing ...)");
		if (top > 0) Line(d, $"({top} rows above: scroll up)");
		foreach (var (cell, g, i) in rows.Skip(top).Take(Screenful))
		{
			if (i < 0) { OneLine("# ", d, "", () => { if (cell is TextCell tc) Line(d, tc.Text); else if (cell is ViewCell vc && vc.View != null) Walk(vc.View, d); }); continue; }
			// ItemAppearing is sent only the first time a binding context is drawn in the whole
			// run, since SeenRows is never cleared; an Android ListView raises it again whenever
			// the row scrolls back into view.
			if (SeenRows.Add(cell.BindingContext ?? cell)) lv.SendCellAppearing(cell);
			var actions = cell.ContextActions.ToList();
			WalkCell(cell, d, () => { if (g < 0) lv.NotifyRowTapped(i, cell); else lv.NotifyRowTapped(g, i, cell); },
				lv is jalneRo.Controls.ExtListView { ActionModeCommand: { } am } ? () => am.Execute(new jalneRo.Model.ActionModeModel { Started = true, Position = i })
				: actions.Count == 0 ? null : async () =>
				{
					// Hold lists the context actions in a dialog with Cancel added, where Android
					// shows them in an action bar after a long press; an answer matching no action
					// text activates nothing.
					var r = await Headless.Ask("row actions", null, null, "Cancel", actions.Select(a => a.Text).Append("Cancel").ToArray());
					((IMenuItemController)actions.FirstOrDefault(a => a.Text == r))?.Activate();
				});
		}
		if (rows.Count > top + Screenful) Line(d, $"({rows.Count - top - Screenful} rows below: scroll)");
		if (lv.Footer is View fv) Walk(fv, d);
	}

	static void WalkCollection(CollectionView cv, int d)
	{
		var items = cv.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
		var top = ListTop.TryGetValue(cv, out var v) ? v : ListTop[cv] = 0;
		top = ListTop[cv] = Math.Min(top, Math.Max(0, items.Count - Screenful));
		if (items.Count == 0 && cv.EmptyView != null) { if (cv.EmptyView is View ev) Walk(ev, d); else Line(d, cv.EmptyView.ToString()); }
		if (top > 0) Line(d, $"({top} items above: scroll up)");
		foreach (var item in items.Skip(top).Take(Screenful))
		{
			var n = Add(new Target { Tap = () => { if (cv.SelectionMode == SelectionMode.Single) cv.SelectedItem = item; else if (cv.SelectionMode == SelectionMode.Multiple) cv.SelectedItems.Add(item); } });
			Numbered(n, d, "(item)", () => WalkItem(cv, cv.ItemTemplate, item, d));
		}
		if (items.Count > top + Screenful) Line(d, $"({items.Count - top - Screenful} items below: scroll)");
		// Fires once per item count, when the last shown row is within RemainingItemsThreshold of
		// the end: with 40 items, top 30 and threshold 5, 30 + 10 >= 40 - 1 - 5 holds, so it
		// fires, and it fires again only after the count changes; a device raises it from scroll
		// events instead.
		if (cv.RemainingItemsThreshold >= 0 && items.Count > 0 && top + Screenful >= items.Count - 1 - cv.RemainingItemsThreshold && SeenRows.Add((cv, items.Count)))
			cv.SendRemainingItemsThresholdReached();
	}

	static void WalkItem(ItemsView owner, DataTemplate template, object item, int d)
	{
		var t = template is DataTemplateSelector sel ? sel.SelectTemplate(item, owner) : template;
		if (t?.CreateContent() is View view) { view.BindingContext = item; view.Parent = owner; Walk(view, d); }
		else Line(d, item?.ToString());
	}
}

/*
 * Finds the displayed page by unwrapping Application.Current.MainPage. A MasterDetailPage yields
 * its detail, and a NavigationPage yields its top page. Every navigation, alert and action-sheet
 * call goes through that page, so its result depends on whatever MainPage is at the moment of the
 * call. The _pushed flag records whether the last call was a push or a pop.
 */
using jalneRo.Controls;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace jalneRo.Services {
	public abstract class PageService : IPageService {
		/// <summary>
		/// Set true by pushes and false by pops. It ends false after PushBeforeCurrent, because
		/// that call finishes with PopAsync.
		/// </summary>
		protected bool _pushed;

		public async Task PopAsync(bool animated = false) {
			_pushed = false;
			var d = DisplayedPage;
			// When no page is displayed, the pop is skipped.
			if (d != null)
				await d.Navigation.PopAsync(animated);
		}

		public async Task PopModalAsync(bool animated = false) {
			_pushed = false;
			var d = DisplayedPage;
			await d.Navigation.PopModalAsync(animated);
		}

		public async Task PushAsync( Page page, bool animated = false, bool showToolbar=true) {
			_pushed = true;
			var d = DisplayedPage;
			await d.Navigation.PushAsync(page, animated);
		}

		public void ChangeDrawerDetail(Page page) {
			Page p = Xamarin.Forms.Application.Current.MainPage;
			// A plain MasterDetailPage matches as well as its subclasses, as in the displayed page
			// lookup.
			if (p.GetType().IsSubclassOf(typeof(MasterDetailPage)) || p.GetType()==typeof(MasterDetailPage)) {
				MasterDetailPage md = p as MasterDetailPage;
				// The new page becomes the drawer's detail, wrapped in a fresh ExtNavPage.
				md.Detail = new ExtNavPage(page);
				// Closes the drawer so the new detail is visible. If MainPage is not a
				// MasterDetailPage, nothing changes.
				md.IsPresented = false;
			}
		}

		public async Task PushModalAsync(Page page, bool animated = false) {
			_pushed = true;
			var d = DisplayedPage;
			await d.Navigation.PushModalAsync(page, animated);
		}

		public void InsertPageBeforeCurrent(Page page) {
            var d = DisplayedPage;
            // Inserts the page directly below the displayed page in the same navigation stack.
            d.Navigation.InsertPageBefore(page, d);
		}

		public async Task PushBeforeCurrent(Page page, bool animated = false) {
			_pushed = true;
			// With stack [A, B], inserting C gives [A, C, B], and the pop then leaves [A, C].
			this.InsertPageBeforeCurrent(page);
			await this.PopAsync(animated);
		}

		public async Task PopToRootAsync(bool animated = false) {
			_pushed=false;
			await DisplayedPage.Navigation.PopToRootAsync(animated);
		}

		public void ChangeMainPage(Page page) {
			Xamarin.Forms.Application.Current.MainPage = page;
		}

		public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons) => DisplayedPage.DisplayActionSheet(title, cancel, destruction, buttons);

		public Task<bool> ShowAlert(string title, string message, string accept, string cancel) => DisplayedPage.DisplayAlert(title, message, accept, cancel);

		public Task ShowAlert(string title, string message, string cancel) => DisplayedPage.DisplayAlert(title, message, cancel);

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("CurrentPage is obsolete. Please use DisplayedPage./>")]
		public T CurrentPage<T>() where T : Page {
			// Returns the displayed page only when its type is T or derives from T, and null
			// otherwise.
			if (DisplayedPage.GetType().IsSubclassOf(typeof(T))|| DisplayedPage.GetType()==typeof(T))
				return (T)DisplayedPage;
			return null;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("CurrentPage is obsolete. Please use DisplayedPage./>")]
		public Page CurrentPage() {
			return DisplayedPage;
		}

		public Page DisplayedPage {
			get {
				// For a MasterDetailPage whose detail is a NavigationPage topped by X, the result
				// is X. A detail that is not a NavigationPage is returned as it is.
				Page s = Xamarin.Forms.Application.Current.MainPage;
				if (s.GetType().IsSubclassOf(typeof(MasterDetailPage)) || s.GetType()==typeof(MasterDetailPage)) {
					MasterDetailPage md = s as MasterDetailPage;
					Type t= md.Detail.GetType();
					if (t.IsSubclassOf(typeof(NavigationPage)) || t== typeof(NavigationPage))
						return (md.Detail as NavigationPage).CurrentPage;
					else
						return md.Detail;
				}
				Type m = s.GetType();
				// A NavigationPage main page yields its top page, and any other page is returned
				// as it is.
				if (m.IsSubclassOf(typeof(NavigationPage)) || m == typeof(NavigationPage))
					return (s as NavigationPage).CurrentPage;
				return s;
			}
		}

		public bool IsPushed { get => _pushed; }
	}
}

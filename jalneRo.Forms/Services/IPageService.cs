/*
 * Contract for navigation and dialogs, aimed at whatever page the app currently displays. Pushes,
 * pops, modal calls and page insertion all act on that page's navigation stack, and alerts and
 * action sheets are shown on it. The CurrentPage overloads are hidden from the editor and marked
 * obsolete in favour of DisplayedPage.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace jalneRo.Services {
	public interface IPageService {
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("CurrentPage is obsolete. Please use DisplayedPage./>")]
		T CurrentPage<T>() where T : Page;
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("CurrentPage is obsolete. Please use DisplayedPage./>")]
		Page CurrentPage();
		Page DisplayedPage { get; }
		/// <summary>
		/// Tells whether the most recent navigation call was a push or a pop.
		/// </summary>
		bool IsPushed { get; }
		Task PushAsync( Page page, bool animated = false, bool showToolbar=true);
		
		
		void ChangeDrawerDetail(Page page);

		Task PushModalAsync(Page page, bool animated = false);

		Task PopAsync(bool animated = false);

		Task PopModalAsync(bool animated = false);

		Task PopToRootAsync(bool animated = false);

        void InsertPageBeforeCurrent(Page page);

        /// <summary>
        /// Places the page under the current one and then pops, which replaces the current page.
        /// </summary>
        Task PushBeforeCurrent(Page page, bool animated = false);

		void ChangeMainPage(Page page);

		Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons);

		Task<bool> ShowAlert(string title, string message, string accept, string cancel);

		Task ShowAlert(string title, string message, string cancel);
	}
}

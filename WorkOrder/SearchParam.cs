using jalneRo.Model;
using jalneRo.ViewModel;
using Xamarin.Forms;

namespace WorkOrder
{
	/// <summary>
	/// A struct representing a search param.
	/// </summary>
	public struct SearchParam<TPage> where TPage : Page, ISearchPageCallback
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="T:WorkOrder.SearchParam`1"/> struct.
		/// </summary>
		/// <param name="action">Action.</param>
		public SearchParam(SelectionItemAction action) : this(action, default(TPage)) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="T:WorkOrder.SearchParam`1"/> struct.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="page">Page.</param>
		public SearchParam(SelectionItemAction action, TPage page)
        {
            // The single-argument constructor leaves Page as default, so Page can be null.
            Action = action;
            Page = page;
        }

		/// <summary>
		/// Gets the action.
		/// </summary>
		/// <value>The action.</value>
		public SelectionItemAction Action { get; }

		/// <summary>
		/// Gets the page.
		/// </summary>
		/// <value>The page.</value>
		public TPage Page { get; }
    }
}

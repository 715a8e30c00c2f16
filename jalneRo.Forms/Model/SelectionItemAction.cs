/*
 * Whether choosing a selection item goes back or pushes a page.
 */
namespace jalneRo.Model {
	public enum SelectionItemAction {
		Back,
		Push,
	}
}

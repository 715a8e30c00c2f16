/*
 * Keeps one fixed collection of work order items and refills it, ordered by Sequence, each time
 * data is set.
 */
using System.Linq;
using jalneRo;
using WorkOrder.Model;

namespace WorkOrder.ViewModel
{
	public class  WOListPageVM : WOViewModel
	{
        #region Properties
        /// <summary>
        /// Work Order Transactions
        /// </summary>
        public BindList<WOListItem> Items { get; }

        #endregion


        public WOListPageVM()
        {
            Items = new BindList<WOListItem>();
        }

        public void SetData(BindList<WOListItem> data)
        {
            // Null data just leaves Items empty.
            data = data ?? new BindList<WOListItem>();
            // Refilled in place because Items has no setter.
            Items.Clear();
            Items.AddRange(
                data.OrderBy(arg => arg.Sequence),
                false);
        }
	}
}

/*
 * Two trigger actions for entries: one moves focus to another view, if one is set, when the
 * trigger fires. The other raises Completed with the entry as sender.
 */
using System;
using Xamarin.Forms;

namespace WorkOrder.Components
{
    public class FocusTrigger : TriggerAction<Entry>
    {
        public View Control { get; set; }

        protected override void Invoke(Entry sender)
        => Control?.Focus();
    }

    public class DoneTrigger : TriggerAction<Entry>
    {
        public event EventHandler Completed;

        protected override void Invoke(Entry sender)
            => Completed?.Invoke(sender, EventArgs.Empty);
    }
}

/*
 * Reads theme colors from the running application's resource dictionary and maps each work order
 * status to a fixed display color.
 */
using Xamarin.Forms;

namespace WorkOrder
{
    public static class AppUtils
    {
        /// <summary>
        /// Each getter looks up its key on every read and casts the result to Color. A missing key,
        /// or a value that is not a Color, fails at that read rather than at startup.
        /// </summary>
        public static Color LegacyBackground => (Color)Application.Current.Resources["legacyBackgroundColor"];
        public static Color NavbarBackgroundColor => (Color)Application.Current.Resources["navBackgroundColor"];
        public static Color NavbarTextColor => (Color)Application.Current.Resources["navTitleTextColor"];
        public static Color BackgroundColor => (Color)Application.Current.Resources["backgroundColor"];

        public static Color WoColor(WOStatus status)
        {
            // WOStatusNew has no arm of its own, so it shares the default blue with any unlisted
            // value. Completed uses a named gray rather than RGB.
            return status switch
            {
                WOStatus.WOStatusApproved => Color.FromRgb(130, 194, 42),
                WOStatus.WOStatusAssigned => Color.FromRgb(153, 69, 128),
                WOStatus.WOStatusCancelled => Color.FromRgb(251, 159, 33),
                WOStatus.WOStatusCompleted => Color.LightGray,
                WOStatus.WOStatusRejected => Color.FromRgb(230, 108, 99),
                WOStatus.WOStatusFollowUpNeeded => Color.FromRgb(228, 237, 61),
                WOStatus.WOStatusInProgress => Color.FromRgb(237, 92, 210),
                WOStatus.WOStatusOnHold => Color.FromRgb(108, 101, 114),
                _ => Color.FromRgb(86, 135, 220)
            };
        }
    }
}

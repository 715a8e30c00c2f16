/*
 * Tints each toolbar item icon on the navigation bar with the colorRwoGreen colour resource, after
 * the base renderer has set the icon up.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;

using AndroidX.Core.Content;

using Xamarin.Forms;
using Color = Android.Graphics.Color;

namespace WorkOrder.Droid
{
    [Preserve(AllMembers = true)]
    public class NavPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer
    {
        public NavPageRenderer(Context context) : base(context)
        {
            C = context;
        }

        Context C { get; }

        protected override void UpdateMenuItemIcon(Context context, IMenuItem menuItem, ToolbarItem toolBarItem)
        {
            base.UpdateMenuItemIcon(context, menuItem, toolBarItem);

            if (menuItem.Icon != null)
            {
                // SrcAtop keeps the icon's own shape and transparency and paints the colour over
                // it; items without an icon are skipped above.
                menuItem.Icon.SetColorFilter(new Color(ContextCompat.GetColor(C, Resource.Color.colorRwoGreen)), PorterDuff.Mode.SrcAtop);
            }
        }
    }
}

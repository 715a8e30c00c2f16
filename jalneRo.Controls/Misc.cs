using System;
using Xamarin.Forms;

namespace jalneRo.Controls
{
    /// <summary>Attached CornerRadius for views drawn with rounded corners (drawing is the renderer's part).</summary>
    public static class RoundCornersEffect
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.CreateAttached("CornerRadius", typeof(int), typeof(RoundCornersEffect), 0);

        public static int GetCornerRadius(BindableObject view) => (int)view.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(BindableObject view, int value) => view.SetValue(CornerRadiusProperty, value);
    }

    /// <summary>Marks a page busy (Page.IsBusy) until disposed: <c>using (new Busy(this)) { ... }</c>.</summary>
    public class Busy : IDisposable
    {
        readonly Page _page;

        public Busy(Page page)
        {
            _page = page;
            _page.IsBusy = true;
        }

        public void Dispose() => _page.IsBusy = false;
    }

    /// <summary>Names the folder, relative to the project, that holds a page's source files.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FileLocationAttribute : Attribute
    {
        public string RelativeLocationPath { get; set; }
    }
}

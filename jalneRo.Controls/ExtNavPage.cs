using Xamarin.Forms;

namespace jalneRo.Controls
{
    /// <summary>
    /// The app's navigation page: tells each page that implements IPageEvent when it is pushed
    /// or popped (one by one or down to the root).
    /// </summary>
    public class ExtNavPage : NavigationPage
    {
        public ExtNavPage(Page root) : base(root)
        {
            Pushed += (s, e) => (e.Page as IPageEvent)?.OnPushed();
            Popped += (s, e) => (e.Page as IPageEvent)?.OnPopped();
            PoppedToRoot += (s, e) =>
            {
                foreach (var page in ((PoppedToRootEventArgs)e).PoppedPages)
                    (page as IPageEvent)?.OnPopped();
            };
        }
    }
}

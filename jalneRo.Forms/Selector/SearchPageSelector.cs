/*
 * Chooses a list cell template for each row: null or non-SelectionModel items get DefaultTemplate,
 * IsNext or None rows get NextTemplate ahead of any IsEmpty check, and IsEmpty rows such as the
 * search placeholder get EmptyTemplate.
 */
using Xamarin.Forms;

using jalneRo;
using jalneRo.Model;

namespace jalneRo.Selector
{
    public class SearchPageSelector:DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }

        public DataTemplate NextTemplate { get; set; }

        public DataTemplate EmptyTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var r = item as SelectionModel;
            if(r!=null)
            {
                if (r.IsNext || r.None)
                    return NextTemplate;
                if (r.IsEmpty)
                    return EmptyTemplate;
            }
            return DefaultTemplate;
        }
    }
}

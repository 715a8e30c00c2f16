/*
 * Titled section of search menu rows. The title is fixed at construction.
 */
using jalneRo;
namespace WorkOrder.Model
{
    public class SearchWo : BindList<SearchWoMenu>
    {
        public string SectionTitle { get; }
        public SearchWo(string title,
            BindList<SearchWoMenu> wo) : base(wo)
        {
            SectionTitle = title;
        }
    }
}

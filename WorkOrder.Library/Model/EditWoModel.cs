/*
 * A titled section of edit rows. The constructor hands the item list to the BindList base
 * constructor and sets the title, which cannot change afterwards because SectionTitle's setter is
 * private.
 */
using System;
using jalneRo;
namespace WorkOrder.Model
{
    public class EditWoModel : BindList<EditWoItem>
    {
        string sectionTitle = default;
        public string SectionTitle
        {
            get => sectionTitle;
            private set
            {
                if (string.Equals(sectionTitle, value, StringComparison.Ordinal))
                    return;

                sectionTitle = value;
                OnPropertyChanged();
            }
        }

        public EditWoModel(string title,
        BindList<EditWoItem> data) : base(data)
        {
            SectionTitle = title;
        }
    }
}

/*
 * Bindable row model for the search and selection lists whose flags exclude one another: turning
 * IsNext on clears IsSelected, and turning None on clears both IsSelected and IsNext.
 */
using jalneRo;
using jalneRo.Forms;

namespace jalneRo.Model
{
    public class SelectionModel : BaseModel
    {
        private string _id, _text, _bg;
        private bool _selected, _next, _none;
        private bool? _empty;

        /// <summary>
        /// Backed by a nullable bool, so a row that never set it reads as false.
        /// </summary>
        public bool IsEmpty
        {
            get => _empty.GetValueOrDefault();
            set => SetValue(ref _empty, value);
        }

        public string ID
        {
            get => _id;
            set => SetValue(ref _id, value);
        }
        public string Text
        {
            get => _text;
            set => SetValue(ref _text, value);
        }
        public bool IsNext
        {
            get => _next;
            set => SetValue(ref _next, value, () =>
            {
                if (value)
                    IsSelected = false;
            });
        }
        public bool None
        {
            get => _none;
            set => SetValue(ref _none, value, () =>
            {
                if (value)
                {
                    IsSelected = IsNext = false;
                }
            });
        }
        public bool IsSelected
        {
            get => _selected;
            set => SetValue(ref _selected, value);
        }

        /// <summary>
        /// The getter passes the stored color through Coalesce with white, "#ffffff"; SearchPageVM
        /// compares this value with gray and white hex strings.
        /// </summary>
        public string BGColor
        {
            get => _bg.Coalesce("#ffffff");
            set => SetValue(ref _bg, value);
        }
    }
}

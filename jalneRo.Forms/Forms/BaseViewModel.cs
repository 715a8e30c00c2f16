namespace jalneRo.Forms
{
    /// <summary>
    /// ViewModel that uses <see cref="Title"/>
    /// </summary>
    public abstract class BaseViewModel:BaseModel
    {
        private string _title;

        /// <summary>
        /// Title for the content view or frame
        /// </summary>
        public string Title
        {
            get => _title;
            set => SetValue(ref _title, value);
        }
    }
}

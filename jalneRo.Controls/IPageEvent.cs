namespace jalneRo.Controls
{
    /// <summary>
    /// A page that wants to know when an ExtNavPage pushes it onto or pops it off its stack.
    /// </summary>
    public interface IPageEvent
    {
        void OnPopped();
        void OnPushed();
    }
}

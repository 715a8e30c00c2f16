namespace jalneRo.Model
{
    /// <summary>
    /// Argument of SearchPageVM.StartActionModeCommand: whether action mode started, and the
    /// position of the long-pressed row in the shown list.
    /// </summary>
    public class ActionModeModel
    {
        public bool Started { get; set; }

        public int Position { get; set; }
    }
}

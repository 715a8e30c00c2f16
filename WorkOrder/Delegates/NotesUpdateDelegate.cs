/*
 * Callback type that passes updated notes text together with a temporary file path.
 */
namespace WorkOrder.Delegates
{
    public delegate void NotesUpdateDelegate(string notes, string tmpFilePath);
}

/*
 * Contract for a screen that holds one file as a path and bytes. It also shows alerts or
 * confirmations and flags when a size limit is reached.
 */
using System;

namespace WorkOrder
{
    public interface IFileTrait
    {
        void Alert(string message, string title = null, Action onAction = null, bool useYes = false);
        void Confirm(string message, string title, string okButton, Action onOk, string cancelButton, Action onCancel);
        string FilePath { get; set; }
        byte[] FileObject { get; set; }
        bool ReachedMaxSize { get; set; }
    }
}

/*
 * Lets a search page report its selected item and whether it was pushed.
 */
using jalneRo.Model;
using System;

namespace jalneRo.ViewModel {
    public interface ISearchPageCallback {

        event Action Callback;
        SelectionModel SelectedItem { get; set; }
        bool PushedItem { get; set; }
        
    }
}

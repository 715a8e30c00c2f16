/*
 * Callback type for a search page: a reload flag and an action that receives the selection list.
 */
using jalneRo.Model;
using System;

namespace jalneRo.Delegates {
    public delegate void SearchPageDelegate(bool reload, Action<BindList<SelectionModel>> result);

}

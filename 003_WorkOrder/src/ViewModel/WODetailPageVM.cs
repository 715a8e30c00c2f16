using Newtonsoft.Json;
using jalneRo;
using jalneRo.Controls;
using jalneRo.Extensions;
using jalneRo.ViewModels;
using System;
using Xamarin.Forms;
using WorkOrder.Selector;
using static jalneRo.Enum;

namespace WorkOrder.ViewModel
{
    /// <summary>
    /// Binding source for the page's rows. It adds nothing to BaseVM.
    /// </summary>
    public class WODetailPageVM : jalneRo.ViewModels.BaseVM
    {
        public WODetailPageVM()
        {
        }
    }
}

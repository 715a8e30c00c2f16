/*
 * Backs a Xamarin.Forms page where a work order is chosen either by one ID or by a from/to ID
 * range. The constructor sets the view model's view type and relays its events to this page's own
 * events. The text handlers keep the single ID and the range mutually exclusive.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WorkOrder.Model;
using jalneRo.ViewModel;
using jalneRo;

namespace WorkOrder.Views.SearchWorkOrder
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WOViewBy : BasePage<ViewModel.WOViewByVM>, ISearchPageCallback
	{
		public event Action<WOViewByModel> OnResponse;
		public event Action Callback;
		bool pushedItem;
		public bool PushedItem
		{
			get => pushedItem;
			set
			{
				// Returning early on an equal value avoids raising PropertyChanged needlessly.
				if (pushedItem == value) return;
				pushedItem = value;
				OnPropertyChanged("PushedItem");
			}
		}
		jalneRo.Model.SelectionModel selectedItem;
		public jalneRo.Model.SelectionModel SelectedItem
		{
			get => selectedItem;
			set
			{
				if (Equals(selectedItem, value)) return;
				selectedItem = value;
				OnPropertyChanged("SelectedItem");
			}
		}
		ViewedBy viewed;
		public ViewedBy Viewed
		{
			get => viewed;
			set
			{
				if (Equals(viewed, value)) return;
				viewed = value;
				OnPropertyChanged("Viewed");
			}
		}

		public WOViewBy(int type) 
		{
			InitializeComponent();
			VM.SetViewType(type);
			// The lambdas read the page's events only when fired, so handlers added after
			// construction still receive view-model events.
			VM.Callback += () => Callback?.Invoke();
			VM.OnResponse += (obj) => OnResponse?.Invoke(obj);
			// The view model pulls the current Viewed value on demand through this delegate.
			VM.GetSelected += () => Viewed;
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			if (!VM.ContextRangeChoosen)
				VM.LoadCommand.Execute(null);
		}
		void IdFromTextChanged(object sender, TextChangedEventArgs e)
		{
			// Empty text changes nothing, so clearing a box keeps the other mode's values.
			if (!e.NewTextValue.IsEmpty())
			{
				VM.WoID = null;
				VM.UseContextRange = true;
			}
		}
		void IdToTextChanged(object sender, TextChangedEventArgs e)
		{
			if (!e.NewTextValue.IsEmpty())
			{
				VM.WoID = null;
				VM.UseContextRange = true;
			}
		}
		void IdTextChanged(object sender, TextChangedEventArgs e)
		{
			if (!e.NewTextValue.IsEmpty())
			{
				// Typing a single ID clears both range bounds and turns range mode off, the mirror
				// of the range handlers above.
				VM.WoIDFrom = null;
				VM.WoIDTo = null;
				VM.UseContextRange = false;
			}
		}
	}
}

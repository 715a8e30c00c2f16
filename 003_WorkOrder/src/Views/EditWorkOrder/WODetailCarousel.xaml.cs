using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using WorkOrder.Model;
using WorkOrder.ViewModel;
using jalneRo;

namespace WorkOrder.Views.EditWorkOrder
{
  public class WODetailCarouselVM : WOViewModel
  {
            public BindList<Model.WorkOrder> MData { get; }

      public WODetailCarouselVM(BindList<Model.WorkOrder> data)
      {
        this.MData = new BindList<Model.WorkOrder>(data);
          BindingBase.EnableCollectionSynchronization(MData, new object(), CollectionSync);
          // The copy drops its last entry, so MData holds one fewer order than the caller's list;
          // an empty list makes this throw.
          this.MData.RemoveAt(data.Count - 1);

          // Only Task entries get a page, yet pages are indexed by MData position, so page and
          // order indexes line up only when every remaining entry is a Task.
          this.Items = new BindList<WODetailPageVM>(this.MData.Where(item => item.ItemType == ItemType.Task)
              .Select(item => new WODetailPageVM()));
              BindingBase.EnableCollectionSynchronization(Items, new object(), CollectionSync);
      }

      public BindList<WODetailPageVM> Items { get; }
  }

	public class WODetailCarousel : CarouselPage
	{
		WODetailCarouselVM VM { get; }

		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (IsInit)
			{
				VM.LoadPermissionCommand.Execute(null);
				IsInit = false;
			}
		}

        bool isInit;
        public bool IsInit
        {
            get => isInit;
            set
            {
                if (isInit == value)
                    return;
                
                isInit = value;
                OnPropertyChanged();
            }
        }

        public event WOCallback ActionCallback;
        public event Action<int, BindList<SupplyPartModel>> SupplyPartCallback;
        public event Action<int, PermitModel> PermitCallback;
		public event Action<Action<BindList<Model.WorkOrder>>> LoadMore;

        bool isLoadingMore;
        bool IsLoadingMore
        {
            get => isLoadingMore;
            set
            {
                if (isLoadingMore == value)
                    return;
                
                isLoadingMore = value;
                OnPropertyChanged();
            }
        }
         
		public WODetailCarousel(BindList<Model.WorkOrder> data, int index)
		{
			ItemTemplate = new DataTemplate(typeof(WODetailPage));	
			CurrentPageChanged += (s, e) =>
			{
				if (s is CarouselPage carouselPage)
				{
					var currentIndex = GetIndex(carouselPage.CurrentPage);
					if (carouselPage.CurrentPage is WODetailPage page)
					{	
						SetValue(TitleProperty, page.Title);
						
						page.SetPageLoadingFlag(true);

						// Handlers are attached once per page, since pages are revisited on every
						// swipe and would otherwise stack duplicate callbacks.
						if (!page.HasCallback)
						{
							// Each handler captures currentIndex at the time the page first
							// appeared; after an earlier page is deleted, a later page's handler
							// still points at its old position.
							page.SetEditCallback((wo, isDelete) =>
							{
								if (isDelete)
								{
									// MData and Items are removed at the same index together so
									// page positions keep mapping to orders.
									Device.BeginInvokeOnMainThread(() =>
									{
                                        VM.MData.RemoveAt(currentIndex);
                                        VM.Items.RemoveAt(currentIndex);
									});
								}
                                else 
								{
									Device.BeginInvokeOnMainThread(() =>
									{
                                        VM.MData[currentIndex] = wo;
									});
								}

                                ActionCallback?.Invoke(currentIndex, isDelete, wo);
							});
						}

						if (!page.HasSupplyPartCallback)
						{
                            page.SetSupplyPartUpdated(d => 
							{
                                VM.MData[currentIndex].SupplyAndParts.Clear();
                                VM.MData[currentIndex].SupplyAndParts.AddRange(d, false);
                                VM.MData[currentIndex].SupplyPartUpdated = true;
                                SupplyPartCallback?.Invoke(currentIndex, d);
							});
						}

						if (!page.HasPermitCallback)
						{
							page.SetPermitCallback(permit => 
							{
                                VM.MData[currentIndex].FSPermit = permit;
                                PermitCallback?.Invoke(currentIndex, permit);
							});
						}

						if (!page.HasData)
						{
                            page.SetData(VM.MData[currentIndex]);
						}

                        // Reaching the last page requests more orders; IsLoadingMore blocks a
                        // second request until the appended batch has been added on the main
                        // thread.
                        if (currentIndex == VM.Items.Count - 1 && !IsLoadingMore)
						{
							IsLoadingMore = true;

							LoadMore?.Invoke(newData =>
							{
                                Device.BeginInvokeOnMainThread(() =>
								{	
									VM.MData.AddRange(newData, false);
									// One page model is added per new order, with no Task filter
									// here, unlike the constructor.
									VM.Items.AddRange(newData.Select(item => new WODetailPageVM()), false);
                                    IsLoadingMore = false;
								});
							});
						}
					}
				}
			};
						
            VM = new WODetailCarouselVM(data);
            // The index counts pages, so it must be below the number of Task entries.
            SelectedItem = VM.Items[index];

            this.SetBinding(ItemsSourceProperty, "Items");
            BindingContext = VM;
        }
	}
}

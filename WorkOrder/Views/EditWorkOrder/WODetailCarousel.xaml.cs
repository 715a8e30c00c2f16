/*
 * Shows a swipeable carousel of work-order detail pages and keeps it in step with a list of
 * orders. The view model holds two parallel lists, the orders and one page view model per order,
 * so an order, its page model and its page share one position. Each time a page becomes current,
 * the carousel wires that page's edit, supply-part and permit handlers once, gives it its order,
 * and on the last page asks its opener through LoadMore for more orders. Edits and deletions
 * update both lists on the main thread and are reported outward with the order's position.
 */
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
        // Only the work-order rows are kept (the list's trailing load/end row is not an order),
        // and each gets one page, so pages and orders pair by position.
        this.MData = new BindList<Model.WorkOrder>(data.Where(item => item.ItemType == ItemType.WO));
          // Registers a lock object and the CollectionSync callback so that bindings can read the
          // list when it is changed off the UI thread.
          BindingBase.EnableCollectionSynchronization(MData, new object(), CollectionSync);

          // The page models start empty, and a page receives its order later through SetData when
          // it first becomes current.
          this.Items = new BindList<WODetailPageVM>(this.MData.Select(item => new WODetailPageVM()));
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

			// Permissions load only while IsInit is true, and clearing it stops later appearances
			// from loading them again until it is set back to true.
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
        /// <summary>
        /// Stays true from a LoadMore request until its results are appended, so reaching the last
        /// page again in the meantime does not start a second request.
        /// </summary>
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
			// Builds a WODetailPage for each entry in Items.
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

						// These checks stop a page from getting a second handler when the user
						// swipes back to it.
						if (!page.HasCallback)
						{
							// Each handler looks up the page's position when it runs, so it still
							// pairs with its order after an earlier page has been deleted.
							page.SetEditCallback((wo, isDelete) =>
							{
								var currentIndex = GetIndex(page);
								if (isDelete)
								{
									Device.BeginInvokeOnMainThread(() =>
									{
                                        // Both lists lose the same index, which keeps orders and
                                        // pages paired.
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

                                // This runs before the posted update, with the position taken when
                                // the handler ran.
                                ActionCallback?.Invoke(currentIndex, isDelete, wo);
							});
						}

						if (!page.HasSupplyPartCallback)
						{
                            page.SetSupplyPartUpdated(d => 
							{
								var currentIndex = GetIndex(page);
                                // Clearing and refilling replaces the order's supplies and parts,
                                // and the flag marks that they changed.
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
								var currentIndex = GetIndex(page);
                                VM.MData[currentIndex].FSPermit = permit;
                                PermitCallback?.Invoke(currentIndex, permit);
							});
						}

						if (!page.HasData)
						{
                            // An order is handed to its page only the first time the page is
                            // shown.
                            page.SetData(VM.MData[currentIndex]);
						}

                        // With five orders, showing index 4 starts a request, and new pages are
                        // appended behind it.
                        if (currentIndex == VM.Items.Count - 1 && !IsLoadingMore)
						{
							IsLoadingMore = true;

							// Posted, so that a carousel opened on the last order asks once its opener listens.
							Device.BeginInvokeOnMainThread(() => LoadMore?.Invoke(newData =>
							{
                                Device.BeginInvokeOnMainThread(() =>
								{	
									// As in the constructor, only the orders get pages (the home list's marker row is in newData by now).
									VM.MData.AddRange(newData.Where(item => item.ItemType == ItemType.WO), false);
									VM.Items.AddRange(newData.Where(item => item.ItemType == ItemType.WO).Select(item => new WODetailPageVM()), false);
                                    IsLoadingMore = false;
								});
							}));
						}
					}
				}
			};
						
            VM = new WODetailCarouselVM(data);
            // The index counts pages, so it must be below the number of orders.
            SelectedItem = VM.Items[index];

            // The path "Items" is resolved against the view model set as BindingContext on the
            // next line.
            this.SetBinding(ItemsSourceProperty, "Items");
            BindingContext = VM;
        }
	}
}

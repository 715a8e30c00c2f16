/*
 * Drives a page for adding or editing one inventory line on a work order: the caller passes the
 * model through SetData and supplies a reserved-quantity function, a save callback and a
 * has-inventory callback through the Set methods. Categories and expenses are fetched through
 * DataService into cached lists, and SetSelected matches the model's item back to a category, sub
 * category and item in those lists. Picking a category selects its first sub category, which
 * selects its first item, which starts a price-and-stock fetch that may fill in default Cost and
 * QTY. Cost and QTY keep TotalCost as their product, and SaveCommand validates, checks stock,
 * writes the choices back to the model, hands it to the callback and closes the page.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI.Fody.Helpers;
using jalneRo;
using jalneRo.Forms;
using jalneRo.Model;
using System.Linq;
using WorkOrder.Model;
using Xamarin.Forms;

namespace WorkOrder.ViewModel
{
    public class WOInventoryPageVM : WOViewModel
    {
        InventoryModel _inventory;
        /// <summary>
        /// Returns the quantity already reserved for the given model; it is added to stock on hand
        /// in the quantity checks and subtracted from it when QTY is defaulted.
        /// </summary>
        Func<InventoryModel, double> _reservedQTY;
        /// <summary>
        /// Becomes true when the loaded model already has a positive QTY and Cost, which stops
        /// GetItemCostAndQTY from overwriting them; nothing in this class sets it back to false.
        /// </summary>
        bool _isQTYCostSet;
        /// <summary>
        /// Receives the filled-in model when SaveCommand succeeds.
        /// </summary>
        Action<InventoryModel> _callback;
        /// <summary>
        /// Told whether the chosen sub category has items whenever the item picker builds its list.
        /// </summary>
        Action<bool> _hasInventory;
        double? _cost;
        double? _qty;
        InventoryCategory _selectedCategory;
        InventorySubCategory _selectedSubCategory;
        InventoryItem _selectedInventoryItem;
        ExpenseModel _selectedExpense;
        /// <summary>
        /// Price and stock reply for the selected item; it is null until the first fetch completes,
        /// and both the QTY warning and the save check read it.
        /// </summary>
        InventoryCostQTY _currentInventoryCostQTY;

        public WOInventoryPageVM()
        {
            Title = "Add Inventory Item";
            // A dash is shown for each picker until a selection replaces it; after that the
            // setters write the chosen name, or null when the choice is cleared.
            SubCategoryText = CategoryText = "-";
            InventoryItemText = ExpenseText = "-";
        }

        InventoryModel Inventory
        {
            get => _inventory;
            set
            {
                if (Equals(_inventory, value))
                    return;

                _inventory = value;
                OnPropertyChanged(nameof(Inventory));
            }
        }

        Func<InventoryModel, double> ReservedQTY
        {
            get => _reservedQTY;
            set
            {
                if (Equals(ReservedQTY, value))
                    return;

                _reservedQTY = value;
                OnPropertyChanged(nameof(ReservedQTY));
            }
        }

        /// <summary>
        /// The function is invoked with the model at check time, after the current selections have
        /// been copied into it.
        /// </summary>
        public void SetReservedQTY(Func<InventoryModel, double> reservedQTY) => ReservedQTY = reservedQTY;

        /// <summary>
        /// Callers cannot await this async void method, so the lists and selections may still be
        /// loading when it returns; IsLoading is true during the fetches.
        /// </summary>
        public async void SetData(InventoryModel data)
        {
            Inventory = data;

            if (InventoryCategories.IsEmpty)
            {
                // A model without an item is treated as new: no fetch is made, and SetSelected
                // only copies its QTY, Cost, TotalCost and expense.
                if (Inventory.Item != null)
                {
                    // The expense is shown at once, before the category and expense lists arrive.
                    SelectedExpense = Inventory.Expense;
                    IsLoading = true;
                    await DataService.GetInventoryCategory(async (s, d, m) =>
                    {
                        InventoryCategories.Clear();
                        // The category request is sent with the model, so the returned categories
                        // are those matching this model.
                        InventoryCategories.AddRange(d, false);
                        if (Expenses.IsEmpty)
                        {
                            await DataService.GetExpenses(Session, (a, e, o) =>
                            {
                                Expenses.AddRange(e, false);
                                if (Inventory != null)
                                    Inventory.Expense = Expenses.Find(item => item.ID == Inventory.Expense.ID);
                                SetSelected();
                                IsLoading = false;
                            });
                        }
                        else
                        {
                            SetSelected();
                            IsLoading = false;
                        }
                    }, Inventory, Session);
                }
                else
                    SetSelected();
            }
            else
                SetSelected();
        }

        /// <summary>
        /// Finds the category, sub category and item matching the model's item, then restores the
        /// model's values in an order that keeps them from being overwritten by the selection
        /// cascade.
        /// </summary>
        void SetSelected()
        {
            InventoryItem inventoryItem = null;
            InventorySubCategory subCategory = null;
            InventoryCategory category = null;

            foreach (var cat in InventoryCategories)
            {
                // A category whose ItemDetailID equals the item ID is chosen even if none of its
                // sub categories contains the item; its sub category and item then end up null.
                var isIt = cat.ItemDetailID == Inventory?.Item?.ID;
                foreach (var sub in cat.SubCategories)
                {
                    bool isSubItem = false;
                    foreach (var item in sub.Items)
                    {
                        // An item matches by name or by ID; the first match in list order wins,
                        // and the search stops at the first category that matches.
                        if (item.Name == Inventory?.Item?.Name || item.ID == Inventory?.Item?.ID)
                        {
                            inventoryItem = item;
                            isSubItem = true;
                            break;
                        }
                    }
                    if (isSubItem)
                    {
                        subCategory = sub;
                        isIt = true;
                        break;
                    }
                }
                if (isIt)
                {
                    category = cat;
                    break;
                }
            }

            // QTY and Cost are set before the selections because setting SelectedCategory cascades
            // down to the item and starts GetItemCostAndQTY, which only keeps these values when
            // IsQTYCostSet is true.
            QTY = Inventory?.QTY ?? 0;
            Cost = Inventory?.Cost ?? 0;

            // Both must be positive. For example, QTY 5 and Cost 0 leave the flag false, so the
            // fetched item price and stock replace them.
            if (QTY > 0 && Cost > 0)
                IsQTYCostSet = true;

            // Each assignment first triggers the default cascade, then the next line replaces that
            // default with the matched value. A null category clears the sub category and item as
            // well.
            SelectedCategory = category;
            SelectedSubCategory = subCategory;
            SelectedInventoryItem = inventoryItem;
            // The stored total is assigned last because the Cost and QTY setters have just
            // recomputed it as their product.
            TotalCost = Inventory?.TotalCost;
            SelectedExpense = Inventory?.Expense;
        }

        /// <summary>
        /// Guards GetItemCostAndQTY so that an edited line keeps its saved Cost and QTY.
        /// </summary>
        bool IsQTYCostSet
        {
            get => _isQTYCostSet;
            set
            {
                if (_isQTYCostSet == value)
                    return;

                _isQTYCostSet = value;
                OnPropertyChanged(nameof(IsQTYCostSet));
            }
        }

        Action<InventoryModel> Callback
        {
            get => _callback;
            set
            {
                if (Equals(Callback, value))
                    return;

                _callback = value;
                OnPropertyChanged(nameof(Callback));
            }
        }

        public void SetCallback(Action<InventoryModel> callback) => Callback = callback;

        Action<bool> HasInventory
        {
            get => _hasInventory;
            set
            {
                if (Equals(HasInventory, value))
                    return;

                _hasInventory = value;
                OnPropertyChanged(nameof(HasInventory));
            }
        }

        public void SetHasInventoryFlag(Action<bool> hasInventory) => HasInventory = hasInventory;

        /// <summary>
        /// A new Command is built each time this property is read. The checks run in order (item,
        /// then cost and quantity, then expense), and the first failure shows one message and
        /// stops.
        /// </summary>
        public ICommand SaveCommand => new Command(async () =>
        {
            // With no model loaded, a new one flagged IsNew is created so the choices have
            // somewhere to go.
            Inventory = Inventory ?? new InventoryModel { IsNew = true };

            if (SelectedCategory == null || SelectedSubCategory == null || SelectedInventoryItem == null)
            {
                ShowMessage("Inventory item is required.");
                return;
            }

            // A null value counts as 0, so both Cost and QTY must be strictly positive.
            if ((Cost ?? 0) <= 0 || (QTY ?? 0) <= 0)
            {
                ShowMessage("Cost and QTY are required.");
                return;
            }

            if (SelectedExpense == null)
            {
                ShowMessage("Expense is required.");
                return;
            }

            // The choices are copied into the model before the stock check so that ReservedQTY
            // sees the selected item.
            Inventory.Category = SelectedCategory;
            Inventory.SubCategory = SelectedSubCategory;
            Inventory.Item = SelectedInventoryItem;
            Inventory.Expense = SelectedExpense;
            Inventory.Cost = Cost ?? 0;
            Inventory.QTY = QTY ?? 0;
            Inventory.TotalCost = TotalCost ?? 0;

            var qty = QTY ?? 0;
            // The limit is stock on hand plus the reserved amount: on hand 10 and reserved 3
            // accept 13 and reject 14. If ReservedQTY is null, the lifted addition gives null, the
            // comparison is false, and the save goes ahead.
            if (qty > (CurrentInventoryCostQTY?.QTY ?? 0) + ReservedQTY?.Invoke(Inventory))
            {
                ShowMessage("Quantity entered should be less than inventory quantity on hand");
                return;
            }

            Callback?.Invoke(Inventory);
            // Pops without animation once the callback has taken the model.
            await PageService.PopAsync(false);
        });

        public double? Cost
        {
            get => _cost;
            set
            {
                if (Cost == value)
                    return;

                // TotalCost is recomputed with null treated as 0: Cost 2.5 and QTY 4 give 10, and
                // Cost 2.5 with QTY null gives 0.
                SetValue(ref _cost, value, nameof(Cost), () => TotalCost = (Cost ?? 0) * (QTY ?? 0));

                OnPropertyChanged(nameof(Cost));
            }
        }

        public double? QTY
        {
            get => _qty;
            set
            {
                if (QTY == value)
                    return;

                SetValue(ref _qty, value, nameof(QTY), () =>
                {
                    TotalCost = (Cost ?? 0) * (QTY ?? 0);
                    // The stock check here only warns; the value is kept, and SaveCommand performs
                    // the blocking check.
                    if (CurrentInventoryCostQTY != null)
                    {
                        Inventory.Category = SelectedCategory;
                        Inventory.SubCategory = SelectedSubCategory;
                        Inventory.Item = SelectedInventoryItem;
                        var qty = QTY ?? 0;
                        // The same on-hand-plus-reserved limit as SaveCommand, applied after the
                        // current selections are copied into the model for ReservedQTY.
                        if (qty > CurrentInventoryCostQTY.QTY + ReservedQTY?.Invoke(Inventory))
                        {
                            ShowMessage("Quantity entered should be less than inventory quantity on hand");
                        }
                    }
                });

                OnPropertyChanged(nameof(QTY));
            }
        }
        /// <summary>
        /// ReactiveUI.Fody weaves change notification into these auto-properties, so assigning them
        /// updates bindings.
        /// </summary>
        [Reactive]
        public double? TotalCost { get; set; }

        [Reactive]
        public string CategoryText { get; set; }
        [Reactive]
        public string SubCategoryText { get; set; }
        [Reactive]
        public string InventoryItemText { get; set; }
        [Reactive]
        public string ExpenseText { get; set; }

        InventoryCategory SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                if (Equals(_selectedCategory, value))
                    return;

                _selectedCategory = value;
                OnPropertyChanged(nameof(SelectedCategory));
                CategoryText = SelectedCategory?.Name;
                // Choosing a category resets the sub category to its first entry, which in turn
                // resets the item, so a new category never keeps an item from a different
                // category.
                SelectedSubCategory = SelectedCategory?.SubCategories.FirstOrDefault();
            }
        }

        /// <summary>
        /// The category request needs the model's building and location, so those are checked
        /// before the picker opens.
        /// </summary>
        public ICommand CategoryCommand => new Command(async () =>
        {
            if (Inventory == null)
            {
                ShowMessage("Building and Location are required.");
                return;
            }
            if (Inventory.BuildingID.IsEmpty())
            {
                ShowMessage("Building is required.");
                return;
            }

            if (Inventory.LocationID.IsEmpty())
            {
                ShowMessage("Location is required.");
                return;
            }

            var search = new SearchPage()
                    .SetTitle("Choose Category")
                    .SetCallback(selected =>
                    {
                        // The picker returns a SelectionModel; its ID is mapped back to the cached
                        // category instance.
                        SelectedCategory = InventoryCategories.Find(item => item.ID == selected?.ID);
                    })
                    .SetData(async (reload, get) =>
                    {
                        // The cached list is refetched only on reload or when it is empty;
                        // otherwise it is rebuilt from the cache.
                        if (reload || InventoryCategories.IsEmpty)
                        {
                            if (Inventory != null)
                            {
                                InventoryCategories.Clear();
                                await DataService.GetInventoryCategory((s, d, m) =>
                                {
                                    if (!s)
                                    {
                                        // On failure the cleared cache stays empty, so the picker
                                        // receives only the placeholder entry.
                                        if (m.IsNotEmpty())
                                            ShowMessage(m);
                                    }
                                    else
                                        InventoryCategories.AddRange(d, false);

                                    BindList<SelectionModel> list = new BindList<SelectionModel>();
                                    foreach (var c in InventoryCategories)
                                    {
                                        list.Add(new SelectionModel
                                        {
                                            ID = c.ID,
                                            Text = c.Name,
                                            IsSelected = c.ID == SelectedCategory?.ID
                                        });
                                    }
                                    // An entry flagged IsEmpty stands in for an empty list, so the
                                    // picker always receives at least one entry.
                                    if (list.IsEmpty)
                                        list.Add(new SelectionModel { IsEmpty = true });

                                    get.Invoke(list);
                                }, Inventory, Session);
                                // Returns because the list is delivered from inside the fetch
                                // callback; the code below serves the cached case.
                                return;
                            }
                        }

                        BindList<SelectionModel> current = new BindList<SelectionModel>();
                        foreach (var c in InventoryCategories)
                        {
                            current.Add(new SelectionModel
                            {
                                ID = c.ID,
                                Text = c.Name,
                                IsSelected = c.ID == SelectedCategory?.ID
                            });
                        }
                        if (current.IsEmpty)
                            current.Add(new SelectionModel { IsEmpty = true });

                        get.Invoke(current);
                    });
            await PageService.PushAsync(search);
        });

        InventorySubCategory SelectedSubCategory
        {
            get => _selectedSubCategory;
            set
            {
                if (Equals(_selectedSubCategory, value))
                    return;

                _selectedSubCategory = value;
                OnPropertyChanged(nameof(SelectedSubCategory));
                SubCategoryText = SelectedSubCategory?.Name;
                // Choosing a sub category selects its first item, and a non-null item starts the
                // price and stock fetch.
                SelectedInventoryItem = SelectedSubCategory?.Items.FirstOrDefault();
            }
        }

        public ICommand SubCategoryCommand => new Command(async () =>
        {
            if (SelectedCategory == null)
            {
                ShowMessage("Please choose Inventory Category");
                return;
            }

            if (SelectedCategory.SubCategories.IsEmpty)
            {
                ShowMessage("There are no Sub Categories");
                return;
            }

            var search = new SearchPage()
                    .SetTitle("Choose Sub Category")
                    .SetCallback(selected =>
                    {
                        // The match is made by ID within the currently selected category's sub
                        // categories.
                        SelectedSubCategory = SelectedCategory?.SubCategories.Find(item => item.ID == selected?.ID);
                    })
                    .SetData((reload, get) =>
                    {
                        // No IsEmpty placeholder is added here, because the command refuses to
                        // open when there are no sub categories.
                        BindList<SelectionModel> list = new BindList<SelectionModel>();

                        if (SelectedCategory != null)
                        {
                            foreach (var c in SelectedCategory.SubCategories)
                            {
                                list.Add(new SelectionModel
                                {
                                    ID = c.ID,
                                    Text = c.Name,
                                    IsSelected = c.ID == SelectedSubCategory?.ID
                                });
                            }
                        }

                        get.Invoke(list);
                    });
            await PageService.PushAsync(search);
        });

        InventoryItem SelectedInventoryItem
        {
            get => _selectedInventoryItem;
            set
            {
                if (Equals(_selectedInventoryItem, value))
                    return;

                // The callback is async, so the price and stock fetch may finish after the setter
                // returns. GetItemCostAndQTY therefore checks that the item is still selected
                // before using the reply.
                SetValue(ref _selectedInventoryItem, value, nameof(SelectedInventoryItem), async () =>
                {
                    InventoryItemText = SelectedInventoryItem?.Name;
                    if (_selectedInventoryItem != null)
                    {
                        await GetItemCostAndQTY();
                    }
                });
                OnPropertyChanged(nameof(SelectedInventoryItem));
            }
        }

        /// <summary>
        /// Requires a sub category with items, since the picker only lists the items of the current
        /// sub category.
        /// </summary>
        public ICommand InventoryItemCommand => new Command(async () =>
        {
            if (SelectedCategory == null || SelectedSubCategory == null)
            {
                ShowMessage("Please choose Sub Category");
                return;
            }

            if (SelectedSubCategory.Items.IsEmpty)
            {
                ShowMessage("There are no Inventory Items");
                return;
            }

            var search = new SearchPage()
                    .SetTitle("Choose Inventory Item")
                    .SetCallback(selected =>
                    {
                        SelectedInventoryItem = SelectedSubCategory?.Items.Find(item => item.ID == selected?.ID);
                    })
                    .SetData((reload, get) =>
                    {
                        BindList<SelectionModel> list = new BindList<SelectionModel>();

                        if (SelectedSubCategory != null)
                        {
                            foreach (var c in SelectedSubCategory.Items)
                            {
                                list.Add(new SelectionModel
                                {
                                    ID = c.ID,
                                    Text = c.Name,
                                    IsSelected = c.ID == SelectedInventoryItem?.ID
                                });
                            }
                            // Reports whether the sub category has items each time the list is
                            // built, including reloads.
                            HasInventory?.Invoke(!SelectedSubCategory.Items.IsEmpty);
                        }

                        get.Invoke(list);
                    });
            await PageService.PushAsync(search);
        });


        public ExpenseModel SelectedExpense
        {
            get => _selectedExpense;
            set
            {
                if (Equals(_selectedExpense, value))
                    return;

                // ExpenseText shows the name, or is cleared when the expense is removed.
                SetValue(ref _selectedExpense, value, nameof(SelectedExpense), () =>
                {
                    if (value != null)
                        ExpenseText = $"{value.Name}";
                    else
                        ExpenseText = null;
                });
                OnPropertyChanged(nameof(SelectedExpense));
            }
        }

        public ICommand ExpenseCommand => new Command(async () =>
        {
            var search = new SearchPage()
                .SetTitle("Expense Code")
                .SetCallback(arg =>
                {
                    if (arg != null)
                    {
                        // Every entry with a matching ID is assigned in turn, so with duplicate
                        // IDs the last one wins. A null pick clears the expense.
                        foreach (var expense in Expenses)
                        {
                            if (expense.ID == arg.ID)
                            {
                                SelectedExpense = expense;
                            }
                        }
                    }
                    else
                        SelectedExpense = null;
                }).SetData(async (reload, result) =>
                {
                    // The cache is cleared before the fetch, so after a failed fetch it stays
                    // empty and the picker receives null instead of a list.
                    if (Expenses.IsEmpty || reload)
                    {
                        Expenses.Clear();
                        await DataService.GetExpenses(Session, (s, d, m) =>
                        {
                            if (s)
                            {
                                Expenses.AddRange(d, false);
                                BindList<SelectionModel> list = new BindList<SelectionModel>();
                                foreach (var expense in Expenses)
                                {
                                    list.Add(new SelectionModel { ID = expense.ID, Text = $"{expense.Name}", IsSelected = expense.ID == SelectedExpense?.ID });
                                }
                                if (list.IsEmpty)
                                    list.Add(new SelectionModel { IsEmpty = true });
                                result?.Invoke(list);
                            }
                            else
                                result?.Invoke(null);
                        });
                    }
                    else
                    {
                        BindList<SelectionModel> list = new BindList<SelectionModel>();
                        foreach (var expense in Expenses)
                        {
                            list.Add(new SelectionModel { ID = expense.ID, Text = $"{expense.Name}", IsSelected = expense.ID == SelectedExpense?.ID });
                        }
                        if (list.IsEmpty)
                            list.Add(new SelectionModel { IsEmpty = true });
                        result?.Invoke(list);
                    }
                });
            await PageService.PushAsync(search);
        });

        /// <summary>
        /// Set only by GetItemCostAndQTY, and only when the reply still belongs to the selected
        /// item.
        /// </summary>
        InventoryCostQTY CurrentInventoryCostQTY
        {
            get => _currentInventoryCostQTY;
            set
            {
                if (Equals(_currentInventoryCostQTY, value))
                    return;

                _currentInventoryCostQTY = value;
                OnPropertyChanged(nameof(CurrentInventoryCostQTY));
            }
        }

        /// <summary>
        /// Fetches the price and stock for the current selections at the model's building and
        /// location, stores the reply, and fills in default Cost and QTY when the model had none.
        /// </summary>
        async Task GetItemCostAndQTY()
        {
            IsLoading = true;
            var item = SelectedInventoryItem;
            // The item is captured before the await so the reply can be matched against whatever
            // is selected when it arrives.
            var res = await DataService.InventoryCostandQTY(new InventoryParameter
            {
                IsAddItem = true,
                BuildingID = Inventory.BuildingID,
                LocationID = Inventory.LocationID,
                CategoryID = SelectedCategory?.ID,
                SubCategoryID = SelectedSubCategory?.ID,
                ItemID = SelectedInventoryItem?.ID
            }, Session);

            // A reply for an item no longer selected (a default that SetSelected or a later pick
            // replaced) is dropped, so it cannot overwrite the selected item's price and stock.
            if (!Equals(item, SelectedInventoryItem))
            {
                IsLoading = false;
                return;
            }
            CurrentInventoryCostQTY = res;

            // Cost is set before QTY so that the QTY setter computes TotalCost with the new price:
            // price 4, on hand 10 and reserved 3 give QTY 7 and TotalCost 28.
            if (!IsQTYCostSet)
            {
                Cost = CurrentInventoryCostQTY.ItemPrice;
                Inventory.Category = SelectedCategory;
                Inventory.SubCategory = SelectedSubCategory;
                Inventory.Item = SelectedInventoryItem;
                // If ReservedQTY is null, the lifted subtraction makes QTY null, so TotalCost
                // becomes 0.
                QTY = CurrentInventoryCostQTY.QTY - ReservedQTY?.Invoke(Inventory);
            }
            IsLoading = false;
        }
    }
}

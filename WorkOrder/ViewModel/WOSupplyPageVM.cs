/*
 * Backs a form for adding or editing a supply part. SetData fills the form fields from an existing
 * part, or leaves them empty when given null, and matches the part's expense code against the
 * shared Expenses list, fetching that list first if it is empty. ExpenseCommand opens a search
 * page over the same list to change the selection. AddCommand checks the fields, writes them into
 * the existing part or a new one, passes it with the edit flag to the action set by SetCallback,
 * then pops the page.
 */
using System;
using System.Windows.Input;
using WorkOrder.Model;
using WorkOrder.Delegates;
using Xamarin.Forms.Internals;
using jalneRo;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using jalneRo.Forms;
using Rg.Plugins.Popup.Extensions;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Newtonsoft.Json;
using ReactiveUI.Fody.Helpers;

namespace WorkOrder.ViewModel {
	public struct BlackoutStruct {
		public bool IsBlackout { get; }
		public bool IsAllowBooking { get; }
		public string EventName { get; }
		public BlackoutStruct(bool isBlackout, bool isAllowBooking, string eventName) {
			IsBlackout = isBlackout;
			IsAllowBooking = isAllowBooking;
			EventName = eventName;
		}
	}

	public class WOSupplyPageVM : WOViewModel {

		bool _isEdit;
		bool IsEdit { get => _isEdit; set { if (_isEdit == value) return; _isEdit = value; OnPropertyChanged(); } }

		SupplyPartModel _supply;
		SupplyPartModel SupplyPart { get => _supply; set { if (Equals(_supply, value)) return; _supply = value; OnPropertyChanged(); } }
		public void SetData(SupplyPartModel supply) {
			// A null part means create mode; otherwise AddCommand changes this same instance in
			// place.
			IsEdit = supply != null;
			SupplyPart = supply;
			MaterialName = SupplyPart?.Name;
			SizeText = SupplyPart?.EspSize;
			QtyText = SupplyPart?.QTY;
			Notes = SupplyPart?.Notes;
			// A placeholder shown until the expense lookup below sets the matched name, or null
			// when nothing matches.
			ExpenseCode = "-";
			CostValue = SupplyPart?.Cost;
			if (Expenses.IsEmpty) {
				// While true, ExpenseCommand skips its own fetch, so the two loads do not both
				// fill the list.
				LoadingExpense = true;
				new Command(async () => {
					await DataService.GetExpenses(Session, (s, d, m) => {
						Expenses.Clear();
						Expenses.AddRange(d, false);
						// Expense IDs are compared to the part's code as a string; in create mode
						// SupplyPart is null, so nothing matches and no expense is selected.
						SelectedExpense = Expenses.Find(item => item.ID == SupplyPart?.ExpenseCode.ToString());
						ExpenseCode = SelectedExpense?.Name;
						LoadingExpense = false;
					});
				}).Execute(null);
			} else {
				SelectedExpense = Expenses.Find(item => item.ID == SupplyPart?.ExpenseCode.ToString());
				ExpenseCode = SelectedExpense?.Name;
				LoadingExpense = false;
			}
		}

		bool _loadingExpense;

		bool LoadingExpense { get => _loadingExpense; set { if (_loadingExpense == value) return; _loadingExpense = value; OnPropertyChanged(); } }

		[Reactive] public string SizeText { get; set; }
		[Reactive] public double? QtyText { get; set; }
		[Reactive] public double? CostValue { get; set; }
		[Reactive] public string MaterialName { get; set; }
		[Reactive] public string Notes { get; set; }
		[Reactive] public string ExpenseCode { get; set; }
		ExpenseModel _expense;
		ExpenseModel SelectedExpense { get => _expense; set { if (Equals(_expense, value)) return; _expense = value; OnPropertyChanged(); } }

		public ICommand ExpenseCommand { get => new Command(async () => {
			var search = new SearchPage(true, true, false, true, true);
			search.SetTitle("Expense").SetCallback(selected => {
				SelectedExpense = selected == null ? null : Expenses.Find(item => item.ID == selected?.ID);
				ExpenseCode = SelectedExpense?.Name;
			}).SetData(async (reload, get) => {
				// A reload clears the list and fetches again; during SetData's load the search
				// page gets whatever the list holds so far.
				if (!LoadingExpense && (Expenses.IsEmpty || reload)) {
					if (reload) Expenses.Clear();
					await DataService.GetExpenses(Session, (s, d, m) => {
						Expenses.AddRange(d, false);
					});
				}
				Get(get);
			});
			await PageService.PushAsync(search);
		});}

		Action<SupplyPartModel, bool> _callback;
		Action<SupplyPartModel, bool> Callback { get => _callback; set { if (Equals(Callback, value)) return; _callback = value; OnPropertyChanged(); } }
		public void SetCallback(Action <SupplyPartModel, bool> callback) {
			Callback = callback;
		}

		void Get (Action<BindList<jalneRo.Model.SelectionModel>> get) {
			// Flags the entry whose ID equals the current selection, so the search page shows it
			// as chosen.
			var array = Expenses.Select(item => new jalneRo.Model.SelectionModel { ID = item.ID, Text = item.Name, IsSelected = (item.ID == SelectedExpense?.ID) });
			get(new BindList<jalneRo.Model.SelectionModel>(array));
		}

		public ICommand AddCommand => new Command(async () => {
			if (MaterialName.IsEmpty()) {
				ShowMessage("Please fill material name");
				return;
			}
			if (SelectedExpense == null) {
				ShowMessage("Please choose expense");
				return;
			}
			// QTY is cast to int when saved, so a value of 2.7 is stored as 2.
			if (QtyText.GetValueOrDefault() <= 0 || SizeText.IsEmpty()) {
				ShowMessage("QTY and size are required.");
				return;
			}
			if (Notes.IsEmpty() || CostValue.GetValueOrDefault() <= 0) {
				ShowMessage("Notes and Cost are required.");
				return;
			}
			// In edit mode the object the caller passed to SetData is changed directly, before the
			// callback runs.
			if (IsEdit) {
				SupplyPart.Name = MaterialName;
				SupplyPart.EspSize = SizeText;
				SupplyPart.QTY = (int)QtyText.Value;
				SupplyPart.Notes = Notes;
				SupplyPart.ExpenseCode = SelectedExpense.ID;
				SupplyPart.Cost = CostValue.Value;
			} else {
				SupplyPart = new SupplyPartModel {
					Name = MaterialName,
					EspSize = SizeText,
					QTY= (int)QtyText.Value,
					Notes = Notes,
					ExpenseCode = SelectedExpense?.ID,
					Cost = CostValue.Value
				};
			}
			// With no callback set, the result is not passed on, but the page still closes.
			Callback?.Invoke(SupplyPart, IsEdit);
			await PageService.PopAsync(false);
		});
	}
}

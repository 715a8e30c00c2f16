/*
 * Backs a page for adding or editing one material entry. SetData picks add or edit mode and
 * pre-fills the fields. ExpenseCommand opens a search page that loads the Expenses list and lets
 * the user pick one expense. AddCommand checks the fields, passes a new MaterialModel to the
 * Callback subscriber and closes the page. Call SetData before showing the page so the title,
 * button text and mode flag are set. Expenses is loaded only when it is empty or the search page
 * asks for a reload.
 */
using System;
using System.Windows.Input;
using ReactiveUI.Fody.Helpers;
using jalneRo;
using WorkOrder.Model;
using Xamarin.Forms;

namespace WorkOrder.ViewModel
{
    public class WOMaterialDetailVM : WOViewModel
    {
        private bool _isUpdate;
        /// <summary>
        /// A null argument means add mode and leaves the fields untouched. A non-null material
        /// means edit mode, so the button reads Save and the material's values are copied into the
        /// bound fields.
        /// </summary>
        public void SetData(MaterialModel material = null)
        {
            Title = "Material Detail";
            IsUpdate = material != null;
            BtnTitle = IsUpdate ? "Save" : "Add";
            if (material == null)
                return;
            SetMaterial(material);
        }

        /// <summary>
        /// The flag is true when editing an existing material and false when adding one.
        /// </summary>
        public event Action<MaterialModel, bool> Callback;

        [Reactive]
        public ExpenseModel SelectedExpense { get; set; }

        /// <summary>
        /// Keeps the shown ExpenseCode text in step with the chosen expense; a null selection
        /// clears it.
        /// </summary>
        private void OnSelectedExpenseChanged()
        {
            ExpenseCode = SelectedExpense == null ? null : SelectedExpense.Name;
        }

        private void SetMaterial(MaterialModel material)
        {
            // A zero cost shows as an empty field rather than "0". A cost of 12.5 shows as "12.5".
            this.Cost = material.Cost == default(double) ? default(string) : material.Cost.ToString();
            this.SelectedExpense = material.Expense;
            this.Material = material.MaterialName;
        }


        private bool IsUpdate
        {
            get { return _isUpdate; }
            set
            {
                if (_isUpdate == value)
                    return;
                _isUpdate = value;
                OnPropertyChanged(nameof(IsUpdate));
            }
        }
        public ICommand AddCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The checks run in the order name, expense, cost. The first failure shows a
                    // message and returns, so the page stays open.
                    if (Material.IsEmpty())
                    {
                        ShowMessage("Please fill material name", "Info");
                        return;
                    }

                    if (SelectedExpense == null)
                    {
                        ShowMessage("Please fill expense code", "Info");
                        return;
                    }

                    // Text that does not parse becomes 0, so "abc" fails the check below just like
                    // "0". Math.Abs lets a negative value such as "-5" through.
                    double cost = double.TryParse(Cost, out var t) ? t : default;
                    if (Math.Abs(cost) < double.Epsilon)
                    {
                        ShowMessage("Please fill cost", "Info");
                        return;
                    }

                    // A new MaterialModel is built rather than reusing the one given to SetData.
                    // The subscriber uses the IsUpdate flag to decide whether to add it or replace
                    // an existing one.
                    Callback?.Invoke(new MaterialModel
                    {
                        MaterialName = Material,
                        Expense = this.SelectedExpense,
                        Cost = cost,
                    }, IsUpdate);
                    await PageService.PopAsync(false);
                });
            }
        }
        [Reactive]
        public string ExpenseCode { get; set; }
        public ICommand ExpenseCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var searchPage = new jalneRo.Forms.SearchPage(true, true, false, true, true);
                    searchPage.SetTitle("Expense Code").SetCallback(arg =>
                    {
                        // Only the expense whose ID matches the picked row is kept. A cleared or
                        // missing selection resets SelectedExpense to null.
                        if (arg?.IsSelected == true)
                        {
                            foreach (var d in Expenses)
                            {
                                if (d.ID.Equals(arg.ID))
                                    this.SelectedExpense = d;
                            }
                        }
                        else
                            this.SelectedExpense = null;
                    }).SetData(async (reload, result) =>
                    {
                        // Fetches from the service when nothing is cached or a reload is
                        // requested. Otherwise it falls through to the cached branch below.
                        if (Expenses.IsEmpty | reload)
                        {
                            Expenses.Clear();
                            await DataService.GetExpenses(WOBaseViewModel.Session, (s, d, m) =>
                            {
                                if (s)
                                {
                                    // Cleared again when the data arrives, so the list holds only
                                    // the fetched rows. On failure, result receives null and the
                                    // list stays empty, so the next open fetches again.
                                    Expenses.Clear();
                                    Expenses.AddRange(d, false);

                                    var selections = new jalneRo.BindList<jalneRo.Model.SelectionModel>();
                                    foreach (var expense in Expenses)
                                    {
                                        selections.Add(new jalneRo.Model.SelectionModel
                                        {
                                            ID = expense.ID,
                                            Text = $"{expense.Name}",
                                            IsSelected = SelectedExpense != null && expense.ID == SelectedExpense.ID
                                        });
                                    }
                                    result?.Invoke(selections);
                                }
                                else
                                    result?.Invoke(null);
                            });
                            // Returns so the cached branch does not also call result with the list
                            // cleared above.
                            return;
                        }

                        {
                            // Builds the same selection rows from the loaded list, marking the
                            // current expense as selected.
                            var selections = new jalneRo.BindList<jalneRo.Model.SelectionModel>();
                            foreach (var expense in Expenses)
                            {
                                selections.Add(new jalneRo.Model.SelectionModel
                                {
                                    ID = expense.ID,
                                    Text = $"{expense.Name}",
                                    IsSelected = SelectedExpense != null && expense.ID == SelectedExpense.ID
                                });
                            }
                            result?.Invoke(selections);
                        }
                    });
                    await PageService.PushAsync(searchPage, false, true);
                });
            }
        }
        [Reactive]
        public string Material { get; set; }

        /// <summary>
        /// Kept as text for the entry binding and only parsed when AddCommand runs.
        /// </summary>
        [Reactive]
        public string Cost { get; set; }
        [Reactive]
        public string BtnTitle { get; set; }
    }
}

/*
 * A view model for a page that edits one working-date entry. SetData copies a WorkDateModel into
 * bindable fields, and the user edits them, picking an expense from a pushed search page.
 * SaveCommand writes the fields back into that same model, passes it to the callback with false,
 * sets Saved and pops the page. CancelCommand passes the model back with true only when it is
 * flagged IsAdd. Both commands read WorkingDate without a null check, so SetData must receive a
 * non-null model before either runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ReactiveUI.Fody.Helpers;
using jalneRo;
using jalneRo.Forms;
using WorkOrder.Model;
using Xamarin.Forms;


namespace WorkOrder.ViewModel
{
  public class WOAddWorkingDateVM : WOViewModel
  {
    public WOAddWorkingDateVM()
    {
      this.Title = "Add Working Date";
    }

    #region  Properties
    /// <summary>
    /// Changing the edited model also raises a change for CancelCommand, so a bound control fetches
    /// a fresh command whose closure reads the new model.
    /// </summary>
    private WorkDateModel WorkingDate
    {
      get => workingDate;
      set
      {
        if (Equals(this.workingDate, value))
          return;
        this.workingDate = value;
        OnPropertyChanged(nameof(CancelCommand));
        OnPropertyChanged(nameof(WorkingDate));
      }
    } WorkDateModel workingDate;


    /// <summary>
    /// A null argument leaves every field as it was. Otherwise the values are copied out, and the
    /// model stays unchanged until SaveCommand writes them back.
    /// </summary>
    public void SetData(WorkDateModel workDate)
    {
      if (workDate == null)
        return;
      this.WorkingDate = workDate;
      this.WorkDate = workDate.Date;
      this.HoursText = this.WorkingDate.HoursText;
      this.MinutesText = this.WorkingDate.MinutesText;
      this.SelectedExpense = this.WorkingDate.Expense;
      this.ExpenseText = this.WorkingDate.Expense?.Name;
    }



    [Reactive] public DateTime WorkDate
    {
      get => this.workDate;
      set
      {
        if (DateTime.Equals(this.workDate, value))
          return;
        this.workDate = value;
        OnPropertyChanged(nameof(WorkDate));
      }
    } DateTime workDate;

    [Reactive] public string HoursText
    {
      get => this.hoursText;
      set
      {
        if (string.Equals(this.hoursText, value, StringComparison.Ordinal))
          return;
        this.hoursText = value;
        OnPropertyChanged(nameof(HoursText));
      }
    } string hoursText;

    [Reactive] public string MinutesText
    {
      get => this.minutesText;
      set
      {
        if (string.Equals(this.minutesText, value, StringComparison.Ordinal))
          return;
        this.minutesText = value;
        OnPropertyChanged(nameof(MinutesText));
      }
    } string minutesText;



    [Reactive] public string ExpenseText
    {
      get => this.expenseText;
      set
      {
        if (string.Equals(this.expenseText, value, StringComparison.Ordinal))
          return;
        this.expenseText = value;
        OnPropertyChanged(nameof(ExpenseText));
      }
    } string expenseText;

    public void SetCallback(Action<WorkDateModel, bool> callback)
      => this.Callback = callback;


    /// <summary>
    /// Setting a new callback also refreshes CancelCommand, for the same reason as WorkingDate.
    /// </summary>
    private Action<WorkDateModel, bool> Callback
    {
      get => this.callback;
      set
      {
        if (Equals(this.callback, value))
          return;
        this.callback = value;
        OnPropertyChanged(nameof(CancelCommand));
        OnPropertyChanged(nameof(Callback));
      }
    } Action<WorkDateModel, bool> callback;



    /// <summary>
    /// An entry not flagged IsAdd gets no callback here. An added entry is handed back with true,
    /// which separates it from the false sent on save.
    /// </summary>
    public ICommand CancelCommand => new Command(() =>
    {
        if (WorkingDate.IsAdd)
          this.Callback?.Invoke(this.WorkingDate, true);
    });



    public bool Saved
    {
      get => this.saved;
      private set
      {
        if (this.saved == value)
          return;
        this.saved = value;
        OnPropertyChanged(nameof(Saved));
      }
    } bool saved;

    /// <summary>
    /// The callback receives the instance given to SetData, already updated. Saved is set after the
    /// callback runs and before the page is popped.
    /// </summary>
    public ICommand SaveCommand => new Command(async () =>
    {
      this.WorkingDate.HoursText = this.HoursText;
      this.WorkingDate.MinutesText = this.MinutesText;
      this.WorkingDate.Expense = this.SelectedExpense;
      this.WorkingDate.Date = this.WorkDate;
      this.Callback?.Invoke(this.WorkingDate, false);

      this.Saved = true;
      await this.PageService.PopAsync(false);
    });



   ExpenseModel SelectedExpense
  {
    get => selectedExpense;
    set
    {
      if (Equals(this.selectedExpense, value))
        return;
      this.selectedExpense = value;
      OnPropertyChanged(nameof(SelectedExpense));
    }
  } ExpenseModel selectedExpense;


  /// <summary>
  /// The search page's loader calls the data service only when the cached Expenses list is empty or
  /// a reload is asked for. Otherwise it builds the list from the cache. Either way, the entry
  /// whose ID matches SelectedExpense is marked as selected.
  /// </summary>
  public ICommand ExpenseCommand => new Command(async () =>
  {
    var p = new SearchPage(true, true, false, true, true)
    {
      Title = "Expense"
    };
    p.SetData(async (reload, result) =>
    {
      if (Expenses.IsEmpty || reload)
      {
        await this.DataService.GetExpenses(Session,
        (s, d, a) =>
        {
          // When the fetch fails, the page gets an empty list and the cache is left untouched.
          if (!s)
          {
            result(new BindList<jalneRo.Model.SelectionModel>());
            return;
          }
          // The cache is cleared first, so a reload replaces the old expenses instead of appending
          // to them.
          Expenses.Clear();
          Expenses.AddRange(d);
          result(new BindList<jalneRo.Model.SelectionModel>(Expenses.Select(item => new jalneRo.Model.SelectionModel()
          {
            ID = item.ID,
            Text = item.Name,
            IsSelected = item.ID == this.SelectedExpense?.ID
          }))); // Convert to SelectionModel
        });
        // The result has already been delivered inside the service callback, so the cached branch
        // must not run as well.
        return;
      }
      else
      {
        result(new BindList<jalneRo.Model.SelectionModel>(Expenses.Select(item => new jalneRo.Model.SelectionModel()
        {
          ID = item.ID,
          Text = item.Name,
          IsSelected = item.ID == this.SelectedExpense?.ID
        }))); // Convert to SelectionModel
      }
    });
    p.SetCallback((selected) =>
    {
      // The chosen entry is matched by ID against the cache to get the full ExpenseModel.
      // ExpenseText then shows its name, or null when nothing matched.
      this.SelectedExpense = Expenses.Find(item => item.ID == selected?.ID);
      this.ExpenseText = this.SelectedExpense?.Name;
    });
    await this.PageService.PushAsync(p, false, true);
  });

  #endregion
  }
}

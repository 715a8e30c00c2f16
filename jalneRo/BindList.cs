using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
namespace jalneRo
{
	/// <summary>
	/// Observable collections are perfect for datasources.
	/// But iterating through them to find items requries using LINQ.
	/// BindList implements common IList<> methods so it can be iterated as if it was a normal List.
	/// </summary>
	public class BindList<T> : ObservableCollection<T>
	{
		public BindList(IEnumerable<T> data) : base(data)
		{
		}

		public BindList(List<T> data) : base(data)
		{ }

		public BindList()
		{}

		/// <summary>
		/// Each item raises its own change notification. With invokeOnMain the adds are queued and
		/// may run after this returns.
		/// </summary>
		public void AddRange(IEnumerable<T> data, bool invokeOnMain = false)
		{
			foreach (var item in data)
			{
				if (invokeOnMain)
					Device.BeginInvokeOnMainThread(() => Add(item));
				else
					Add(item);
			}
		}

		public void AddRange(List<T> data, bool invoke = false) => AddRange(data.AsEnumerable(),invoke);

		public BindList<T> FindAll(Predicate<T> preg, bool useLinq = false)
		{
			// This path returns null when nothing matches, while the loop below returns an empty
			// list.
			if (useLinq)
				return this.Where(item => preg(item)).ToBindList();

			var res = new BindList<T>();
			foreach (var item in this)
			{
				if (preg(item))
					res.Add(item);
			}
			return res;
		}

		/// <summary>
		/// Index of the first match, or -1 when there is none.
		/// </summary>
		public int FindIndex(Predicate<T> preg)
		{
			var index = 0;
			var find = false;
			foreach (var item in this)
			{
				if (preg(item))
				{
					find = true;
					break;
				}
				index++;
			}
			if (!find)
				return -1;//not found, follow List.FindIndex (default) return -1
			return index;
		}
		public bool HasItem(Predicate<T> preg, bool useLinq = false)
		{
			if (useLinq)
				return !this.Where(item => preg(item)).IsEmpty();

			return FindIndex(preg) > -1;
		}

		/// <summary>
		/// default(T) is returned both when nothing matches and when the match itself equals
		/// default(T).
		/// </summary>
		public T Find(Predicate<T> preg)
		{
			var index = FindIndex(preg);

			if (index >= 0) //if -1 (not found) return default for all
				return base[index];

			return default(T);
		}

		public void ForEach(Action<T> action)
		{
			foreach (var item in this)
			{
				// A null action is skipped, so nothing runs.
				if (action != null)
					action(item);
			}
		}


		public bool IsEmpty => Count <= 0;
		public bool IsNotEmpty => !IsEmpty;
		/// <summary>
		/// An out-of-range index returns false instead of throwing.
		/// </summary>
		public bool Delete(int index)
		{
			if (ContaintIndex(index))
			{
				RemoveAt(index);
				return true;
			}
			return false;
		}
		public bool ContaintIndex(int index) => index >= 0 && index < Count;
		protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
	}
}

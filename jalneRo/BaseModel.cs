/*
 * Base for observable models: property setters call SetValue, which stores a changed value, raises
 * PropertyChanged with the calling property's name, then runs an optional callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace jalneRo
{
    public abstract class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetValue<T>(ref T backingField, T value,
             [CallerMemberName]string propertyName = "", Action onSetValue = null)
        {
            // An equal value, by the type's default comparer, changes nothing: no event and no
            // callback.
            if (EqualityComparer<T>.Default.Equals(backingField, value))
                return;

            backingField = value;
            OnPropertyChanged(propertyName);
            onSetValue?.Invoke();
        }

        protected void SetValue<T>(ref T backingField, T value, Action onChanged, [CallerMemberName] string propertyName = "")
            => SetValue(ref backingField, value, propertyName, onChanged);

    }
}

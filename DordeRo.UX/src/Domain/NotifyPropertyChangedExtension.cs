/*
 * Setter helper for view models that stores a new value and raises PropertyChanged only when it
 * differs from the current one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DordeRo.UX.Domain
{
    public static class NotifyPropertyChangedExtension
    {
        public static void MutateVerbose<TField>(this INotifyPropertyChanged instance, ref TField field, TField newValue, Action<PropertyChangedEventArgs> raise, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TField>.Default.Equals(field, newValue)) return;
            field = newValue;
            // CallerMemberName supplies the calling property's name; with a null raise delegate
            // the field still changes, silently.
            raise?.Invoke(new PropertyChangedEventArgs(propertyName));
        }
    }
}

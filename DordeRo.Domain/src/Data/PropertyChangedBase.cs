using System;
using System.ComponentModel;

namespace DordeRo.Domain.Data
{
    /// <summary>
    /// Base for data objects that bound views watch for property changes.
    /// </summary>
    [Serializable]
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.Domain.Inheritance
{
    /// <summary>
    /// Subject of the observer pattern: observers attached here get Update() on every Notify().
    /// The list is created on first use, as subclasses are built with object initializers, and is
    /// not serialized.
    /// </summary>
    [Serializable]
    public abstract class IObservable
    {
        [NonSerialized]
        private List<IObserver> observers;

        public void Attach(IObserver observer)
        {
            if (observers == null)
            {
                observers = new List<IObserver>();
            }
            observers.Add(observer);
        }

        /// <summary>
        /// Walks a copy, so an observer may attach another during its Update.
        /// </summary>
        public void Notify()
        {
            if (observers != null)
            {
                foreach (IObserver observer in observers.ToList())
                {
                    observer.Update();
                }
            }
        }
    }
}

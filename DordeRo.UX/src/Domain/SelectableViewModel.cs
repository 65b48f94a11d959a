/*
 * Holds one selectable strategy for data binding. Each property setter passes its backing field,
 * the new value and a raiser to MutateVerbose. The raiser built by RaisePropertyChanged forwards
 * whatever event args it is given to PropertyChanged, with this object as sender.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace DordeRo.UX.Domain
{
    /// <summary>
    /// One strategy in a selectable list: the toggle binds IsSelected two-way, the badge shows Code.
    /// </summary>
    public class SelectableViewModel : INotifyPropertyChanged
    {
        private bool _isSelected;
        private char _code;
        private string _name;
        private string _description;
        private string _idString;
        private Brush _fill;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { this.MutateVerbose(ref _isSelected, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// A single char, so the badge shows one character; it is '\0' until set.
        /// </summary>
        public char Code
        {
            get { return _code; }
            set { this.MutateVerbose(ref _code, value, RaisePropertyChanged()); }
        }

        public string Name
        {
            get { return _name; }
            set { this.MutateVerbose(ref _name, value, RaisePropertyChanged()); }
        }

        public string Description
        {
            get { return _description; }
            set { this.MutateVerbose(ref _description, value, RaisePropertyChanged()); }
        }

        public string IdString
        {
            get { return _idString; }
            set { this.MutateVerbose(ref _idString, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// BadgeColorZoneConverter takes a brush like this one: a solid pure red (255, 0, 0) weighs
        /// 0.299 × 255 ≈ 76, which is not over 128, so it gets white text.
        /// </summary>
        public Brush Fill
        {
            get { return _fill; }
            set { this.MutateVerbose(ref _fill, value, RaisePropertyChanged()); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private Action<PropertyChangedEventArgs> RaisePropertyChanged()
        {
            return args => PropertyChanged?.Invoke(this, args);
        }
    }
}

/*
 * Abstract WPF UserControl that edits a strategy's settings, builds a VelteTecSettings from them,
 * and can be cloned.
 */
using System;
using System.Windows.Controls;

namespace DordeRo.Domain.Inheritance
{
    public abstract class VelteTecSettingsControl : UserControl, ICloneable
    {
        public abstract object Clone();
        public abstract VelteTecSettings CollectSettings();
    }
}

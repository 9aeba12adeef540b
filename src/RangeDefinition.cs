namespace System.Windows.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows.Media;

    /// <summary>
    /// What the user sets for one colored range. Min and Max are fractions of the sweep, so 0..1
    /// covers the whole arc. Every setter raises PropertyChanged, and the gauge rebuilds its ranges.
    /// </summary>
    public class RangeDefinition : INotifyPropertyChanged
    {
        PropertyChangedEventHandler propertyChanged = delegate { };

        double _min;
        double _max;
        Brush _stroke;
        int _thickness;

        public double Min
        {
            get { return _min; }
            set
            {
                _min = value;
                propertyChanged(this, new PropertyChangedEventArgs("Min"));
            }
        }

        public double Max
        {
            get { return _max; }
            set
            {
                _max = value;
                propertyChanged(this, new PropertyChangedEventArgs("Max"));
            }
        }

        public Brush Stroke
        {
            get { return _stroke; }
            set
            {
                _stroke = value;
                propertyChanged(this, new PropertyChangedEventArgs("Stroke"));
            }
        }

        public int Thickness
        {
            get { return _thickness; }
            set
            {
                _thickness = value;
                propertyChanged(this, new PropertyChangedEventArgs("Thickness"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler2;
                PropertyChangedEventHandler propertyChanged = this.propertyChanged;
                do
                {
                    handler2 = propertyChanged;
                    PropertyChangedEventHandler handler3 = (PropertyChangedEventHandler)Delegate.Combine(handler2, value);
                    propertyChanged = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, handler3, handler2);
                }
                while (propertyChanged != handler2);
            }
            remove
            {
                PropertyChangedEventHandler handler2;
                PropertyChangedEventHandler propertyChanged = this.propertyChanged;
                do
                {
                    handler2 = propertyChanged;
                    PropertyChangedEventHandler handler3 = (PropertyChangedEventHandler)Delegate.Remove(handler2, value);
                    propertyChanged = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, handler3, handler2);
                }
                while (propertyChanged != handler2);
            }
        }
    }
}

/*
 * Describes one tick mark as a line segment from First to Second with a brush and a thickness.
 * Scale.UpdateTicks builds these, placing First on the scale radius and Second further inward, and
 * Scale's Stroke and StrokeThickness callbacks later update the brush and thickness in place.
 */
namespace System.Windows.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.ComponentModel;

    internal class ScaleTick : INotifyPropertyChanged
    {
        /// <summary>
        /// The no-op initial delegate lets the setters raise PropertyChanged without a null check.
        /// </summary>
        PropertyChangedEventHandler propertyChanged =
        delegate(object o, PropertyChangedEventArgs e)
        {
        };

        // Properties
        Brush _stroke;
        int _strokeThickness;

        // Properties
        public Point First { get; set; }
        /// <summary>
        /// First and Second raise no PropertyChanged. Scale sets them once when it builds a tick,
        /// and moving the ticks means rebuilding them.
        /// </summary>
        public Point Second { get; set; }

        public Brush Stroke
        {
            get { return _stroke; }
            set 
            {
                _stroke = value;
                propertyChanged(this, new PropertyChangedEventArgs("Stroke"));
            }
        }

        /// <summary>
        /// Minor ticks are given half of Scale's thickness by integer division, so this can be 0.
        /// </summary>
        public int StrokeThickness
        {
            get { return _strokeThickness; }
            set 
            {
                _strokeThickness = value;
                propertyChanged(this, new PropertyChangedEventArgs("StrokeThickness"));
            }
        }

        /// <summary>
        /// The same lock-free compare-and-swap loop as the other scale classes, so concurrent
        /// subscribe and unsubscribe calls lose no handler.
        /// </summary>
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

/*
 * Holds one dial label: its text, the top-left point where it is drawn and its brush.
 * Scale.UpdateLabels creates these, each setter raises PropertyChanged with its property name even
 * when the value is unchanged, and subscription uses the same lock-free swap as the other scale
 * classes.
 */
namespace System.Windows.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.ComponentModel;

    internal class ScaleLabel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starting with a no-op delegate lets the setters raise the event without a null check.
        /// </summary>
        PropertyChangedEventHandler propertyChanged =
        delegate(object sender, PropertyChangedEventArgs p)
        {
        };

        Point _location = new Point(0.0, 0.0);
        string _text = string.Empty;
        Brush _stroke;

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                propertyChanged(this, new PropertyChangedEventArgs("Text"));
            }
        }

        /// <summary>
        /// Scale.UpdateLabels stores the top-left corner here, already offset so that the text is
        /// centered on its point on the dial.
        /// </summary>
        public Point Location
        {
            get { return _location; }
            set
            {
                _location = value;
                propertyChanged(this, new PropertyChangedEventArgs("Location"));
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

        /// <summary>
        /// Each add or remove builds a new delegate and swaps it in with CompareExchange, retrying
        /// if another thread changed the field in between.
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

namespace System.Windows.Controls
{
    using System;
    using System.Windows;
    using System.ComponentModel;
    using System.Windows.Media;

    /// <summary>
    /// One colored arc segment of the gauge. Views bind to Commands, an arc path string of the form
    /// "M start A size 0 large 1 end", and to Stroke and Thickness.
    /// </summary>
    internal class Range : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as an empty delegate, so the setters can raise the event without a null check.
        /// </summary>
        PropertyChangedEventHandler propertyChanged = delegate { };

        int _thickness;

        // M {start} A {radius} 0 {large} 1 {end}
        Point _start;
        Point _end;
        Size _size;
        bool _isLargeArc;

        // Properties
        Brush _brush = new SolidColorBrush(Colors.Black);
        string _commands = string.Empty;

        public Range(RangeDefinition definition, Point center, 
                     double startAngle, double sweepAngle,
                     int radius, Size size)
        {
            // Start/end angle of the path relative the the limits
            double begin = startAngle - (sweepAngle * definition.Min);
            // Min and Max are scaled by the sweep, so 0..1 covers the whole arc. Angles decrease
            // toward the end: with startAngle 225, sweep 270, Min 0 and Max 0.5, the arc runs from
            // 225 to 90 degrees.
            double end = startAngle - (sweepAngle * definition.Max);

            // Calculate the points
            Start = GetCoordinate(center, radius, begin);
            End = GetCoordinate(center, radius, end);

            // Set the size as needed by the command line "M _begin A _radius..."
            Size = size;

            // Set the brush
            Stroke = definition.Stroke;

            // Set the border thickness
            Thickness = definition.Thickness;

            // Determines if the arc should be constructed using the one 
            // of the two possible approaches (switch the direction of the arc)
            _isLargeArc = Math.Abs(end - begin) >= 180;
        }

        public string Commands
        {
            // Rebuilt on every read from Start, Size, the large-arc flag and End, so it always
            // reflects the current points. The sweep flag is always 1. The numbers are written in
            // the invariant culture, which the geometry parser reads.
            get 
            {
                _commands = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "M {0} A {1} 0 {2} 1 {3}",
                    Start,
                    Size,
                    _isLargeArc ? "1" : "0",
                    End
                );
                return _commands;
            }
            set
            {
                _commands = value;
                propertyChanged(this, new PropertyChangedEventArgs("Commands"));
            }
        }
        public Brush Stroke
        {
            get { return _brush; }
            set
            {
                _brush = value;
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

        public Point Start
        {
            get { return _start; }
            set
            {
                _start = value;
                // Start, End and Size report "Commands" rather than their own names, because views
                // bind to the path string built from them.
                propertyChanged(this, new PropertyChangedEventArgs("Commands"));
            }
        }

        public Point End
        {
            get { return _end; }
            set
            {
                _end = value;
                propertyChanged(this, new PropertyChangedEventArgs("Commands"));
            }
        }

        public Size Size
        {
            get { return _size; }
            set
            {
                _size = value;
                propertyChanged(this, new PropertyChangedEventArgs("Commands"));
            }
        }

        public int Min { get; set; }
        public int Max { get; set; }

        /// <summary>
        /// Adds or removes the handler with a compare-and-swap loop. If another thread replaced the
        /// delegate between the read and the swap, the loop retries with the newer delegate.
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

        /// <summary>
        /// Angle is in degrees, with 0 pointing right. Y is subtracted because screen Y grows
        /// downward, so positive angles turn counterclockwise. Center (100,100), radius 50, angle
        /// 90 gives (100,50).
        /// </summary>
        static Point GetCoordinate(Point center, int radius, double angle)
        {
            double rad = (Math.PI * angle) / 180d;

            return new Point(
                center.X + radius * (float)Math.Cos(rad),
                center.Y - radius * (float)Math.Sin(rad)
            );
        }
    }
}

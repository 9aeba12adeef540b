/*
 * Keeps the settings of a circular dial scale as dependency properties and turns a center point, a
 * start angle, a sweep in degrees and a value range into tick segments, label positions and arc
 * end points. Changes to most settings are forwarded to PropertyChanged listeners under the
 * property's name. Refresh computes the arc's Begin, End and Size. UpdateLabels rebuilds Labels
 * and then calls UpdateTicks, which rebuilds Ticks. Both map a value offset linearly onto the
 * sweep. Callbacks tie some settings together: a new MajorTick can lower MinorTick, and a new
 * Stroke or StrokeThickness is copied into the ticks that already exist.
 */
namespace System.Windows.Controls
{
    using System;
    using System.Windows;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    using System.Windows.Media;

    public class Scale : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// The handler starts as a no-op delegate, so every raise site calls it directly with no
        /// null check.
        /// </summary>
        PropertyChangedEventHandler propertyChanged = delegate { };

        /// <summary>
        /// Each property registered with a callback reports its changes through PropertyChanged
        /// under its registered name, which equals the wrapper property's name. MajorTickSize and
        /// MajorTicks have no callback and raise nothing.
        /// </summary>
        static readonly DependencyProperty TypefaceProperty =
            DependencyProperty.Register("Typeface", typeof(string), typeof(Scale),
                            new PropertyMetadata(OnTypefaceChanged));

        static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(int), typeof(Scale),
                            new PropertyMetadata(OnFontSizeChanged));

        /// <summary>
        /// Besides notifying, a new Radius also resets Size to a square of Radius by Radius (see
        /// OnRadiusChanged).
        /// </summary>
        public static DependencyProperty RadiusProperty =
            DependencyProperty.Register("Radius", typeof(int), typeof(Scale),
                            new PropertyMetadata(OnRadiusChanged));

        public static DependencyProperty TextRadiusProperty =
            DependencyProperty.Register("TextRadius", typeof(int), typeof(Scale),
                            new PropertyMetadata(OnTextRadiusChanged));

        /// <summary>
        /// A new MajorTickSize takes effect only on ticks built by the next UpdateTicks call.
        /// </summary>
        static readonly DependencyProperty MajorTickSizeProperty =
            DependencyProperty.Register("MajorTickSize", typeof(int), typeof(Scale));

        static readonly DependencyProperty MinorTickProperty =
            DependencyProperty.Register("MinorTick", typeof(int), typeof(Scale),
                            new PropertyMetadata(OnMinorTickChanged));

        static readonly DependencyProperty MajorTickProperty =
            DependencyProperty.Register("MajorTick", typeof(int), typeof(Scale),
                            new PropertyMetadata(OnMajorTickChanged));

        static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(int), typeof(Scale),
                            new PropertyMetadata(OnStrokeThicknessChanged));

        static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(Scale), 
                            new PropertyMetadata(OnStrokeChanged));

        static readonly DependencyProperty LabelsProperty =
            DependencyProperty.Register("Labels", typeof(ObservableCollection<ScaleLabel>), typeof(Scale),
                            new PropertyMetadata(OnLabelsChanged));

        /// <summary>
        /// Backs the Ticks property, which holds the minor ticks as well as the major ones.
        /// </summary>
        static readonly DependencyProperty MajorTicksProperty =
            DependencyProperty.Register("MajorTicks", typeof(ObservableCollection<ScaleTick>), typeof(Scale));

        /// <summary>
        /// Ticks must exist before Stroke is assigned, because OnStrokeChanged loops over Ticks.
        /// StrokeThickness, Radius and TextRadius keep their default of 0 until a caller sets them.
        /// </summary>
        public Scale()
        {
            MajorTickSize = 10;
            // This runs OnMajorTickChanged while MinorTick is still 0, so the clamp leaves it at
            // 0, and the next line then sets 2.
            MajorTick = 10;
            MinorTick = 2;
            Labels = new ObservableCollection<ScaleLabel>();
            Ticks = new ObservableCollection<ScaleTick>();
            Typeface = "Verdana";
            FontSize = 10;
            Stroke = new SolidColorBrush(Colors.Black);
        }

        Size _size;
        /// <summary>
        /// Raises PropertyChanged only when the value actually differs. Radius changes and Refresh
        /// both set it to Radius by Radius.
        /// </summary>
        public Size Size
        {
            get { return _size; }
            set
            {
                if (_size != value)
                {
                    _size = value;
                    propertyChanged(this, new PropertyChangedEventArgs("Size"));
                }
            }
        }

        public string Typeface
        {
            get {
                return (string)GetValue(TypefaceProperty); 
            }
            set {
                SetValue(TypefaceProperty, value); 
            }
        }

        public int FontSize
        {
            get { 
                return (int)GetValue(FontSizeProperty); 
            }
            set {
                SetValue(FontSizeProperty, value); 
            }
        }

        public int Radius
        {
            get {
                return (int)GetValue(RadiusProperty);
            }
            set {
                SetValue(RadiusProperty, value);
            }
        }

        public int TextRadius
        {
            get {
                return (int)GetValue(TextRadiusProperty);
            }
            set {
                SetValue(TextRadiusProperty, value);
            }
        }

        public int MajorTickSize
        {
            get {
                return (int)GetValue(MajorTickSizeProperty);
            }
            set {
                SetValue(MajorTickSizeProperty, value);
            }
        }

        public int MinorTick
        {
            get {
                return (int)GetValue(MinorTickProperty);
            }
            set {
                SetValue(MinorTickProperty, value);
            }
        }

        public int MajorTick
        {
            get {
                return (int)GetValue(MajorTickProperty);
            }
            set {
                SetValue(MajorTickProperty, value);
            }
        }

        public int StrokeThickness
        {
            get {
                return (int)GetValue(StrokeThicknessProperty);
            }
            set {
                SetValue(StrokeThicknessProperty, value);
            }
        }

        public Brush Stroke
        {
            get {
                return (Brush)GetValue(StrokeProperty);
            }
            set {
                SetValue(StrokeProperty, value);
            }
        }

        Point _begin;
        /// <summary>
        /// The point at startAngle on Radius, set by Refresh. It notifies only on a real change.
        /// </summary>
        internal Point Begin
        {
            get { return _begin; }
            set
            {
                if (_begin != value)
                {
                    _begin = value;
                    propertyChanged(this, new PropertyChangedEventArgs("Begin"));
                }
            }
        }

        Point _end;
        /// <summary>
        /// The point at startAngle - sweep on Radius, set by Refresh.
        /// </summary>
        internal Point End
        {
            get { return _end; }
            set
            {
                if (_end != value)
                {
                    _end = value;
                    propertyChanged(this, new PropertyChangedEventArgs("End"));
                }
            }
        }
        
        internal ObservableCollection<ScaleLabel> Labels
        {
            get {
                return (ObservableCollection<ScaleLabel>)GetValue(LabelsProperty);
            }
            set {
                SetValue(LabelsProperty, value);
            }
        }

        internal ObservableCollection<ScaleTick> Ticks
        {
            get {
                return (ObservableCollection<ScaleTick>)GetValue(MajorTicksProperty);
            }
            set {
                SetValue(MajorTicksProperty, value);
            }
        }

        /// <summary>
        /// Lock-free subscribe and unsubscribe: each pass builds a new combined delegate and swaps
        /// it in only if the field still holds the value it was built from. Otherwise it retries
        /// with the newer value, so concurrent calls lose no handler.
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

        private static void OnTypefaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Scale.OnPropertyChanged(d, e);
        }

        private static void OnFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Scale.OnPropertyChanged(d, e);
        }

        private static void OnRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Scale scale = (Scale)d;
            // A Radius of 40 gives a Size of 40 by 40.
            scale.Size = new Size((int)e.NewValue, (int)e.NewValue);
            Scale.OnPropertyChanged(d, e);
        }

        /// <summary>
        /// Shared by the callbacks. It raises PropertyChanged using the dependency property's
        /// registered name.
        /// </summary>
        static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Scale scale = (Scale)d;
            scale.propertyChanged(scale, new PropertyChangedEventArgs(e.Property.Name));
        }

        private static void OnTextRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Scale.OnPropertyChanged(d, e);
        }
        private static void OnMinorTickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Scale.OnPropertyChanged(d, e);
        }
        private static void OnMajorTickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Scale scale = (Scale)d;
            // Keeps MinorTick from exceeding MajorTick. For example, MajorTick 5 with MinorTick 8
            // lowers MinorTick to 5. That write runs OnMinorTickChanged first, so listeners hear
            // about MinorTick before MajorTick.
            scale.MinorTick = Math.Min(scale.MinorTick, scale.MajorTick);
            Scale.OnPropertyChanged(d, e);
        }
        private static void OnStrokeThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Scale scale = (Scale)d;
            // Copies the new thickness into every existing tick. Each tick raises its own event,
            // while Scale itself raises none for this property.
            foreach (ScaleTick s in scale.Ticks)
            {
                s.StrokeThickness = (int)e.NewValue;
            }
        }
        private static void OnStrokeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Scale scale = (Scale)d;
            foreach (ScaleTick s in scale.Ticks)
            {
                s.Stroke = (Brush)e.NewValue;
            }
        }

        private static void OnLabelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The angle is in degrees, counterclockwise from the positive X axis. Y is subtracted
        /// because screen Y grows downward. With center (100,100) and radius 50, angle 0 gives
        /// (150,100) and angle 90 gives (100,50).
        /// </summary>
        static Point GetCoordinate(Point center, int radius, double angle)
        {
            double rad = (Math.PI * angle) / 180d;

            return new Point(
                center.X + radius * (float)Math.Cos(rad),
                center.Y - radius * (float)Math.Sin(rad)
            );
        }

        /// <summary>
        /// Updates the tick points.
        /// </summary>
        public void UpdateTicks(Point center, int startAngle, int sweep, 
                                        int min, int max)
        {
            // These guards return before Ticks.Clear, so a call with a zero sweep, a zero max or
            // min above max leaves the previous ticks in place.
            if (sweep == 0)
                return;

            if (max == 0)
                return;

            if (min > max)
                return;

            // Writing MajorTick runs OnMajorTickChanged, which may also lower MinorTick and raises
            // notifications. Only a positive max caps the step: a negative one would make both
            // steps negative, and the loops below would never end.
            if (max > 0 && MajorTick > max)
                MajorTick = max;

            // Major and minor ticks share this one collection, major ticks first.
            Ticks.Clear();

            // Generate the major ticks coordinates
            for (int offset = MajorTick; offset < max - min; offset += MajorTick)
            {
                // Calculate the current angle
                double angle = startAngle - (sweep * ((double)offset / (max - min)));

                // Offsets run from MajorTick up to, but not including, max - min, so no tick sits
                // at either end of the arc. With startAngle 225, sweep 270, min 0, max 100 and
                // MajorTick 10, offsets 10 to 90 give nine ticks, the first at 225 - 270 × 0.1 =
                // 198 degrees.
                ScaleTick tick = new ScaleTick()
                {
                    First = GetCoordinate(center, Radius, angle),
                    Second = GetCoordinate(center, Radius - MajorTickSize, angle),
                    Stroke = Stroke,
                    StrokeThickness = StrokeThickness
                };

                Ticks.Add(tick);
            }

            // Generate the minor ticks coordinates
            for (int offset = MinorTick; offset < max - min; offset += MinorTick)
            {
                // Calculate the current angle
                double angle = startAngle - (sweep * ((double)offset / (max - min)));

                // Minor ticks reach only half of MajorTickSize inward and use half the thickness,
                // both by integer division, so a thickness of 1 becomes 0. With MinorTick 2 on the
                // range above, offsets 2 to 98 give 49 ticks, and those at multiples of 10 fall on
                // the same angles as the major ticks.
                ScaleTick tick = new ScaleTick()
                {
                    First = GetCoordinate(center, Radius, angle),
                    Second = GetCoordinate(center, Radius - (MajorTickSize / 2), angle),
                    Stroke = Stroke,
                    StrokeThickness = StrokeThickness / 2
                };

                Ticks.Add(tick);
            }
        }

        /// <summary>
        /// Fills out the labels according.
        /// </summary>
        public void UpdateLabels(Point center, int startAngle, int sweep,
                                        int min, int max)
        {
            // The same guards as UpdateTicks. They return before Labels.Clear, keeping the old
            // labels.
            if (sweep == 0)
                return;

            if (max == 0)
                return;

            if (min > max)
                return;

            // The same cap as in UpdateTicks, so labels and ticks are spaced by the same
            // MajorTick.
            if (max > 0 && MajorTick > max)
                MajorTick = max;

            // Uses the same offsets as the major ticks. The label text is min + offset, the value
            // that the tick stands for.
            Labels.Clear();

            // The FormattedText in this loop serves only to measure the rendered size of the label
            // string, using the current Typeface and FontSize.
            for (int offset = MajorTick; offset < max - min; offset += MajorTick)
            {
                // Calculate the location of the label.
                // We'll center it through the length of the tick mark.
                int radius = TextRadius;

                // Generate the location to draw the label.
                FormattedText text = new FormattedText(
                    (min + offset).ToString(),
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(Typeface),
                    FontSize,
                    Stroke
                );

                // This is the same angle formula the major ticks use, so each label lines up with
                // its tick, but it is placed at TextRadius instead of Radius.
                double angle = startAngle - (sweep * ((double)offset / (max - min)));
                Point point = GetCoordinate(center, radius, angle);
                // Shifting by half the width and half the height turns the point into the top-left
                // corner of a box centered on it. A label 20 wide and 12 high at (150,100) gets
                // Location (140,94).
                point.X -= text.WidthIncludingTrailingWhitespace / 2;
                point.Y -= text.Height / 2;

                // Create the scale label
                ScaleLabel label = new ScaleLabel()
                {
                    Location = point,
                    Text = (min + offset).ToString(),
                    Stroke = Stroke
                };

                Labels.Add(label);
            }

            // Because this runs last, one UpdateLabels call rebuilds both Labels and Ticks.
            UpdateTicks(center, startAngle, sweep, min, max);
        }

        public void Refresh(Point center, int startAngle, int sweep,
                                        int min, int max)
        {
            // min and max are not used here; only the arc's end points and size are computed. A
            // positive sweep lowers the angle, which runs clockwise on screen: startAngle 225 with
            // sweep 270 ends at -45.
            Size = new Size(Radius, Radius);
            Begin = Scale.GetCoordinate(center, Radius, startAngle);
            End = Scale.GetCoordinate(center, Radius, startAngle - sweep);
        }
    }
}

/*
 * Renders a dial gauge as a WPF user control: dependency properties hold the value range, dial
 * geometry and brushes, and their change callbacks compute the points, arc path text and range
 * shapes that the XAML binds to. Changes to Center, Radius, StartAngle, Sweep, BezelThickness and
 * NeedleBaseRadius all go through UpdateArcPoints, which recomputes the inner arc, calls
 * UpdateScale for the outer points and labels, then moves the needle and rebuilds the ranges.
 * Value, MinValue and MaxValue are coerced against one another to keep them in order, and each
 * change moves the needle. Angles are degrees counterclockwise from the positive x axis, and the
 * dial runs clockwise from StartAngle by Sweep. Changes inside the Scale object or any
 * RangeDefinition come back through PropertyChanged handlers and rerun the same recomputation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;

namespace System.Windows.Controls
{
    ///<summary>
    /// Enum: StylePresets
    ///</summary>
    public enum StylePresets
    {
        MacOsx,
        
        Firefox,
        
        Ie7,
        
        Custom
    }

    ///<summary>
    /// Interaction logic for AnalogGauge.xaml
    ///</summary>
    public partial class AnalogGauge : UserControl
    {
        #region Private dependency properties

        /// <summary>
        /// Tip of the needle, recomputed by UpdateNeedleEnd from Value, the range bounds and
        /// NeedleRadius.
        /// </summary>
        private static readonly DependencyProperty NeedleEndPointProperty = DependencyProperty.Register(
            "NeedleEndPoint", typeof(Point), typeof(AnalogGauge), null);

        /// <summary>
        /// Path markup text for the scale background arc, reformatted by UpdateArcPoints on every
        /// geometry rebuild.
        /// </summary>
        private static readonly DependencyProperty ScaleDataProperty = DependencyProperty.Register(
            "ScaleData", typeof(string), typeof(AnalogGauge),
            null);

        /// <summary>
        /// Start of the inner arc, on the circle of radius Radius/2 at StartAngle; ScaleEnd is the
        /// matching point at StartAngle - Sweep.
        /// </summary>
        private static readonly DependencyProperty ScaleBeginProperty = DependencyProperty.Register(
            "ScaleBegin", typeof(Point), typeof(AnalogGauge),
            null);
        
        /// <summary>
        /// Start of the outer scale arc, on the circle of radius Scale.Radius rather than Radius/2;
        /// set by the constructor and by UpdateScale.
        /// </summary>
        private static readonly DependencyProperty ScaleBeginOuterProperty = DependencyProperty.Register(
            "ScaleBeginOuter", typeof(Point), typeof(AnalogGauge),
            null);

        private static readonly DependencyProperty ScaleEndProperty = DependencyProperty.Register(
            "ScaleEnd", typeof(Point), typeof(AnalogGauge), null);
        
         private static readonly DependencyProperty ScaleEndOuterProperty = DependencyProperty.Register(
            "ScaleEndOuter", typeof(Point), typeof(AnalogGauge), null);

        /// <summary>
        /// Radius minus twice BezelThickness; with Radius 150 and BezelThickness 3 it is 144.
        /// </summary>
        private static readonly DependencyProperty ScaleBackgroundThicknessProperty = DependencyProperty.Register(
            "ScaleBackgroundThickness", typeof(int), typeof(AnalogGauge), null);

        /// <summary>
        /// The width,height pair written into ScaleData as the arc radii; both halves are Radius/2.
        /// </summary>
        private static readonly DependencyProperty ScaleBackgroundSizeProperty = DependencyProperty.Register(
            "ScaleSize", typeof (Size), typeof (AnalogGauge), null);

        /// <summary>
        /// Replacing the Scale moves the PropertyChanged subscription from the old object to the
        /// new one and recomputes the outer points and labels.
        /// </summary>
        private static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
            "Scale", typeof (Scale), typeof (AnalogGauge),
            new PropertyMetadata(OnScaleChanged));

        /// <summary>
        /// Range shapes built from RangeDefinitions; UpdateRanges replaces the whole collection
        /// rather than editing it in place.
        /// </summary>
        private static readonly DependencyProperty RangesProperty = DependencyProperty.Register(
            "Ranges", typeof(ObservableCollection<Range>), typeof(AnalogGauge), null);

        #endregion

        #region Dependency properties

        /// <summary>
        /// Defaults to 50 and is coerced into MinValue..MaxValue, so setting 150 while MaxValue is
        /// 100 stores 100.
        /// </summary>
        private static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof (int), typeof (AnalogGauge),
            new PropertyMetadata(50, OnValueChanged, OnCoerceValue));

        /// <summary>
        /// Defaults to 100 and is coerced to be no smaller than MinValue.
        /// </summary>
        private static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue", typeof (int), typeof (AnalogGauge),
            new PropertyMetadata(100, OnMaxValueChanged, OnCoerceMaxValue));

        /// <summary>
        /// Defaults to 0 and is coerced to be no larger than MaxValue.
        /// </summary>
        private static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue", typeof (int), typeof (AnalogGauge),
            new PropertyMetadata(0, OnMinValueChanged, OnCoerceMinValue));

        private static readonly DependencyProperty ScaleBackgroundProperty = DependencyProperty.Register(
            "ScaleBackground", typeof (Brush), typeof (AnalogGauge), null);

        /// <summary>
        /// Changes rebuild the arc because they alter ScaleBackgroundThickness.
        /// </summary>
        private static readonly DependencyProperty BezelThicknessProperty = DependencyProperty.Register(
            "BezelThickness", typeof (int), typeof (AnalogGauge),
            new PropertyMetadata(BezelThicknessChangedCallback));

        private static readonly DependencyProperty BaseBackgroundProperty = DependencyProperty.Register(
            "BaseBackground", typeof (Brush), typeof (AnalogGauge),
            null);

        private static readonly DependencyProperty BezelBackgroundProperty = DependencyProperty.Register(
            "BezelBackground", typeof (Brush), typeof (AnalogGauge),
            null);

        private static readonly DependencyProperty BezelCornerRadiusProperty = DependencyProperty.Register(
            "BezelCornerRadius", typeof (int), typeof (AnalogGauge),
            new PropertyMetadata(OnBezelCornerRadiusChanged));

        private static readonly DependencyProperty CenterProperty = DependencyProperty.Register(
            "Center", typeof (Point), typeof (AnalogGauge),
            new PropertyMetadata(CenterChangedCallback));

        private static readonly DependencyProperty RadiusProperty = DependencyProperty.Register(
            "Radius", typeof (int), typeof (AnalogGauge),
            new PropertyMetadata(RadiusChangedCallback));

        /// <summary>
        /// Angle in degrees at which the dial starts; the default of 225 lies to the lower left of
        /// Center.
        /// </summary>
        private static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register(
            "StartAngle", typeof (int), typeof (AnalogGauge),
            new PropertyMetadata(StartAngleChangedCallback));

        /// <summary>
        /// Degrees the dial covers clockwise from StartAngle; besides rebuilding the arc, its
        /// callback derives IsLargeArc.
        /// </summary>
        private static readonly DependencyProperty SweepProperty = DependencyProperty.Register(
            "Sweep", typeof (int), typeof (AnalogGauge),
            new PropertyMetadata(SweepChangedCallback));

        /// <summary>
        /// An int rather than a bool because it is written straight into the arc markup as the 0 or
        /// 1 large-arc flag.
        /// </summary>
        private static readonly DependencyProperty IsLargeArcProperty = DependencyProperty.Register(
            "IsLargeArc", typeof (int), typeof (AnalogGauge),
            new PropertyMetadata(OnIsLargeArcChanged));

        private static readonly DependencyProperty NeedleBrushProperty = DependencyProperty.Register(
            "NeedleBrush", typeof (Brush), typeof (AnalogGauge),
            new PropertyMetadata(new SolidColorBrush(Colors.Firebrick)));

        /// <summary>
        /// Has no callback, so changing it affects only what binds to it, not any computed point.
        /// </summary>
        private static readonly DependencyProperty NeedleThicknessProperty = DependencyProperty.Register(
            "NeedleThickness", typeof (int), typeof (AnalogGauge),
            new PropertyMetadata(5));

        /// <summary>
        /// Distance from Center to the needle tip; it defaults to 100, and a change recomputes only
        /// NeedleEndPoint.
        /// </summary>
        private static readonly DependencyProperty NeedleRadiusProperty = DependencyProperty.Register(
            "NeedleRadius", typeof (int), typeof (AnalogGauge),
            new PropertyMetadata(100, OnNeedleRadiusChanged));

        private static readonly DependencyProperty CaptionsProperty = DependencyProperty.Register(
            "Captions", typeof (ObservableCollection<Caption>), typeof (AnalogGauge),
            null);

        private static readonly DependencyProperty RangeDefinitionsProperty = DependencyProperty.Register(
            "RangeDefinitions", typeof (ObservableCollection<RangeDefinition>), typeof (AnalogGauge),
            new PropertyMetadata(OnRangeDefinitionsChanged));

        private static readonly DependencyProperty NeedleBaseProperty = DependencyProperty.Register(
            "NeedleBase", typeof (Brush), typeof (AnalogGauge), null);

        /// <summary>
        /// A change runs the full UpdateArcPoints rebuild.
        /// </summary>
        private static readonly DependencyProperty NeedleBaseRadiusProperty = DependencyProperty.Register(
            "NeedleBaseRadius", typeof (int), typeof (AnalogGauge),
            new FrameworkPropertyMetadata(30, OnNeedleBaseRadiusPropertyChanged));

        #endregion
        /// <summary>
        /// Order matters here: Scale is assigned first because the geometry setters that follow all
        /// reach UpdateScale, which reads Scale.Radius and calls Scale.UpdateLabels.
        /// </summary>
        public AnalogGauge()
        {
            InitializeComponent();
            // Setting the content's DataContext to this lets the XAML bind to the gauge's own
            // properties, including the private layout ones, while the gauge keeps the DataContext
            // it inherits, so that bindings set on it resolve against the consumer's data.
            ((FrameworkElement) Content).DataContext = this;

            // Assigning Scale fires OnScaleChanged, which subscribes to it and computes the outer
            // points from the Center that is still at its default.
            Scale = new Scale()
            {
                Stroke = new SolidColorBrush(Colors.Black),
                StrokeThickness = 2
            };
            Scale.PropertyChanged += ScalePropertyChanged;
            // The cast applies before the division, so this is integer division: a Width of 300
            // gives 150, minus 3 gives 147.
            Scale.Radius = (int) Width/2 - 3;

            BaseBackground = new SolidColorBrush(Colors.Black);
            // From here each geometry setter runs UpdateArcPoints; UpdateRanges does nothing while
            // Ranges is null, so RangeDefinitions need not exist yet.
            BezelThickness = 3;
            Radius = (int) Width/2;
            Center = new Point(Width/2, Height/2);
            StartAngle = 225;
            // Sweep 270 is over 180, so its callback sets IsLargeArc to 1.
            Sweep = 270;
            BezelBackground = new SolidColorBrush(Colors.DarkGray);
            BezelCornerRadius = Radius;
            NeedleBaseRadius = 30;
            NeedleBase = new SolidColorBrush(Colors.DarkGray);
            ScaleBackground = new SolidColorBrush(Colors.AntiqueWhite);
            Captions = new ObservableCollection<Caption>();
            Captions.CollectionChanged += CaptionsCollectionChanged;

            // Subscribing right after assignment makes every definition added later get its
            // PropertyChanged handler.
            RangeDefinitions = new ObservableCollection<RangeDefinition>();
            RangeDefinitions.CollectionChanged += RangeDefinitionsCollectionChanged;

            // Ranges has no change callback, so assigning it builds no shapes; they appear on the
            // next UpdateArcPoints, such as the one triggered on Loaded.
            Ranges = new ObservableCollection<Range>();
            ScaleBeginOuter = GetCoordinate(Center, Scale.Radius, StartAngle);
            ScaleEndOuter = GetCoordinate(Center, Scale.Radius, (StartAngle - Sweep));
        }

        #region Public properties

        public int Value
        {
            get { return (int) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int MaxValue
        {
            get { return (int) GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public int MinValue
        {
            get { return (int) GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public Brush ScaleBackground
        {
            get { return (Brush)GetValue(ScaleBackgroundProperty); }
            set { SetValue(ScaleBackgroundProperty, value); }
          
        }

        public int BezelThickness
        {
            get { return (int) GetValue(BezelThicknessProperty); }
            set { SetValue(BezelThicknessProperty, value); }
        }

        public Brush BaseBackground
        {
            get { return (Brush) GetValue(BaseBackgroundProperty); }
            set { SetValue(BaseBackgroundProperty, value); }
        }

        public Brush BezelBackground
        {
            get { return (Brush) GetValue(BezelBackgroundProperty); }
            set { SetValue(BezelBackgroundProperty, value); }
        }

        public int BezelCornerRadius
        {
            get { return (int) GetValue(BezelCornerRadiusProperty); }
            set { SetValue(BezelCornerRadiusProperty, value); }
        }

        public Point Center
        {
            get { return (Point) GetValue(CenterProperty); }
            set { SetValue(CenterProperty, value); }
        }

        public int StartAngle
        {
            get { return (int) GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        public int Sweep
        {
            get { return (int) GetValue(SweepProperty); }
            set { SetValue(SweepProperty, value); }
        }

        public Brush NeedleBrush
        {
            get { return (Brush) GetValue(NeedleBrushProperty); }
            set { SetValue(NeedleBrushProperty, value); }
        }

        public int NeedleThickness
        {
            get { return (int) GetValue(NeedleThicknessProperty); }
            set { SetValue(NeedleThicknessProperty, value); }
        }

        public int NeedleRadius
        {
            get { return (int) GetValue(NeedleRadiusProperty); }
            set { SetValue(NeedleRadiusProperty, value); }
        }

        public ObservableCollection<Caption> Captions
        {
            get { return (ObservableCollection<Caption>) GetValue(CaptionsProperty); }
            set { SetValue(CaptionsProperty, value); }
        }

        public ObservableCollection<RangeDefinition> RangeDefinitions
        {
            get { return (ObservableCollection<RangeDefinition>) GetValue(RangeDefinitionsProperty); }
            set { SetValue(RangeDefinitionsProperty, value); }
        }

        public Brush NeedleBase
        {
            get { return (Brush) GetValue(NeedleBaseProperty); }
            set { SetValue(NeedleBaseProperty, value); }
        }

        public int NeedleBaseRadius
        {
            get { return (int) GetValue(NeedleBaseRadiusProperty); }
            set { SetValue(NeedleBaseRadiusProperty, value); }
        }

        /// <summary>
        /// Public, but UpdateArcPoints overwrites it on every geometry rebuild, so a value set from
        /// outside lasts only until the next rebuild.
        /// </summary>
        public int ScaleBackgroundThickness
        {
            get { return (int) GetValue(ScaleBackgroundThicknessProperty); }
            set { SetValue(ScaleBackgroundThicknessProperty, value); }
        }

        public Scale Scale
        {
            get { return (Scale) GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        #endregion

        #region Private properties

        private Point NeedleEndPoint
        {
            get { return (Point) GetValue(NeedleEndPointProperty); }
            set { SetValue(NeedleEndPointProperty, value); }
        }

        private string ScaleData
        {
            get { return (string) GetValue(ScaleDataProperty); }
            set { SetValue(ScaleDataProperty, value); }
        }

        private Point ScaleEnd
        {
            get { return (Point) GetValue(ScaleEndProperty); }
            set { SetValue(ScaleEndProperty, value); }
        }

        private Point ScaleEndOuter
        {
            get { return (Point) GetValue(ScaleEndOuterProperty); }
            set { SetValue(ScaleEndOuterProperty, value); }
        }

        private Size ScaleBackgroundSize
        {
            get { return (Size) GetValue(ScaleBackgroundSizeProperty); }
            set { SetValue(ScaleBackgroundSizeProperty, value); }
        }

        private ObservableCollection<Range> Ranges
        {
            get { return (ObservableCollection<Range>) GetValue(RangesProperty); }
            set { SetValue(RangesProperty, value); }
        }

        private Point ScaleBegin
        {
            get { return (Point) GetValue(ScaleBeginProperty); }
            set { SetValue(ScaleBeginProperty, value); }
        }

        private Point ScaleBeginOuter
        {
            get { return (Point) GetValue(ScaleBeginOuterProperty); }
            set { SetValue(ScaleBeginOuterProperty, value); }
        }

        private int IsLargeArc
        {
            get { return (int) GetValue(IsLargeArcProperty); }
            set { SetValue(IsLargeArcProperty, value); }
        }
        
        /// <summary>
        /// Half the control width in whole units, set from Width in the constructor and again on
        /// Loaded.
        /// </summary>
        private int Radius
        {
            get { return (int) GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        #endregion

        private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (AnalogGauge)d;
            var oldValue = e.OldValue as Scale;

            // Unsubscribing the old Scale stops its later property changes from rebuilding this
            // gauge.
            if (oldValue != null)
                oldValue.PropertyChanged -= ctrl.ScalePropertyChanged;

            var newValue = e.NewValue as Scale;
            newValue.PropertyChanged += ctrl.ScalePropertyChanged;

            // The new Scale may have a different Radius, so the outer endpoints and labels are
            // recomputed at once.
            UpdateScale(ctrl);
        }

        /// <summary>
        /// Places the outer scale endpoints on the circle of radius Scale.Radius and hands the dial
        /// angles and value range to the Scale to lay out its labels; reached from UpdateArcPoints,
        /// OnScaleChanged and each Scale property change.
        /// </summary>
        private static void UpdateScale(AnalogGauge gauge)
        {
            gauge.ScaleBeginOuter = GetCoordinate(gauge.Center, gauge.Scale.Radius, gauge.StartAngle);
            gauge.ScaleEndOuter = GetCoordinate(gauge.Center, gauge.Scale.Radius, (gauge.StartAngle - gauge.Sweep));
            gauge.Scale.UpdateLabels(gauge.Center, gauge.StartAngle, gauge.Sweep, gauge.MinValue, gauge.MaxValue);
        }

        #region Private value coercers

        /// <summary>
        /// Clamps Value into the current bounds: with MinValue 0 and MaxValue 100, -5 becomes 0 and
        /// 120 becomes 100.
        /// </summary>
        private static object OnCoerceValue(DependencyObject d, object value)
        {
            var gauge = (AnalogGauge) d;
            int coerced = (int) value;

            if (coerced > gauge.MaxValue)
                coerced = gauge.MaxValue;

            if (coerced < gauge.MinValue)
                coerced = gauge.MinValue;

            return coerced;
        }

        private static void OnMaxValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (AnalogGauge) d;
            // Re-coerces MinValue against the new maximum so the pair stays ordered, and Value
            // against the new bounds, so that it is clamped again from the value that was set.
            gauge.CoerceValue(MinValueProperty);
            gauge.CoerceValue(ValueProperty);
            // The needle and labels move because the same Value maps to a new angle once the
            // bounds change: Value 50 with MaxValue raised from 100 to 200 covers 67.5 degrees,
            // truncated to 67, so the needle goes from 90 to 158.
            UpdateNeedleEnd(gauge);
            gauge.Scale.UpdateLabels(gauge.Center, gauge.StartAngle, gauge.Sweep, gauge.MinValue, gauge.MaxValue);
        }

        /// <summary>
        /// Raises a MaxValue that falls below MinValue up to MinValue; with MinValue 10, a request
        /// for 5 stores 10.
        /// </summary>
        private static object OnCoerceMaxValue(DependencyObject d, object value)
        {
            var gauge = (AnalogGauge) d;
            int coerced = (int) value;

            if (coerced < gauge.MinValue)
                coerced = gauge.MinValue;

            return coerced;
        }

        /// <summary>
        /// Mirrors OnMaxValueChanged: MaxValue is re-coerced against the new minimum, then Value,
        /// before the needle and labels are updated.
        /// </summary>
        private static void OnMinValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (AnalogGauge) d;
            gauge.CoerceValue(MaxValueProperty);
            gauge.CoerceValue(ValueProperty);
            UpdateNeedleEnd(gauge);
            gauge.Scale.UpdateLabels(gauge.Center, gauge.StartAngle, gauge.Sweep, gauge.MinValue, gauge.MaxValue);
        }

        /// <summary>
        /// Lowers a MinValue that exceeds MaxValue down to MaxValue; with MaxValue 100, a request
        /// for 120 stores 100.
        /// </summary>
        private static object OnCoerceMinValue(DependencyObject d, object value)
        {
            var gauge = (AnalogGauge) d;
            int coerced = (int) value;

            if (coerced > gauge.MaxValue)
                coerced = gauge.MaxValue;

            return coerced;
        }
        #endregion

        #region Private static functions

        private static void BezelThicknessChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (AnalogGauge) d;
            UpdateArcPoints(gauge);
        }

        private static void OnBezelCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Moving the center shifts every derived point, so the whole arc, scale, needle and ranges
        /// are rebuilt.
        /// </summary>
        private static void CenterChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (AnalogGauge) d;
            UpdateArcPoints(gauge);
        }

        private static void RadiusChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (AnalogGauge) d;
            UpdateArcPoints(gauge);
        }

        private static void StartAngleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (AnalogGauge) d;
            UpdateArcPoints(gauge);
        }

        private static void SweepChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (AnalogGauge) d;
            // Sweep 270 gives 1, while 180 or less gives 0, so an arc of exactly half a circle
            // uses the small-arc flag.
            gauge.IsLargeArc = gauge.Sweep > 180 ? 1 : 0;
            UpdateArcPoints(gauge);
        }

        private static void OnIsLargeArcChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnRangeDefinitionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnNeedleRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (AnalogGauge) d;
            UpdateNeedleEnd(gauge);
        }

        private static void OnNeedleBaseRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (AnalogGauge) d;
            UpdateArcPoints(gauge);
        }
        #endregion

        #region Private instance functions
        /// <summary>
        /// Converts degrees to radians and subtracts the sine because screen y grows downward,
        /// which makes positive angles turn counterclockwise on screen. With center (150,150),
        /// radius 100 and angle 225, cosine and sine are both about -0.707, giving about (79.3,
        /// 220.7); angle -45 gives about (220.7, 220.7). Cosine and sine are narrowed to float
        /// before scaling.
        /// </summary>
        private static Point GetCoordinate(Point center, int radius, double angle)
        {
            double angleInRad = Math.PI*angle/180;
            return new Point(
                center.X + radius*(float) Math.Cos(angleInRad),
                center.Y - radius*(float) Math.Sin(angleInRad));
        }

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            // Width and Height are only reliable once the control is loaded, so Center and Radius
            // are recomputed here. That triggers a full arc, scale, needle and range refresh
            // through CenterChangedCallback and RadiusChangedCallback.
            Center = new Point(Width/2, Height/2);
            // Center is set before Radius, so the rebuild from RadiusChangedCallback already uses
            // the new center. Each callback runs only when its new value differs from the current
            // one.
            Radius = (int) Width/2;
            InvalidateVisual();
        }

        /// <summary>
        /// Full geometry rebuild. ScaleBegin, ScaleEnd and ScaleBackgroundSize must be current
        /// before ScaleData is formatted, and the needle and ranges come last because they read the
        /// same center, angles and radius.
        /// </summary>
        private static void UpdateArcPoints(AnalogGauge gauge)
        {
            // Radius/2 is integer division: Radius 150 gives an inner radius of 75, so with the
            // default angles the arc runs from about (97, 203) to about (203, 203).
            gauge.ScaleBegin = GetCoordinate(gauge.Center, gauge.Radius/2, gauge.StartAngle);
            gauge.ScaleEnd = GetCoordinate(gauge.Center, gauge.Radius/2, (gauge.StartAngle - gauge.Sweep));

            gauge.ScaleBackgroundThickness = gauge.Radius - gauge.BezelThickness*2;
            UpdateScale(gauge);

            // Both radii are equal, so the arc is circular; with the defaults and Radius 150,
            // ScaleData comes out near "M 96.97,203.03 A 75,75 0 1 1 203.03,203.03".
            gauge.ScaleBackgroundSize = new Size(gauge.Radius/2, gauge.Radius/2);
            // Builds path markup text of the form "M x,y A w,h 0 large 1 x,y". IsLargeArc must
            // already be current, and it is set by SweepChangedCallback before this runs. The
            // final 1 selects the clockwise sweep direction, matching the decreasing angle from
            // start to end. The numbers are written in the invariant culture, which the geometry
            // parser reads whatever the current culture is.
            gauge.ScaleData = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                            "M {0} A {1} 0 {2} 1 {3}", gauge.ScaleBegin, gauge.ScaleBackgroundSize,
                                            gauge.IsLargeArc,
                                            gauge.ScaleEnd);

            // The needle tip and range shapes depend on Center, the angles and the radius, so they
            // are refreshed after every geometry change.
            UpdateNeedleEnd(gauge);
            UpdateRanges(gauge);
        }

        /// <summary>
        /// Maps Value linearly onto the dial: the covered fraction of the range times Sweep,
        /// truncated to whole degrees, is subtracted from StartAngle. With range 0..100, Value 50,
        /// StartAngle 225 and Sweep 270 that is 135 degrees, so the needle points at 90, straight
        /// up; Value 1 gives 2.7, truncated to 2.
        /// </summary>
        private static void UpdateNeedleEnd(AnalogGauge gauge)
        {
            double needleAngle = (gauge.StartAngle -
                                  (int) ((gauge.Value - gauge.MinValue)/((float) (gauge.MaxValue - gauge.MinValue))*gauge.Sweep));
            gauge.NeedleEndPoint = GetCoordinate(gauge.Center, gauge.NeedleRadius, needleAngle);
        }

        /// <summary>
        /// Rebuilds every range shape from scratch, one Range per RangeDefinition, each built from
        /// the current center, angles, Radius/2 and arc size. The old collection is emptied before
        /// the property is given a new one, so bindings on either the old collection or the
        /// property see the change.
        /// </summary>
        private static void UpdateRanges(AnalogGauge gauge)
        {
            // Ranges stays null until the constructor assigns it, which is what lets the early
            // geometry setters in the constructor skip this step.
            if (gauge.Ranges != null)
            {
                gauge.Ranges.Clear();
                List<Range> ranges = gauge.RangeDefinitions.ToList().ConvertAll(
                    def => new Range(def, gauge.Center, gauge.StartAngle, gauge.Sweep, gauge.Radius / 2, gauge.ScaleBackgroundSize));
                gauge.Ranges = new ObservableCollection<Range>(ranges);
            }
        }

                  
        /// <summary>
        /// Reacts to any property change raised by the Scale, whichever property it names, by
        /// recomputing the outer points and labels.
        /// </summary>
        private void ScalePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateScale(this);
        }

        private static void CaptionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        private void RangeDefinitionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // New items (Add, Replace, Move) get the handler and old items lose it. Reset gives no
            // old items, so the handlers of cleared definitions stay attached.
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    ((RangeDefinition)item).PropertyChanged += DefPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    ((RangeDefinition)item).PropertyChanged -= DefPropertyChanged;
                }
            }
            // The ranges are rebuilt after the handlers are updated so they reflect the
            // collection's new contents.
            UpdateRanges(this);
        }

        /// <summary>
        /// A property change on any subscribed definition rebuilds all the ranges, not just the one
        /// that changed.
        /// </summary>
        private void DefPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateRanges(this);
        }

        /// <summary>
        /// Re-runs the bound coercions and then moves the needle; the arc and labels do not read
        /// Value, so they are left as they are.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (AnalogGauge) d;
            gauge.CoerceValue(MaxValueProperty);
            gauge.CoerceValue(MinValueProperty);
            UpdateNeedleEnd(gauge);
        }

        #endregion
    }
}

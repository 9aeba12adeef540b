namespace System.Windows.Controls
{
    using System.Windows;

    /// <summary>
    /// A text that the user places on the gauge. Location is its top-left corner.
    /// </summary>
    public class Caption
    {
        public string Text { get; set; }
        public Point Location { get; set; }
    }
}

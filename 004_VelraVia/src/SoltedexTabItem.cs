/*
 * Tab item preset with the SoltedexTabItemStyle resource, white text and font size 14; if that
 * style is missing, Style is left null.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace VelraVia
{
    public class SoltedexTabItem : TabItem
    {
        public SoltedexTabItem()
        {
            Style = (System.Windows.Style)TryFindResource("SoltedexTabItemStyle");
            Foreground = new SolidColorBrush(Colors.White);
            FontSize = 14;
        }
    }
}

// Stand-in for the AvalonDock docking library (DockingManager and its themes), written from
// the callers in this tree. It docks only: documents sit as tabs in their pane and never float,
// so FloatingWindows is always empty. A theme is kept but does not change the look.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AvalonDock.Layout;

namespace AvalonDock
{
    public class DockingManager : ContentControl
    {
        public static readonly DependencyProperty LayoutProperty = DependencyProperty.Register("Layout", typeof(LayoutRoot),
            typeof(DockingManager), new PropertyMetadata(null, (d, e) => ((DockingManager)d).Content = e.NewValue));

        public LayoutRoot Layout
        {
            get { return (LayoutRoot)GetValue(LayoutProperty); }
            set { SetValue(LayoutProperty, value); }
        }

        public Themes.Theme Theme { get; set; }

        public IEnumerable<ILayoutControl> FloatingWindows
        {
            get { return new ILayoutControl[0]; }
        }
    }
}

namespace AvalonDock.Themes
{
    public abstract class Theme
    {
    }

    public class BlueTheme : Theme
    {
    }

    public class MetroTheme : Theme
    {
    }
}

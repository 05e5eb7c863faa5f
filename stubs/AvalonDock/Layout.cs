// Stand-in for the AvalonDock layout model (AvalonDock.Layout), written from the callers in
// this tree. A LayoutDocumentPane is a TabControl, each LayoutDocument one of its tabs; the ×
// on a tab raises Closing and removes the document unless a handler cancels. Documents never
// float, so LayoutDocumentFloatingWindow is never made and DockAsDocument does nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace AvalonDock.Layout
{
    public interface ILayoutElement
    {
    }

    public interface ILayoutControl
    {
        ILayoutElement Model { get; }
    }

    public class LayoutDocumentFloatingWindow : ILayoutElement
    {
        /// <summary>
        /// In this stub this is always empty, whereas AvalonDock's floating document window lists
        /// the document it holds.
        /// </summary>
        public IEnumerable<ILayoutElement> Children
        {
            get { return new ILayoutElement[0]; }
        }
    }

    public class LayoutRoot : ContentControl
    {
    }

    public class LayoutPanel : ContentControl
    {
    }

    public class LayoutDocumentPane : TabControl
    {
        private readonly ObservableCollection<LayoutDocument> children = new ObservableCollection<LayoutDocument>();

        public LayoutDocumentPane()
        {
            children.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    Items.Clear();
                }
                if (e.OldItems != null)
                {
                    foreach (object o in e.OldItems)
                    {
                        Items.Remove(o);
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (object o in e.NewItems)
                    {
                        Items.Add(o);
                    }
                }
            };
        }

        public ObservableCollection<LayoutDocument> Children
        {
            get { return children; }
        }
    }

    public class LayoutDocument : TabItem, ILayoutElement
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(LayoutDocument));

        public event System.EventHandler<CancelEventArgs> Closing;

        public LayoutDocument()
        {
            TextBlock title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = this });
            Button close = new Button
            {
                Content = "×", Padding = new Thickness(2, 0, 2, 0), Margin = new Thickness(6, 0, 0, 0),
                Background = Brushes.Transparent, BorderThickness = new Thickness(0), Focusable = false
            };
            close.Click += (s, e) => Close();
            StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(title);
            header.Children.Add(close);
            Header = header;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool IsActive
        {
            get { return IsSelected; }
            // Only true has an effect in this stub. In AvalonDock, setting false also makes the
            // document inactive.
            set
            {
                // A selected TabItem is its TabControl's selected tab.
                if (value)
                {
                    IsSelected = true;
                }
            }
        }

        /// <summary>
        /// This stub's body is empty. In AvalonDock, DockAsDocument moves the content into a
        /// document pane.
        /// </summary>
        public void DockAsDocument()
        {
        }

        private void Close()
        {
            LayoutDocumentPane pane = Parent as LayoutDocumentPane;
            CancelEventArgs args = new CancelEventArgs();
            if (Closing != null)
            {
                Closing(this, args);
            }
            if (!args.Cancel && pane != null)
            {
                pane.Children.Remove(this);
            }
        }
    }
}

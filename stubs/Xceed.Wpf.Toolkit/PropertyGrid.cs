// Stand-in for the PropertyGrid of Extended.Wpf.Toolkit, whose package is not served here: it lists
// the public properties of SelectedObject, a name and an editor each, and writes edits back to the
// object (a text box commits when it loses focus).
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyGrid : ContentControl
    {
        private object selectedObject;

        /// <summary>
        /// A plain property here, so it cannot be the target of a binding; Xceed's SelectedObject
        /// is a dependency property.
        /// </summary>
        public object SelectedObject
        {
            get { return selectedObject; }
            set
            {
                selectedObject = value;
                Content = new ScrollViewer { Content = BuildRows(value) };
            }
        }

        private static Grid BuildRows(object source)
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            if (source == null)
                return grid;

            // Properties are shown in the order reflection returns them, [Browsable(false)] ones
            // too; Xceed's grid sorts them and hides those.
            foreach (PropertyInfo property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0)
                    continue;

                bool editable = property.GetSetMethod() != null;
                Binding binding = new Binding(property.Name) { Source = source, Mode = editable ? BindingMode.TwoWay : BindingMode.OneWay };
                Control editor;
                if (property.PropertyType == typeof(bool))
                {
                    editor = new CheckBox { IsEnabled = editable };
                    editor.SetBinding(ToggleButton.IsCheckedProperty, binding);
                }
                else
                {
                    editor = new TextBox { IsReadOnly = !editable };
                    editor.SetBinding(TextBox.TextProperty, binding);
                }

                TextBlock name = new TextBlock { Text = property.Name, Margin = new Thickness(2, 2, 8, 2) };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(name, grid.RowDefinitions.Count - 1);
                Grid.SetRow(editor, grid.RowDefinitions.Count - 1);
                Grid.SetColumn(editor, 1);
                grid.Children.Add(name);
                grid.Children.Add(editor);
            }
            return grid;
        }
    }
}

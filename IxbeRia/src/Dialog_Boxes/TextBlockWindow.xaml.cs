/*
 * A window that only closes itself when its Button_Click handler runs; its content comes from the
 * XAML loaded in the constructor.
 */
using System.Windows;

namespace IxbeRia.Dialog_Boxes
{
    /// <summary>
    /// Interaction logic for TextBlockWindow.xaml
    /// </summary>
    public partial class TextBlockWindow : Window
    {
        public TextBlockWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any control wired to this handler in the XAML closes the window.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

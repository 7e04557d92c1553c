/*
 * Window that shows a given string in its HtmlEditor control and closes when its button is
 * clicked.
 */
using CyvaVel.WcfClient.ClientCore;
using System.Windows;
using System.Windows.Controls;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// ShowEditor.xaml 的交互逻辑
    /// </summary>
    public partial class ShowEditor : Window
    {
        public ShowEditor()
        {
            InitializeComponent();
        }

        public ShowEditor(string s)
        {
            InitializeComponent();
            // The text is set after InitializeComponent, since HtmlEditor exists only after that
            // call.
            this.HtmlEditor.Text = s;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

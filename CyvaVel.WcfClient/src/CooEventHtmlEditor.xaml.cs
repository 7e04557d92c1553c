/*
 * Window for editing a text that belongs to a CooPageEventDTO; confirming raises eeEvent with the
 * edited text and the same DTO, then closes, while the other button closes without raising
 * anything.
 */
using System.Windows;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.WcfClient
{
    public partial class CooEventHtmlEditor : Window
    {
        public event System.EventHandler<EeEventArgs> eeEvent;
        private CooPageEventDTO _cp;

        /// <summary>
        /// Leaves _cp null, so confirming from this window sends a null DTO.
        /// </summary>
        public CooEventHtmlEditor()
        {
            InitializeComponent();
        }

        public CooEventHtmlEditor(string c, CooPageEventDTO cp)
        {
            InitializeComponent();
            HtmlEditor.Text = c;
            _cp = cp;
        }

        protected void OnEeEvent(EeEventArgs e)
        {
            if (eeEvent != null)
            {
                eeEvent(this, e);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The event is raised before Close, so handlers run while the window is still open.
            OnEeEvent(new EeEventArgs(HtmlEditor.Text, _cp));
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

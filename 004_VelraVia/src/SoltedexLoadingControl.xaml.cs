/*
 * Plays and stops a loading animation held as the StartloadingAnimation storyboard resource.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace VelraVia
{
    public partial class SoltedexLoadingControl : UserControl
    {
        private Storyboard loading = null;
        public SoltedexLoadingControl()
        {
            InitializeComponent();
            // FindResource throws if the key is missing, so construction fails rather than leaving
            // loading null.
            loading = (Storyboard)this.FindResource("StartloadingAnimation");
        }
        public void Start()
        {
            loading.Begin();
        }
        public void Stop()
        {
            loading.Stop();
        }
    }
}

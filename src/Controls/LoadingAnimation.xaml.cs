/*
 * Lets callers start and stop the ProgressAnimation storyboard from the control's resources.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;

namespace AirScreenPCClient.Controls
{
    public partial class LoadingAnimation : UserControl
    {
        Storyboard theAnimation;
        public LoadingAnimation()
        {
            InitializeComponent();
            // Fetched once, after InitializeComponent has loaded the resources.
            theAnimation = (Storyboard)this.Resources["ProgressAnimation"];
        }

        public void StartAnimation()
        {
            this.theAnimation.Begin();
        }

        public void StopAnimation()
        {
            this.theAnimation.Stop();
        }
    }
}

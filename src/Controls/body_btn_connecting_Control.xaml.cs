using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace AirScreenPCClient.Controls
{
    public partial class body_btn_connecting_Control : UserControl
    {
        public body_btn_connecting_Control()
        {
            // Shown while a connect attempt runs; the effects come from XAML triggers only.
            InitializeComponent();
        }

    }
}

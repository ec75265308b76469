using System.Windows;

namespace AimColor
{
    // ----------------------------------------------------------------
    //  Menu des modes, ouvert par CONTINUER (les modes ne sont pas dans ce code)
    // ----------------------------------------------------------------
    public partial class ModeSelectWindow : Window
    {
        public ModeSelectWindow()
        {
            InitializeComponent();
        }
    }
}

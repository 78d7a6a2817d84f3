using System.Windows.Controls;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for ModuleListView.xaml
    /// </summary>
    public partial class ModuleListView : UserControl
    {
        public ModuleListView()
        {
            InitializeComponent();
        }
    }
}

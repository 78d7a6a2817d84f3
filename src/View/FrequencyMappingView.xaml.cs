/*
 * A modal dialog that lists this database's frequency names in frequency-number order, preselects
 * the first, and lets the caller read the chosen name once OK has set a true dialog result.
 */
using System.Linq;
using System.Windows;
using SOLVOVIO.Model;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Asks which of this database's frequencies stands for a frequency name found in imported
    /// data.
    /// </summary>
    public partial class FrequencyMappingView : Window
    {
        public FrequencyMappingView(string frequencyName)
        {
            InitializeComponent();
            message.Text = "The frequency \"" + frequencyName + "\" is not known. Choose the frequency to use for it:";
            using (var db = DbHelper.GetDb())
                frequencies.ItemsSource = db.Frequencies.OrderBy(fr => fr.FrequencyNo).Select(fr => fr.FrequencyName).ToList();
            frequencies.SelectedIndex = 0;
        }

        public string NewFrequencyName
        {
            // Null when the list is empty and nothing is selected.
            get { return frequencies.SelectedItem as string; }
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}

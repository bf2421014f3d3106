using System.Windows;
using System.Windows.Controls;

namespace Chip8Compiler
{
    /// <summary>
    /// Logica di interazione per HEX_Output.xaml
    /// </summary>
    public partial class HEX_Output : Window
    {
        /// <summary>
        /// Dialog that shows the address-by-address listing. Compile fills its text box before
        /// showing it.
        /// </summary>
        public HEX_Output()
        {
            InitializeComponent();
        }
    }
}

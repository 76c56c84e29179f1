using System.Windows;

namespace Dwg.UI
{
    /// <summary>
    /// The feature's application; its resources hold the texts the converters show.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;

namespace LANDETRO.DorneNix.UploadFax
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}

using System.Windows;
using WpfMediaEventOrganizer.Media.Photo;

namespace WpfMediaEventOrganizer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void OnApplicationStartup(object sender, StartupEventArgs args)
        {
            Window1 window1 = new Window1();
            // The provider creates PhotoCollection with its parameterless constructor, so the
            // window starts with an empty collection.
            window1.Show();
            // This passes the objects to the XAML without having to resort to code behind:
            window1.Photos = (PhotoCollection)(Resources["Photos"] as System.Windows.Data.ObjectDataProvider).Data;
        }
    }

}

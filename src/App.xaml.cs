using System.Windows;

namespace GarlaLin
{
    public partial class App : Application
    {
    }
}

using System.Windows;

namespace ObsaTia;

public partial class App : Application
{
}

/*
 * An about dialog without minimize or maximize buttons that shows the executing assembly's version
 * and closes on OK.
 */
using System.Reflection;
using System.Windows;

namespace ObsaTia;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
        WindowHelper.HideMinimizeAndMaximizeButtons(this);
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        // A null version reads as 1.0.0.
        TbVersion.Text = $"Версия {version?.Major ?? 1}.{version?.Minor ?? 0}.{version?.Build ?? 0}";
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}

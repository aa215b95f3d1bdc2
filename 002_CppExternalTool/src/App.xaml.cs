using System.Windows;

namespace CppExternalTool
{
    /// <summary>
    /// App.xaml の相互作用ロジック: MainWindow を開く
    /// </summary>
    public partial class App : Application
    {
    }
}

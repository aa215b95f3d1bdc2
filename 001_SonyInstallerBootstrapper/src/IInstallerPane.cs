/*
 * Contract for installer wizard pages: activation, WPF view, and forward and back navigation.
 */
using System.Windows.Controls;

namespace Sony.InstallerBootstrapper
{
    public interface IInstallerPane
    {
        void Awake();

        UserControl AsUserControl();

        IInstallerPane Next();

        IInstallerPane Prev();
    }
}

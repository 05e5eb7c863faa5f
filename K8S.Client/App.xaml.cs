using System.Windows;

namespace K8S.Client
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        // ShutdownMode is OnExplicitShutdown so that the sign-up path (LoginForm closes with false and
        // opens RegistWindow) lives on; SetupWindow switches to OnMainWindowClose once MainWindow exists.
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            LoginForm loginForm = new LoginForm();
            if (loginForm.ShowDialog() == true)
            {
                SetupWindow setupWindow = new SetupWindow();
                setupWindow.ShowDialog();
            }
            else if (Windows.Count == 0)
            {
                Shutdown();
            }
        }
    }
}

/*
 * Starts the application on an STA thread. It shows the splash image, which closes by itself once
 * the app has loaded, then builds and runs App.
 */
using System;
using System.Windows;

namespace HmmmIDE
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        [STAThread]
        public static void Main()
        {
            SplashScreen splashScreen=new SplashScreen("resources/splash-screen.png");
            splashScreen.Show(true);
            App app=new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

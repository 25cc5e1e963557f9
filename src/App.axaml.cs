using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Strings;

namespace TELTAFEN
{
    public partial class App : Application
    {
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // Windows are created only under the classic desktop lifetime; other lifetimes skip
            // this block and get no window from here.
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Removes all validators. The below code is required because otherwise you would have validation on both Avalonia
                // and the CommunityToolkit. Typically you will want to pick one or the other and remove all validators. 
                BindingPlugins.DataValidators.RemoveAt(0);

                // 创建并显示启动界面
                desktop.MainWindow = new SplashWindow(() =>
                {
                    // Built inside the splash callback, so the main view and its view model exist
                    // only once the splash window invokes it.
                    var mainWindow = new MainView
                    {
                        DataContext = new ViewModels.MainViewModel(),
                    };
                    mainWindow.Show();
                    mainWindow.Focus();
                    // MainWindow is swapped only after the new view is shown and focused, so a
                    // shown window is in place when the splash stops being the main window.
                    desktop.MainWindow = mainWindow;
                });
  
            }

            // The base call runs after the window setup above.
            base.OnFrameworkInitializationCompleted();
        }
    }
}

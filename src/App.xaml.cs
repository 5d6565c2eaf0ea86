/*
 * Starts the application. Inside a design-time host it shows a plain placeholder window and stops
 * there. Otherwise it asks SingleInstanceHelper to start as the only instance, passing
 * ShowMainWindow as the callback that brings this instance's window back. If that fails it shuts
 * down before any MainWindow exists. On exit it stops SingleInstanceHelper.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace QuickLauncher
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (IsDesignMode())
            {
                // 在设计器中运行时，创建默认的主窗口对象
                var defaultWindow = new Window { Title = "Design Mode" };
                defaultWindow.Width = 800;
                defaultWindow.Height = 600;
                defaultWindow.Show();
                return;
            }

            if (!SingleInstanceHelper.TryStartSingleInstance(ShowMainWindow))
            {
                Shutdown();
                return;
            }

            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            mainWindow.Show();
        }

        /// <summary>
        /// Runs three checks in order, and any one of them is enough: the WPF designer flag, a
        /// process name containing "devenv" or "Design", and an entry assembly with the designer
        /// tap's name.
        /// </summary>
        private static bool IsDesignMode()
        {
            // 检查 Visual Studio 设计器属性
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return true;
            
            // 额外检查：如果当前进程是 devenv.exe (Visual Studio)
            var currentProcess = Process.GetCurrentProcess();
            string processName = currentProcess.ProcessName;
            if (processName.Contains("devenv") || processName.Contains("Design"))
                return true;
            
            // 检测 WPF 视觉树运行模式（设计器预览）
            var assembly = Assembly.GetEntryAssembly();
            if (assembly != null)
            {
                string assemblyName = assembly.GetName().Name;
                if (assemblyName == "Microsoft.VisualStudio.DesignTools.WpfTap")
                    return true;
            }
            
            return false;
        }

        private void ShowMainWindow()
        {
            var mainWindow = MainWindow;
            if (mainWindow is MainWindow typedMain)
            {
                // The call is dispatched to the window's own thread, so the callback works
                // whichever thread SingleInstanceHelper calls it from. It does nothing when
                // MainWindow is unset or is another type, such as the design-mode placeholder.
                typedMain.Dispatcher.Invoke(() => typedMain.RestoreWindow());
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            SingleInstanceHelper.Stop();
            base.OnExit(e);
        }
    }
}

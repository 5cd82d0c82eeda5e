using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using DSPcore.lib;

namespace DSP.App
{
    /// <summary>
    /// The main window: the header's search finds the devices on the network.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ConnDSP.Start();
            ConnPC.Start();
            ConnDSP.Search();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ConnDSP.Stop();
            ConnPC.Stop();
        }

        private void cmdHeader_evnSearchDevice()
        {
            ConnDSP.Search();
        }

        private void cmdHeader_evnExit()
        {
            Close();
        }

        private void cmdHeader_evnMinisize()
        {
            WindowState = WindowState.Minimized;
        }

        private void cmdHeader_evnMaximize()
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}

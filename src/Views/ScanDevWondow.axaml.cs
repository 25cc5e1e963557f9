/*
 * An Avalonia window that creates its own view model and sets it as the data context, so the
 * bindings in its markup resolve against that single instance.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using TELTAFEN.ViewModels;
using System.CodeDom.Compiler;

namespace TELTAFEN;

public partial class ScanDevWondow : Window
{
    private ScanDevWondowViewModel viewModel;
    public ScanDevWondow()
    {
        InitializeComponent();
        viewModel = new ScanDevWondowViewModel();
        // This is assigned after InitializeComponent has loaded the markup, so the bindings
        // declared there pick up this view model.
        DataContext = viewModel;
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        base.OnClosing(e);
    }
    public void btn_scan_ClickHandler(object sender, RoutedEventArgs args)
    {
    }

    private async void OnConnectClick(object sender, RoutedEventArgs e)
    {
    }
}

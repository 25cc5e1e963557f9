using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using TELTAFEN.ViewModels;
using System.CodeDom.Compiler;

namespace TELTAFEN;

public class ScanDevWondow : Window
{
    private ScanDevWondowViewModel viewModel;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.1.0.0")]
    internal global::Avalonia.Controls.Button btn_scan;

[GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.1.0.0")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
public void InitializeComponent(bool loadXaml = true)
{
if (loadXaml)
{
global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
}
var nameScope = global::Avalonia.Controls.NameScopeExtensions.FindNameScope((global::Avalonia.LogicalTree.ILogical)this);
btn_scan = nameScope?.Find<global::Avalonia.Controls.Button>("btn_scan");
}
    public ScanDevWondow()
    {
        InitializeComponent();
        viewModel = new ScanDevWondowViewModel();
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

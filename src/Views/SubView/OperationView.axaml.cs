/*
 * Each time the control becomes visible, it asks its data context to load devices, but only if
 * that context is a MainViewModel.
 */
using Avalonia;
using Avalonia.Controls;
using TELTAFEN.ViewModels;

namespace TELTAFEN;

public partial class OperationView : UserControl
{
    private MainViewModel? viewModel;

    public OperationView()
    {
        InitializeComponent();
    }

    public override void EndInit()
    {
        base.EndInit();
    }

    protected override void OnPropertyChanged(Avalonia.AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        // Only a change to visible triggers loading, so hiding the control does nothing and each
        // time it is shown again it reloads.
        if (change.Property == Visual.IsVisibleProperty && IsVisible)
        {
            OnIsVisibleChanged();
        }
    }

    private void OnIsVisibleChanged()
    {
        // The view model is read again on every show because the data context may have changed,
        // and a context of any other type skips loading.
        viewModel = DataContext as MainViewModel;
        if (viewModel == null)
            return;

        // 当视图可见时加载设备
        viewModel.LoadDevices();
    }
}

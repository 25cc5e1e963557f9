/*
 * Window whose layout comes from its XAML, loaded by InitializeComponent in the constructor.
 */
using Avalonia.Controls;

namespace TELTAFEN;

public partial class MainView : Window
{
    public MainView()
    {
        InitializeComponent();
    }
}

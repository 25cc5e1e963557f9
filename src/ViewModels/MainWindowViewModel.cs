/*
 * Exposes one constant greeting string through a read-only expression-bodied property.
 */
namespace TELTAFEN.ViewModels;

public class MainWindowViewModel : ViewModelBase
{
    public string Greeting => "Welcome to Avalonia!";
}

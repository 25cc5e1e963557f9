/*
 * Empty view model deriving from the shared ViewModelBase, with no state or behaviour of its own.
 */
namespace ViewModels.SubView.HP20;

public class HP20MainViewModel:TELTAFEN.ViewModels.ViewModelBase
{
    public HP20MainViewModel()
    {
    }
}

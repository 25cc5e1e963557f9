/*
 * Adds nothing to ViewModelBase, and its constructor does no work.
 */
namespace TELTAFEN.ViewModels
{
    public class ScanDevWondowViewModel : ViewModelBase
    {
        public ScanDevWondowViewModel()
        {
            
        }


    }
}

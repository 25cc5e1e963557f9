/*
 * A shared base that gives view models ObservableObject property-change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace TELTAFEN.ViewModels;

public class ViewModelBase : ObservableObject
{
}

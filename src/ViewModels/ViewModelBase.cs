/*
 * Common ReactiveUI base giving the dialog view models change notification.
 */
using ReactiveUI;

namespace RFCoordinator.ViewModels;

public class ViewModelBase : ReactiveObject
{
}

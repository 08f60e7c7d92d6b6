using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReactiveUI;

using RFCoordinator.Utilities;

namespace RFCoordinator.ViewModels;

public partial class SplashScreenViewModel : ObservableObject
{
    [ObservableProperty]
    string _splashMessage = "Starting application...";

    private readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// Writes the backing field directly, so no property change is raised and a bound view keeps
    /// showing the old message.
    /// </summary>
    public void Cancel()
    {
        _splashMessage = "Cancelling...";
        _cts.Cancel();
    }

    public CancellationToken CancellationToken => _cts.Token;
}

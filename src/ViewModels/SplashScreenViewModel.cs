/*
 * Holds the splash text and a cancellation source; Cancel switches the shown message to a
 * cancelling notice, then fires the token startup code can watch.
 */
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

    public void Cancel()
    {
        SplashMessage = "Cancelling...";
        _cts.Cancel();
    }

    public CancellationToken CancellationToken => _cts.Token;
}

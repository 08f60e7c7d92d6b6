/*
 * Closes the about box, if AppData holds one, and then cancels the token this view model exposes
 * to any code waiting on that box.
 */
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReactiveUI;

using RFCoordinator.Models;
using RFCoordinator.Utilities;

namespace RFCoordinator.ViewModels;

public class AboutViewModel : ViewModelBase
{
    private CancellationTokenSource _cts = new();

    public void Cancel()
    {
        if (AppData.m_AboutBox != null)
            AppData.m_AboutBox.Close();

        _cts.Cancel();
    }
    public CancellationToken CancellationToken => _cts.Token;
}

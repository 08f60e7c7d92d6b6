/*
 * Closes the version window if AppData holds one, then cancels the token exposed for any code
 * waiting on that window.
 */
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReactiveUI;

using RFCoordinator.Models;
using RFCoordinator.Utilities;

namespace RFCoordinator.ViewModels;

public class VersionViewModel : ViewModelBase
{
    private CancellationTokenSource _cts = new();

    public void OnCancel()
    {
        if (AppData.m_VersionWindow != null)
            AppData.m_VersionWindow.Close();

        _cts.Cancel();
    }
    public CancellationToken CancellationToken => _cts.Token;
}

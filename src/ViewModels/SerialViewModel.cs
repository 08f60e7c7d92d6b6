using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReactiveUI;

using RFCoordinator.Models;
using RFCoordinator.Utilities;

namespace RFCoordinator.ViewModels;

public class SerialViewModel : ViewModelBase
{
    private CancellationTokenSource _cts = new();

    /// <summary>
    /// Closes the serial window and ends the wait for it.
    /// </summary>
    public void OnCancel()
    {
        if (AppData.m_SerialWindow != null)
            AppData.m_SerialWindow.Close();
        AppData.SerialStatus = 0;

        // Cancelling is one-way; the token stays cancelled afterwards.
        _cts.Cancel();
    }
    public CancellationToken CancellationToken => _cts.Token;
}

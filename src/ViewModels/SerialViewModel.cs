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
    /// Closes the connect window and the main window, not a serial window.
    /// </summary>
    public void OnCancel()
    {
        if (AppData.m_ConnectWindow != null)
            AppData.m_ConnectWindow.Close();
        if (AppData.m_MainWindow != null)
            AppData.m_MainWindow.Close();

        // Cancelling is one-way; the token stays cancelled afterwards.
        _cts.Cancel();
    }
    public CancellationToken CancellationToken => _cts.Token;
}

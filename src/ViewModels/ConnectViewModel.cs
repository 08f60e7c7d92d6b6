/*
 * Cancelling the connect step closes the connect window and the main window, whichever of them
 * AppData holds, and then fires the cancellation token exposed below.
 */
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReactiveUI;

using RFCoordinator.Models;
using RFCoordinator.Utilities;

namespace RFCoordinator.ViewModels;

public class ConnectViewModel : ViewModelBase
{
    private CancellationTokenSource _cts = new();

    public void OnCancel()
    {
        if (AppData.m_ConnectWindow != null)
            AppData.m_ConnectWindow.Close();
        if (AppData.m_MainWindow != null)
            AppData.m_MainWindow.Close();

        _cts.Cancel();
    }
    public CancellationToken CancellationToken => _cts.Token;
}

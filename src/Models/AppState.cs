namespace RFCoordinator.Models
{
    /// <summary>
    /// Whether the scan loop is running; set by the control panel's Start and Stop buttons.
    /// </summary>
    public enum AppState
    {
        IsStopped,
        IsRunning
    }
}

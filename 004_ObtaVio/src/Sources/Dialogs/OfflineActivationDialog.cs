namespace ObtaVio.Sources.Dialogs
{
    /// <summary>
    /// The dialog for offline activation, with the same message and buttons as ActivatedDialog.
    /// </summary>
    public class OfflineActivationDialog : ActivatedDialog
    {
    }
}

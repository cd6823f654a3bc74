namespace Microsoft.Windows.SdkViewer.Controls
{
    /// <summary>
    /// This is the delegate which will be used to notify consumers that the user
    /// has requested a document to be edited.
    /// </summary>
    /// <param name="sender">The instance, which raised the event</param>
    /// <param name="root">The root object related to the event</param>
    public delegate void EditClickedEventHandler(object sender, object root);
}

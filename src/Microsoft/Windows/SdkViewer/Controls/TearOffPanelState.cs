namespace Microsoft.Windows.SdkViewer.Controls
{
    /// <summary>
    /// Specifies the state of the TearOffPanel
    /// </summary>
    public enum TearOffPanelState
    {
        /// <summary>
        /// The panel is docked and it is open, usually from a button click on
        /// a tool strip item.
        /// </summary>
        Docked,

        /// <summary>
        /// The panel is hidden and not available to be viewed.  
        /// </summary>
        Hidden,
        
        /// <summary>
        /// The panel is floating, and it is available to be viewed.
        /// </summary>
        Floating
    }
}

using System;

namespace Microsoft.Windows.SdkViewer.Controls
{
    /// <summary>
    /// This is the type for handling a view item selected event, which takes in a 
    /// Uri which refers to the newly selected item
    /// </summary>
    public delegate void SelectedItemChangedEventHandler(Uri uri);
}

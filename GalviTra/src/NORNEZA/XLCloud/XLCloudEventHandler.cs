using System;

namespace NORNEZA.XLCloud
{
    #region Method Parameter Delegates

    #region HPS Control Delegates
    /// <summary>
    /// Delegate used to notify the calling class that the polling algorithm has completed its tasks BEFORE it has closed itself.
    /// </summary>
    /// <param name="source">The object that called the delegate.</param>
    /// <param name="e">The data of the event.</param>
    internal delegate void PollingProgressChanged(object source, EventArgs e);

    /// <summary>
    /// Delegate used to notify the calling class that its window needs to be closed.
    /// </summary>
    /// <param name="source">The object that called the delegate.</param>
    /// <param name="e">The data of the event.</param>
    internal delegate void CloseWindow(object source, EventArgs e);

    /// <summary>
    /// Delegate used to telegraph the last known progress state of the polling algorithm.
    /// </summary>
    /// <param name="source">The object that called the delegate.</param>
    /// <param name="e">The data of the event.</param>
    internal delegate void IsAutoClose(object source, EventArgs e);

    /// <summary>
    /// Delegate used to navigate the POS's web browser.
    /// </summary>
    /// <param name="source">The object that called the delegate.</param>
    /// <param name="url">The url to navigate to.</param>
    internal delegate void NavigateWeb(object source, string url);
    #endregion
    #endregion
}

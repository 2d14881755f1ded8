/*
 * Callback signature with a single flag that reports whether setting the destination succeeded.
 */
namespace Zaltelio.UI.Controls
{
    public delegate void OnNavigateDestinationSetDelegate(bool aSuccess);
}

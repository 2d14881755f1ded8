/*
 * Parameterless void callback signature for at-destination notifications.
 */
namespace Zaltelio.UI.Controls
{
    public delegate void OnAtDestinationDelegate();
}

/*
 * Callback signature with two flags: whether the route calculation succeeded, and whether it was a
 * recalculation.
 */
namespace Zaltelio.UI.Controls
{
    public delegate void OnRouteCalculatedDelegate(bool aSuccess, bool aRecalculation);
}

namespace Zaltelio
{
	/// <summary>
	/// The painter the native map view paints with; a message handler keeps it for the map.
	/// </summary>
	public class AppPainter
	{
	}
}

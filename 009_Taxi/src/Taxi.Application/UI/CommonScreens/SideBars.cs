namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// Indexes of a screen's sidebars, for GetSideBar.
	/// </summary>
	public static class SideBarName
	{
		public const int SideBar1 = 1;
		public const int SideBar2 = 2;
	}

	/// <summary>
	/// Indexes of a screen's sidebars by their place, for GetSideBar.
	/// </summary>
	public static class SideBars
	{
		public const int Left1 = SideBarName.SideBar1;
		public const int Left2 = SideBarName.SideBar2;
	}
}

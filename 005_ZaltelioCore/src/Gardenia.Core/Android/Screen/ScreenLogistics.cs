/*
 * Holds screen layout metrics for the UI: pixel size, a ScreenSize bucket, bar sizes, padding and
 * meter height, plus abstract image, button and font sizing. Create picks the portrait or
 * landscape subclass, and that subclass's constructor computes every value from the pixel size.
 * The base class only stores these values and derives a few properties from them.
 */
namespace Zaltelio.Devices
{
	public abstract class ScreenLogistics
	{
		private ScreenSize iScreenSize;
		private int iWidth, iHeight;
		private int iSideBarWidth, iBottomBarHeight, iTitleBarHeight;
		
		protected int iControlPadding;
		protected int iMeterHeight;
		
		public abstract ImageSize GetDisplayImageSize();
		public abstract System.Drawing.Size GetGeneralGraphicButtonSize();
		public abstract int GetMinimumFontSize();
		public abstract int GetMaximumFontSize();
		public abstract int GetDefaultFontSize();
		public abstract int GetFontAdjustment();

		public int Width
		{
			get
			{
				return iWidth;
			}
		}

		public int Height
		{
			get
			{
				return iHeight;
			}
		}
		
		public bool IsPortrait
		{
			get
			{
				return iWidth < iHeight;
			}
		}
		
		/// <summary>
		/// False only for the smallest size bucket.
		/// </summary>
		public bool UseScrollTopAndBottom
		{
			get
			{
				return iScreenSize != ScreenSize.Size_480x272;
			}
		}
		
		public int SideBarWidth
		{
			get
			{				
				return iSideBarWidth;
			}
		}
		
		public int BottomBarHeight
		{
			get
			{
				return iBottomBarHeight;
			}
		}
		
		public int TitleBarHeight
		{
			get
			{
				return iTitleBarHeight;
			}
		}
		
		public int ControlPadding
		{
			get
			{
				return iControlPadding;
			}
		}
		
		public int ControlSpacing
		{
			get
			{
				return IsPortrait ? 0 : iControlPadding;
			}
		}

		public int MeterHeight
		{
			get
			{
				return iMeterHeight;
			}
		}
		
		/// <summary>
		/// For example, 320 x 480 gives 24, 800 x 480 gives 32, and anything under 300 wide gives
		/// 16 whatever its height.
		/// </summary>
		public int ListIconSize
		{
			get
			{
				if (Width < 300)
				{
					return 16;
				}
				else if (Width < 400 || Height < 320)
				{
					return 24;
				}
				else
				{
					return 32;
				}
			}
		}
	
		public ScreenSize GetScreenSize()
		{
			return iScreenSize;
		}
		
		/// <summary>
		/// Only a strictly taller screen gets the portrait layout; a square screen is treated as
		/// landscape.
		/// </summary>
		public static ScreenLogistics Create(int aWidth, int aHeight)
		{
			if (aWidth < aHeight)
			{
				return new Screen.ScreenLogisticsPortrait(aWidth, aHeight);
			}
			
			return new Screen.ScreenLogisticsLandscape(aWidth, aHeight);
		}
		
		/// <summary>
		/// Padding 10 and meter height 100 are defaults that ScreenLogisticsPortrait and
		/// ScreenLogisticsLandscape both overwrite in their constructors.
		/// </summary>
		protected ScreenLogistics(ScreenSize aSize, int aWidth, int aHeight, int aSideBarWidth, int aBottomBarHeight, int aTitleBarHeight)
		{
			iScreenSize = aSize;
			iWidth = aWidth;
			iHeight = aHeight;
			iSideBarWidth = aSideBarWidth;
			iBottomBarHeight = aBottomBarHeight;
			iTitleBarHeight = aTitleBarHeight;
			iControlPadding = 10;
			iMeterHeight = 100;
		}
	}
}

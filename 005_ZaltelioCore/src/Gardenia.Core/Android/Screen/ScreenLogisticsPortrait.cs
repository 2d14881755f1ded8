/*
 * Portrait layout metrics derived from the pixel size with truncating division; screens under 480
 * wide or 640 high fall in the smallest bucket.
 */
using System;

namespace Zaltelio.Devices.Screen
{
	using System = global::System;
	
	public class ScreenLogisticsPortrait : ScreenLogistics
	{
		/// <summary>
		/// For 480 x 800: bucket Size_480x640, side bar 80, bottom bar max(90, 48) = 90, title bar
		/// 50, padding 10, meter 172.
		/// </summary>
		public ScreenLogisticsPortrait(int aWidth, int aHeight) : base(aWidth < 480 || aHeight < 640 ? ScreenSize.Size_480x272 : ScreenSize.Size_480x640,
		                                                               aWidth,
		                                                               aHeight,
		                                                               aWidth / 6,
		                                                               Math.Max(aWidth * 3 / 16, 48),
		                                                               aHeight / 16)
		{
			iControlPadding = aWidth / 48;
			iMeterHeight = aHeight / 4 - 28;
		}
		
		public override ImageSize GetDisplayImageSize()
		{
			// A side bar of 68 or more, meaning a width of 408 pixels or more, selects large
			// images.
			return SideBarWidth >= 68 ? ImageSize.Large : ImageSize.Medium;
		}
		
		public override System.Drawing.Size GetGeneralGraphicButtonSize()
		{
			int size = (Width - 2) * 7 / 40;
			
			return new System.Drawing.Size(size, size);
		}

		public override int GetMinimumFontSize()
		{
			return Height / 32;
		}

		public override int GetMaximumFontSize()
		{
			return Height * 5 / 64;
		}
		
		public override int GetDefaultFontSize()
		{
			return Height / 64 * 2 + 4;
		}

		public override int GetFontAdjustment()
		{
			return Height <= 480 ? 1 : 2;
		}
	}
}

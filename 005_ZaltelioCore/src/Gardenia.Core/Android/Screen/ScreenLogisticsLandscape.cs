/*
 * Landscape layout metrics computed from the pixel size with integer arithmetic, so every division
 * truncates.
 */
using System;

namespace Zaltelio.Devices.Screen
{
	using System = global::System;
	
	public class ScreenLogisticsLandscape : ScreenLogistics
	{
		/// <summary>
		/// For 800 x 480: side bar max(36, 120 - 5200 / 104) = 70, no bottom bar, title bar 7200 /
		/// 208 + 6 = 40, and size bucket Size_800x480.
		/// </summary>
		public ScreenLogisticsLandscape(int aWidth, int aHeight) : base(GetScreenSize(aWidth, aHeight),
		                                                                aWidth,
		                                                                aHeight,
		                                                                Math.Max(36, aWidth * 3 / 20 - (aHeight * 9 + 880) / 104),
		                                                                0,
		                                                                aHeight * 15 / 208 + 6)
		{
			iControlPadding = Height / 48;
			
			// Meter height depends on the height range. A height of 480 falls in the last branch
			// and gives (1440 - 140) / 13 = 100, while 600 gives 350 - 180 = 170.
			if (aHeight > 600)
			{
				iMeterHeight = aHeight * 17 / 60;
			}
			else if (aHeight > 480)
			{
				iMeterHeight = aHeight * 7 / 12 - 180;
			}
			else
			{
				iMeterHeight = (aHeight * 3 - 140) / 13;
			}
		}
		
		public override ImageSize GetDisplayImageSize()
		{
			return Width <= 480 ? ImageSize.Medium : ImageSize.Large;
		}
		
		public override System.Drawing.Size GetGeneralGraphicButtonSize()
		{
			int size = Math.Max(36, Width / 12);
			
			// Sizes from 64 to 69 are raised to 70; for example, 800 wide gives 66, which is
			// returned as 70.
			if (64 <= size && size < 70)
			{
				size = 70;
			}
			
			return new System.Drawing.Size(size, size);
		}
		
		public override int GetMinimumFontSize()
		{
			return Height * 3 / 100;
		}
       
		public override int GetMaximumFontSize()
		{
			return Height / 16 + 6;
		}
		
		public override int GetDefaultFontSize()
		{
			// Dividing before doubling moves the default in steps of 2 per 52 pixels: 480 high
			// gives 9 * 2 + 6 = 24.
			return Height / 52 * 2 + 6;
		}

		public override int GetFontAdjustment()
		{
			return Width <= 480 ? 1 : 2;
		}

		private static ScreenSize GetScreenSize(int aWidth, int aHeight)
		{
			if (aWidth < 600 || aHeight < 480)
			{
				return ScreenSize.Size_480x272;
			}
			else if (aWidth < 800)
			{
				return ScreenSize.Size_600x480;
			}
			else if (aWidth < 1024 || aHeight < 600)
			{
				return ScreenSize.Size_800x480;
			}
			else
			{
				return ScreenSize.Size_1024x600;
			}
		}
	}
}

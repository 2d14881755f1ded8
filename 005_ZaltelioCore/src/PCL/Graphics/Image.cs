using System;
using System.Drawing.Imaging;
using System.Drawing;

namespace System.Drawing
{
	public class Image : IDisposable
	{
		
		#region Protected Member Variables
		/// <summary>
		/// Set only by the constructors. The size stays fixed for the life of the image.
		/// </summary>
		protected Size iSize;

		#endregion
		
		#region Protected Member Functions
		protected Image()
		{
			iSize = Size.Empty;
		}
		protected Image(int aWidth, int aHeight)
		{
			iSize = new Size(aWidth, aHeight);
		}
		/// <summary>
		/// Copies only the size from the other image.
		/// </summary>
		protected Image(Image aImage)
		{
			iSize = aImage.Size;
		}
        #endregion

		#region Public Properties
		/// <summary>
		/// Height of the Image instance
		/// </summary>
		public int Height
		{
			get
			{
				return iSize.Height;
			}
		}
		/// <summary>
		/// Width and Height of the Image instance
		/// </summary>
		public Size Size
		{
			get
			{
				return iSize;
			}
		}
		/// <summary>
		/// Width of the Image instance
		/// </summary>
		public int Width
		{
			get
			{
				return iSize.Width;
			}
		}
		#endregion
		
		#region Public Member functions
		public void Save(string filename, System.Drawing.Imaging.ImageFormat format)
		{
		}
		#endregion
		
		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			// Finalization is suppressed because all cleanup runs through the virtual
			// Dispose(bool), which subclasses override.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool aDisposing)
		{
		}

		#endregion
	}
}

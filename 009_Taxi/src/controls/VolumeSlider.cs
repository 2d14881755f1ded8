/*
 * Lets the user set a Volume's non-mute level with a 0–100 slider inside a themed panel. Assigning
 * Volume moves the slider to the stored level. Each value the slider reports is stored back,
 * applied through Volumes.Current.Update and followed by a scale-tick sound.
 */
using System.Drawing;

using Zaltelio.Core.Sound;
using Zaltelio.Data;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Theming;


namespace Zaltelio.Taxi.UI.Controls
{
  internal class VolumeSlider : Panel
  {
    private Volume iVolume;
    private Slider iSlider;

    public Volume Volume
    {
      get { return iVolume; }
      set 
      {
        iVolume = value;

        if (iVolume != null)
        {
          iSlider.CurrentValue = iVolume.NonMuteLevel; 
        }
      }
    }

    public int SliderHeight
    {
      get { return iSlider.Height; }
      set { iSlider.Height = value; }
    }

    public VolumeSlider()
    {
      iTheme = "VolumeSlider";
      InitializeComponent();
    }

    #region Overrides
    /// <summary>
    /// Called to respond to control being resized.
    /// </summary>
    /// <param name="aNewSize">New Size of control.</param>
    /// <param name="aOldSize">Old Size of control.</param>
    protected override void OnResized(Size aNewSize, Size aOldSize)
    {
      // The padding is two ninths of the height on each side: a height of 45 gives 10, which
      // leaves a slider 25 high.
      int padding = aNewSize.Height * 2 / 9;
      // Setting location and size of control.
      iSlider.Location = new Point(padding, padding);
      iSlider.Size = new Size(aNewSize.Width - (padding * 2), aNewSize.Height - (padding * 2));
    }
    #endregion Overrides

    private void InitializeComponent()
    {
      iSlider = new Slider();

      iSlider.FrameThickness = 1;
      iSlider.CornerArcSize = 5;
      iSlider.MinValue = 0;
      iSlider.MaxValue = 100;
      iSlider.CurrentSet += new Slider.OnCurrentSetDelegate(OnSliderCurrentSet);

      CornerArcSize = 4;
      FrameThickness = 1;
      FillCentre = true;

      Controls.Add(iSlider);
    }

    /// <summary>
    /// Volume must be assigned before the slider reports a value, because the stored volume is
    /// written here without a null check.
    /// </summary>
    private void OnSliderCurrentSet(int aValue)
    {
      iVolume.NonMuteLevel = aValue;
      Volumes.Current.Update();

      SoundPlayer.Play(Sounds.ScaleTick, aValue, false);
    }
  }
}

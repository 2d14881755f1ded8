using System.Drawing;
using Zaltelio.Core.Sound;
using Zaltelio.Devices;
using Zaltelio.UI.Controls;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.Taxi.UI.CommonScreens;

namespace Zaltelio.Taxi.Application
{
    /// <summary>
    /// Lists each volume type. The selected item drives the slider, the mute button theme and the
    /// test beep.
    /// </summary>
    class VolumeScreen : BaseTaxiScreen
    {
        #region Private data
        private ListView iVolumesList;
        private VolumeSlider iVolumeSlider;
        private GraphicButton iMuteButton;
        #endregion

        public VolumeScreen() : base("VolumeScreen", "WindowHierarchy.Volume")
        {
            InitializeComponent();

            // Set as the datasource for viewing.
            iVolumesList.DataSource = Volumes.Current;
            // Registered so the list follows changes to the volumes.
            Volumes.Current.RegisterInterface(iVolumesList);

            // Select the first one.
            OnVolumesListSelectionChanged();
        }

        // Overloaded to add extra cleaning up for this Screen.
        public override void OnLeaveScreen()
        {
            // Volumes are saved before the base class leaves the screen.
            Zaltelio.Taxi.Data.TaxiDataSource.Current.SaveVolumes();
            base.OnLeaveScreen();
        }

#region Initialises

        /// <summary>
        /// The slider takes the bottom labelHeight of the main rect and the list takes the rest.
        /// For example, a landscape height of 480 gives 80, and the slider is drawn 79 high.
        /// </summary>
        private void InitializeComponent()
        {
            // Ok now initialise all the rest of the components.
            ScreenLogistics sLog = Device.Current.ScreenLogistics;
            int labelHeight = sLog.Height / (sLog.IsPortrait ? 8 : 6);

            InitializeSideBars(sLog.UseScrollTopAndBottom);

            // Construct the widgets needed for the volumes list.
            iVolumesList = new ListView();

            // VolumeSlider.
            iVolumeSlider = new VolumeSlider();

            // After doing sidebars etc we are left with the main rect containing
            // all the free space.  Adjust it so we don't draw on the borders.
            System.Drawing.Rectangle mainRect = GetMainRect();
            int spacing = sLog.ControlSpacing;
            mainRect.Inflate(-spacing, -spacing);

            // Position the ListView.
            iVolumesList.Location = mainRect.Location;
            iVolumesList.Size = new Size(mainRect.Width, mainRect.Height - sLog.ControlPadding - labelHeight);
            iVolumesList.SelectionChanged += new ListView.SelectionChangedDelegate(OnVolumesListSelectionChanged);

            // Add the columns for viewing.
            iVolumesList.Header.Columns.Add("VolumesList.Header.Type", 70, Zaltelio.UI.Drawing.Painting.Alignment.MiddleLeft);
            iVolumesList.Header.Columns.Add("VolumesList.Header.Level", 30, Zaltelio.UI.Drawing.Painting.Alignment.MiddleLeft);

            // Position the VolumeSlider.
            iVolumeSlider.Location = new Point(mainRect.Left, mainRect.Bottom - labelHeight);
            iVolumeSlider.Size = new Size(mainRect.Width, labelHeight - 1);
            iVolumeSlider.CornerArcSize = sLog.IsPortrait ? 0 : 4;

            // Now add the component to the screen for initial (and only) drawing.      
            Controls.Add(iVolumesList);
            Controls.Add(iVolumeSlider);

            // Do the rest of the initialise.
            BaseInitialise();
        }

        private void InitializeSideBars(bool aUseScrollTopAndBottom)
        {
            SideBar sideBar1 = GetSideBar(SideBarName.SideBar1);
            SideBar sideBar2 = GetSideBar(SideBarName.SideBar2);

            // Fill the sidebar containers with the buttons needed.
            sideBar1.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            sideBar1.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
            sideBar1.AddGraphicButton("VolumeScreen.TestButton", OnTestButtonClicked);
            // Kept so its theme can switch between mute and unmute.
            iMuteButton = sideBar1.AddGraphicButton("VolumeScreen.MuteButton", OnMuteButtonClicked);

            // The top and bottom buttons go around the up and down buttons only when the screen
            // uses them.
            if (aUseScrollTopAndBottom)
            {
                sideBar2.AddGraphicButton("MiniScrollTopButton", OnScrollTopButtonClicked);
            }
            
            sideBar2.AddGraphicButton("MiniScrollUpButton", OnScrollUpButtonClicked);
            sideBar2.AddGraphicButton("MiniScrollDownButton", OnScrollDownButtonClicked);
            
            if (aUseScrollTopAndBottom)
            {
                sideBar2.AddGraphicButton("MiniScrollBottomButton", OnScrollBottomButtonClicked);
            }

            sideBar1.LayoutControls();
            sideBar2.LayoutControls();
        }

        /// <summary>
        /// The theme shows the action a press will take, so a muted item shows the unmute theme.
        /// </summary>
        private void UpdateMuteButton()
        {
            // Check the state of the mute button.
            if (Volumes.Current.SelectedItem.Mute)
            {
                // Set the selected theme.
                iMuteButton.Theme = "VolumeScreen.UnmuteButton";
            }
            else
            {
                // Set the default theme.
                iMuteButton.Theme = "VolumeScreen.MuteButton";
            }
            iMuteButton.Invalidate();
        }
#endregion

#region Callbacks

        private void OnScrollTopButtonClicked ()
        {
            iVolumesList.ScrollStart();
        }

        private void OnScrollUpButtonClicked()
        {
            iVolumesList.PageUp();
        }

        private void OnScrollDownButtonClicked()
        {
            iVolumesList.PageDown();
        }

        private void OnScrollBottomButtonClicked()
        {
            iVolumesList.ScrollEnd();
        }

        private void OnTestButtonClicked()
        {
             SoundPlayer.Play(Core.Sound.Sounds.Beep, Volumes.Current.SelectedItem.Level, false);
        }

        private void OnMuteButtonClicked()
        {
            Volumes.Current.SelectedItem.Mute = !Volumes.Current.SelectedItem.Mute;
            UpdateMuteButton();
            // The list is refreshed so its rows show the new mute state.
            iVolumesList.Refresh();
            SoundPlayer.Play(Core.Sound.Sounds.Beep, Volumes.Current.SelectedItem.Level, false);
        }

        /// <summary>
        /// The slider and mute button always follow the selected volume.
        /// </summary>
        private void OnVolumesListSelectionChanged()
        {
            // Tell the slider which Volume to do.
            iVolumeSlider.Volume = Volumes.Current.SelectedItem;

            iVolumeSlider.Invalidate();
            UpdateMuteButton();
        }
#endregion
    }
}

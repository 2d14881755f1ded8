/*
 * UI tests that put controls in a Window, run the host's measure, layout and draw onto an 800 by
 * 480 bitmap, and check the text records the bitmap collects. They also check the effect of touch
 * events sent to the window's frame. xUnit makes a new instance for each test, so the constructor
 * sets up the test Android layer, the device and the UK locale before each one. Small nested
 * classes supply a paint counter, a one-column table row, a popup that refuses to show and a list
 * popup that records the chosen row. Themes, image loading and text fitting are tested outside a
 * window.
 */
using System.Drawing;
using MotionEvent = Android.Views.MotionEvent;
using MotionEventActions = Android.Views.MotionEventActions;
using Zaltelio.Data;
using Zaltelio.Devices;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using Zaltelio.UI.Imaging;
using Zaltelio.UI.Theming;
using Zaltelio.UI.WindowManagement;
using Zaltelio.VirtualFileSystem;
using Xunit;

namespace Zaltelio.Tests
{
    // Labels read Locale.Current's translations, which other tests change.
    [Collection("Locale.Current")]
    public class UiTests
    {
        /// <summary>
        /// Counting OnPaint calls lets a test tell whether a control outside the invalidated area
        /// was painted again.
        /// </summary>
        private class CountingControl : Control
        {
            public int Paints;

            protected override void OnPaint(Graphics g, int x, int y)
            {
                Paints++;
            }
        }

        /// <summary>
        /// A row with one text column; GetTableData builds a new collection on each call, and tests
        /// read the text back from column 0.
        /// </summary>
        private class TextRow : TableDataRow
        {
            private readonly string iText;

            public TextRow(string aText)
            {
                iText = aText;
            }

            public override TableDataRowColumnCollection GetTableData()
            {
                TableDataRowColumnCollection lColumns = new TableDataRowColumnCollection();
                lColumns.Add(new TableDataRowColumn(iText, TableDataRowColumn.TableDataType.Text));
                return lColumns;
            }
        }

        /// <summary>
        /// A concrete TableDataSource with nothing added, so tests can create and fill one.
        /// </summary>
        private class TextSource : TableDataSource
        {
        }

        /// <summary>
        /// Refuses to show through IsValidToShow, so WindowManager.PopUp must return false for it
        /// and leave the current screen showing.
        /// </summary>
        private class RefusingPopUp : PopUp
        {
            public RefusingPopUp()
                : base("Refusing", "RefusingTitle")
            {
            }

            public override bool IsValidToShow()
            {
                return false;
            }
        }

        /// <summary>
        /// A list popup whose list shows Source with no header. It keeps the first sidebar so a
        /// test can find the OK button as that sidebar's first control, and it records the selected
        /// row when OK is clicked.
        /// </summary>
        private class ChoicePopUp : BaseListPopup
        {
            public readonly TextSource Source = new TextSource();
            public SideBar Buttons;
            public TableDataRow Chosen;

            public ChoicePopUp()
                : base("Choice", "ChoiceTitle")
            {
                BaseInitialise();
            }

            protected override ListView CreateList()
            {
                ListView lList = new ListView { ShowHeader = false, DataSource = Source };
                lList.Header.Columns.Add("Name", 100, Painting.Alignment.Left, false);
                return lList;
            }

            protected override void AddSidebarButtons(bool aUseScrollTopAndBottom, SideBar aSideBar1, SideBar aSideBar2)
            {
                Buttons = aSideBar1;
            }

            protected override void OkClicked()
            {
                // The selection is stored before the base OK handling runs, which the test expects
                // to close the popup.
                Chosen = Source.SelectedItem;
                base.OkClicked();
            }
        }

        /// <summary>
        /// Every Draw renders onto this bitmap; its Texts list is what the tests read back as the
        /// drawn strings and their positions.
        /// </summary>
        private readonly Android.Graphics.Bitmap iScreen = Android.Graphics.Bitmap.CreateBitmap(800, 480, Android.Graphics.Bitmap.Config.Argb8888);

        /// <summary>
        /// A new instance is made per test, so this runs before each test. The device is only
        /// created on the first call, but the locale is set again each time because other tests in
        /// the collection change it.
        /// </summary>
        public UiTests()
        {
            TestAndroid.Start();
            UiTestDevice.Start();
            Locale.Current = Locale.FromCountryCode(CountryCode.UK);
            Locale.Current.LoadTranslations(CountryCode.UK);
        }

        // The host's part: lay the frame out on the screen and draw it.
        private void Draw(Window aWindow)
        {
            // Layout needs the measured size, and drawing needs the layout, so these three calls
            // must run in this order.
            aWindow.Frame.Measure(0, 0);
            aWindow.Frame.Layout(0, 0, aWindow.Frame.MeasuredWidth, aWindow.Frame.MeasuredHeight);
            aWindow.Frame.Draw(new Android.Graphics.Canvas(iScreen));
        }

        private static void Touch(Window aWindow, MotionEventActions aAction, int aX, int aY)
        {
            // Down and event times and meta state are 0; the coordinates are window coordinates
            // given to the frame.
            aWindow.Frame.OnTouchEvent(MotionEvent.Obtain(0, 0, aAction, aX, aY, 0));
        }

        // A touch down and up at one place.
        private static void Tap(Window aWindow, int aX, int aY)
        {
            Touch(aWindow, MotionEventActions.Down, aX, aY);
            Touch(aWindow, MotionEventActions.Up, aX, aY);
        }

        private string[] ScreenTexts()
        {
            return iScreen.Texts.Select(t => t.Text).ToArray();
        }

        [Fact]
        public void WindowPaintsNestedControlsAndSendsThemTouches()
        {
            Window lWindow = new Window();
            Panel lPanel = new Panel { Bounds = new Rectangle(100, 50, 300, 200) };
            Label lLabel = new Label { Bounds = new Rectangle(10, 10, 200, 30), Text = "Hello", TranslateText = false };
            GraphicButton lButton = new GraphicButton { Bounds = new Rectangle(10, 100, 80, 60) };
            CountingControl lOther = new CountingControl { Bounds = new Rectangle(500, 300, 50, 50) };
            int lClicks = 0;
            lButton.ButtonClicked += () => lClicks++;
            lPanel.Controls.Add(lLabel);
            lPanel.Controls.Add(lButton);
            lWindow.Controls.Add(lPanel);
            lWindow.Controls.Add(lOther);

            Draw(lWindow);
            Assert.Equal(new[] { "Hello" }, ScreenTexts());
            // The label sits at 10,10 inside the panel at 100,50, so its text starts near 110,60;
            // the ranges leave room for padding and text placement.
            Assert.InRange(iScreen.Texts[0].X, 110, 130);
            Assert.InRange(iScreen.Texts[0].Y, 60, 90);
            Assert.Equal(1, lOther.Paints);

            // Only the label's area is painted again.
            lLabel.Text = "Bye";
            // Only the label is invalidated, so the next Draw repaints it and lOther's paint count
            // stays at 1.
            lLabel.Invalidate();
            Draw(lWindow);
            Assert.Equal(new[] { "Bye" }, ScreenTexts());
            Assert.Equal(1, lOther.Paints);

            // The button covers window x 110 to 190 and y 150 to 210 (panel 100,50 plus button
            // 10,100), so both the down and the slightly moved up land on it and count as a click.
            Touch(lWindow, MotionEventActions.Down, 130, 180);
            Touch(lWindow, MotionEventActions.Up, 131, 181);
            Assert.Equal(1, lClicks);

            // A touch that leaves the button before it ends is no click.
            Touch(lWindow, MotionEventActions.Down, 130, 180);
            Touch(lWindow, MotionEventActions.Move, 300, 400);
            Touch(lWindow, MotionEventActions.Up, 300, 400);
            Assert.Equal(1, lClicks);

            // A hidden button gets no touches, so the tap adds no click.
            lButton.Visible = false;
            Tap(lWindow, 130, 180);
            Assert.Equal(1, lClicks);
        }

        [Fact]
        public void AScrollingTextPanelShowsItsTitleAboveItsWrappedMessage()
        {
            Window lWindow = new Window();
            lWindow.Controls.Add(new ScrollingTextPanel
            {
                Bounds = new Rectangle(50, 50, 300, 200), Title = "Version", TranslateTitle = false,
                Message = "A long message that wraps over several lines", TranslateMessage = false
            });

            Draw(lWindow);
            // Ordering by Y puts the title first, then the message as wrapped to the panel's 300
            // width.
            Assert.Equal(new[] { "Version", "A long message that wraps over", "several lines" }, iScreen.Texts.OrderBy(t => t.Y).Select(t => t.Text));
            Assert.All(iScreen.Texts, t => Assert.InRange(t.X, 50, 70));
        }

        [Fact]
        public void WindowManagerBringsScreensToFrontAndAClosedPopUpRestoresTheScreen()
        {
            Window lWindow = new Window();
            WindowManager lManager = new WindowManager(lWindow);
            ManagedScreen lHome = new ManagedScreen("Home", "HomeTitle");
            ManagedScreen lJobs = new ManagedScreen("Jobs", "JobsTitle");
            PopUp lPopUp = new PopUp("Message", "MessageTitle");
            PopUp lAwait = new PopUp("Await", "AwaitTitle");
            foreach (ManagedScreen lScreen in new[] { lHome, lJobs, lPopUp, lAwait })
            {
                lWindow.Controls.Add(lScreen);
            }
            lManager.Add(lHome);
            lManager.Add(lJobs);
            lManager.Add(lPopUp);
            lManager.Add(lAwait);

            Assert.False(lManager.BringToFront("Jobs"));    // not while the splash screen shows
            // The first BringToFront failed while the splash screen was active, so it is switched
            // off before screens can be shown.
            lManager.SplashScreenActive = false;

            Assert.True(lManager.BringToFront("Jobs"));
            Assert.True(lJobs.Visible);
            Assert.False(lHome.Visible);
            Assert.Equal("JobsTitle", lWindow.Text);

            // A popup hides the screen in front and takes the window title; hiding the popup
            // brings back that screen and its title.
            Assert.True(lManager.PopUp("Message"));
            Assert.True(lPopUp.Visible);
            Assert.False(lJobs.Visible);
            Assert.Equal("MessageTitle", lWindow.Text);

            lPopUp.Visible = false;
            Assert.True(lJobs.Visible);
            Assert.Equal("Jobs", lManager.FrontScreenName);
            Assert.Equal("JobsTitle", lWindow.Text);

            // A popup that pops up another (sends, awaiting the answer) and then hides itself does not come back.
            lManager.PopUp("Message");
            lManager.PopUp("Await");
            lPopUp.Visible = false;
            Assert.True(lAwait.Visible);
            lAwait.Visible = false;
            Assert.False(lPopUp.Visible);
            Assert.True(lJobs.Visible);

            // A popup that refuses to show is not shown
            Assert.False(lManager.PopUp(new RefusingPopUp()));
            Assert.True(lJobs.Visible);
        }

        [Fact]
        public void ListViewShowsTheRowsOfItsDataSourceAndScrolls()
        {
            Window lWindow = new Window();
            // At 100 high the list shows Row 0 but has no room for Row 9 until it is scrolled.
            ListView lList = new ListView { Bounds = new Rectangle(0, 0, 300, 100), ShowHeader = false };
            lList.Header.Columns.Add("Name", 100, Painting.Alignment.Left, false);
            TextSource lSource = new TextSource();
            for (int i = 0; i < 10; i++)
            {
                lSource.Add(new TextRow("Row " + i));
            }
            lList.DataSource = lSource;
            lWindow.Controls.Add(lList);

            Draw(lWindow);
            string[] lShown = ScreenTexts();
            Assert.Equal("Row 0", lShown[0]);
            Assert.DoesNotContain("Row 9", lShown);

            lList.ScrollEnd();
            Draw(lWindow);
            lShown = ScreenTexts();
            Assert.Contains("Row 9", lShown);
            Assert.DoesNotContain("Row 0", lShown);

            // A row added to the source shows once scrolled to.
            lSource.Add(new TextRow("Row 10"));
            // ScrollEnd is called again because the source has grown since the last scroll.
            lList.ScrollEnd();
            Draw(lWindow);
            Assert.Contains("Row 10", ScreenTexts());
        }

        [Fact]
        public void AListPopUpGivesTheChosenRowOnOkAndClosesBackToTheScreen()
        {
            Window lWindow = new Window();
            WindowManager lManager = new WindowManager(lWindow) { SplashScreenActive = false };
            ManagedScreen lHome = new ManagedScreen("Home", "HomeTitle");
            ChoicePopUp lPopUp = new ChoicePopUp();
            lPopUp.Source.Add(new TextRow("First"));
            lPopUp.Source.Add(new TextRow("Second"));
            lWindow.Controls.Add(lHome);
            lWindow.Controls.Add(lPopUp);
            lManager.Add(lHome);
            lManager.Add(lPopUp);
            lManager.BringToFront("Home");
            lManager.PopUp(lPopUp);

            Draw(lWindow);
            // The tap is just right of and above the recorded text point so that it lands within
            // the row and selects it.
            TextRecordAt("Second", out int lX, out int lY);
            Tap(lWindow, lX + 2, lY - 2);

            Control lOk = lPopUp.Buttons.Controls[0];
            // The OK button's centre in window coordinates is the popup's, sidebar's and button's
            // offsets added together plus half the button's size.
            int lOkX = lPopUp.Left + lPopUp.Buttons.Left + lOk.Left + lOk.Width / 2;
            int lOkY = lPopUp.Top + lPopUp.Buttons.Top + lOk.Top + lOk.Height / 2;
            Tap(lWindow, lOkX, lOkY);

            Assert.Equal("Second", ((TextRow)lPopUp.Chosen).GetTableData()[0].Value);
            Assert.False(lPopUp.Visible);
            Assert.True(lHome.Visible);
        }

        private void TextRecordAt(string aText, out int aX, out int aY)
        {
            // Single throws if the text was drawn zero times or more than once, so the lookup
            // fails loudly rather than tapping the wrong place.
            Android.Graphics.Bitmap.TextRecord lRecord = iScreen.Texts.Single(t => t.Text == aText);
            aX = lRecord.X;
            aY = lRecord.Y;
        }

        [Fact]
        public void AButtonBarPagesThroughMoreButtonsThanFit()
        {
            Window lWindow = new Window();
            // ButtonsPerPage of 3 with five buttons forces paging, which uses slots for Previous
            // and Next.
            ButtonBar lBar = new ButtonBar { Bounds = new Rectangle(0, 100, 300, 0), ButtonSize = new Size(60, 40), ButtonsPerPage = 3 };
            string lClicked = string.Empty;
            foreach (string lName in new[] { "A", "B", "C", "D", "E" })
            {
                // The foreach variable is fresh each iteration, so each lambda appends its own
                // name.
                lBar.AddGraphicButton(lName, () => lClicked += lName);
            }
            lWindow.Controls.Add(lBar);

            // Three slots, 60 wide with 30 around them: the first page is A, B, Next; the next Previous, C, Next.
            foreach (int lSlot in new[] { 0, 2, 1, 0, 1 })
            {
                // Slot centres are x = 60, 150 and 240. Taps 0, 2, 1, 0, 1 press A, Next, C,
                // Previous and B, giving "ACB".
                Tap(lWindow, 60 + lSlot * 90, 120);
            }
            Assert.Equal("ACB", lClicked);
        }

        [Fact]
        public void TheKeyboardTypesTheKeyTapped()
        {
            Window lWindow = new Window();
            Keyboard lKeyboard = new Keyboard { Bounds = new Rectangle(0, 200, 800, 240), Layout = Keyboard.KeyLayout.Qwerty };
            string lTyped = string.Empty;
            lKeyboard.CharacterPressed += c => lTyped += c;
            lWindow.Controls.Add(lKeyboard);

            Draw(lWindow);
            // The key's caption may be drawn in either case, so it is matched ignoring case and
            // the typed character is compared with the caption as drawn.
            Android.Graphics.Bitmap.TextRecord lKey = iScreen.Texts.First(t => t.Text.Equals("w", StringComparison.OrdinalIgnoreCase));
            Tap(lWindow, lKey.X, lKey.Y - 2);

            Assert.Equal(lKey.Text, lTyped);
        }

        [Fact]
        public void InputIsIgnoredWhileTheUiIsDisabledExceptInAPopUpThatOverridesIt()
        {
            Window lWindow = new Window();
            // The popup is visible from the start and is added after the screen button, so it lies
            // above it; both buttons sit at 10,10 in their own parents.
            PopUp lPopUp = new PopUp("Urgent", "Urgent") { Visible = true };
            GraphicButton lScreenButton = new GraphicButton { Bounds = new Rectangle(10, 10, 80, 60) };
            GraphicButton lPopUpButton = new GraphicButton { Bounds = new Rectangle(10, 10, 80, 60) };
            int lScreenClicks = 0, lPopUpClicks = 0;
            lScreenButton.ButtonClicked += () => lScreenClicks++;
            lPopUpButton.ButtonClicked += () => lPopUpClicks++;
            lPopUp.Controls.Add(lPopUpButton);
            lWindow.Controls.Add(lScreenButton);
            lWindow.Controls.Add(lPopUp);
            // The popup's top plus 20 falls inside the popup button's 10 to 70 vertical range.
            int lPopUpButtonY = lPopUp.Top + 20;

            // While GlobalUiDisable is set, neither the screen button nor the popup button takes a
            // tap.
            lWindow.GlobalUiDisable = true;
            Tap(lWindow, 20, 20);
            Tap(lWindow, 20, lPopUpButtonY);
            Assert.Equal(0, lScreenClicks + lPopUpClicks);

            // With OverrideGlobalUiDisable set, the popup takes input even though the window is
            // still disabled.
            lPopUp.OverrideGlobalUiDisable = true;
            Tap(lWindow, 20, lPopUpButtonY);
            Assert.Equal(1, lPopUpClicks);

            lWindow.GlobalUiDisable = false;
            Tap(lWindow, 20, 20);
            Assert.Equal(1, lScreenClicks);
        }

        [Fact]
        public void ThemeGivesColoursAndImagesByInheritedNames()
        {
            // The theme file sets a colour and an image for Panel, and NightButton inherits both
            // by name.
            Directory.CreateDirectory(FileSystem.Current.ThemesDirectory);
            File.WriteAllLines(Path.Combine(FileSystem.Current.ThemesDirectory, "Default_Night.txt"), new[]
            {
                "Panel.Text=RGB(1,2,3)",
                "Panel.Image=\"night.bmp\"",
                "NightButton.Inherits(Panel)",
            });
            // No Large image: the Medium one is taken.
            string lMedium = Path.Combine(FileSystem.Current.ImagesDirectory, "Medium");
            Directory.CreateDirectory(lMedium);
            File.WriteAllBytes(Path.Combine(lMedium, "night.bmp"), Bmp24(4, 2, (x, y) => 0x102030));

            Theme lTheme = Theme.FromThemeId(Theme.ThemeIdentifier.DefaultNight);
            Assert.Equal(Color.FromArgb(1, 2, 3), lTheme.GetColour("NightButton.Text"));
            // NightButton.Border is set nowhere, neither directly nor through Panel, and comes
            // back white.
            Assert.Equal(Color.White, lTheme.GetColour("NightButton.Border"));

            Theme lOld = Theme.Current;
            // Theme.Current is global, so the old theme is restored in the finally block even when
            // an assert fails.
            Theme.Current = lTheme;
            try
            {
                Bitmap lImage = ImageLoader.Images.GetImage("NightButton.Image");
                Assert.Equal(new Size(4, 2), lImage.Size);
                // Every pixel was written as 0x102030, which Bmp24 stores as blue 0x30, green
                // 0x20, red 0x10, so any pixel reads as RGB 0x10, 0x20, 0x30.
                Assert.Equal(Color.FromArgb(0x10, 0x20, 0x30), lImage.GetPixel(3, 1));
                Assert.Null(ImageLoader.Images.GetImage("NightButton.Image", 3, 3));    // too big for the space
            }
            finally
            {
                Theme.Current = lOld;
            }
        }

        // A 24-bit BMP, bottom row first; aRgb(x, y) for each pixel, y from the top.
        internal static byte[] Bmp24(int aWidth, int aHeight, System.Func<int, int, int> aRgb)
        {
            // Rows are rounded up to a multiple of 4 bytes: width 4 gives 12 bytes, width 5 gives
            // 15 rounded to 16.
            int lRowSize = (aWidth * 3 + 3) / 4 * 4;
            using (MemoryStream lStream = new MemoryStream())
            using (BinaryWriter lWriter = new BinaryWriter(lStream))
            {
                lWriter.Write((byte)'B'); lWriter.Write((byte)'M');
                // File header: total size, a reserved 0, and the pixel offset 54, which is the
                // 14-byte file header plus the 40-byte info header.
                lWriter.Write(54 + lRowSize * aHeight); lWriter.Write(0); lWriter.Write(54);
                // Info header size 40, then width and a positive height, which means rows are
                // stored bottom-up.
                lWriter.Write(40); lWriter.Write(aWidth); lWriter.Write(aHeight);
                lWriter.Write((short)1); lWriter.Write((short)24);
                // No compression, the pixel data size, 2835 pixels per metre (about 72 dpi) both
                // ways, and no palette entries.
                lWriter.Write(0); lWriter.Write(lRowSize * aHeight); lWriter.Write(2835); lWriter.Write(2835); lWriter.Write(0); lWriter.Write(0);
                for (int y = aHeight - 1; y >= 0; y--)
                {
                    for (int x = 0; x < aWidth; x++)
                    {
                        int lRgb = aRgb(x, y);
                        // The low byte is written first, so 0x102030 is stored as 0x30, 0x20,
                        // 0x10: blue, green, then red.
                        lWriter.Write((byte)lRgb); lWriter.Write((byte)(lRgb >> 8)); lWriter.Write((byte)(lRgb >> 16));
                    }
                    // Each row is padded with zeros up to lRowSize.
                    lWriter.Write(new byte[lRowSize - aWidth * 3]);
                }
                return lStream.ToArray();
            }
        }

        // The stand-in's text sizes: a character is half the font size wide, a line is the font size high.
        [Theory]
        [InlineData(Painting.Wrapping.WordWrap, true, new[] { "the quick", "brown fox" })]
        [InlineData(Painting.Wrapping.AutoEllipsis, false, new[] { "the quick", "brown fox…" })]
        [InlineData(Painting.Wrapping.AutoEllipsis, true, new[] { "the quick b…" })]
        [InlineData(Painting.Wrapping.Shrink, true, new[] { "the quick brown fox jumps" })]
        public void DrawTextFitsTextIntoANarrowRectangle(Painting.Wrapping aWrapping, bool aSingleLine, string[] aExpected)
        {
            using (Bitmap lBitmap = new Bitmap(200, 100))
            using (Graphics lGraphics = Graphics.FromImage(lBitmap))
            using (Font lFont = new Font("Tahoma", 10, FontStyle.Regular))
            {
                RectangleF lRect = new RectangleF(10, 10, 60, 20);
                // At size 10 a character is 5 wide, so the 60-wide box fits 12 characters and the
                // 20-high box fits two lines. "the quick" (45) and "brown fox" (45) wrap, "the
                // quick b…" fills one line at 60, and Shrink keeps the whole text on one line.
                Painting.DrawText(lGraphics, "the quick brown fox jumps", ref lRect, lFont, Color.Black, Painting.Alignment.TopLeft, aSingleLine, aWrapping);

                Assert.Equal(aExpected, lBitmap.Image.Texts.Select(t => t.Text));
                // Each text must start inside the rectangle's left edge and lie between its top
                // and bottom, 10 and 30.
                Assert.All(lBitmap.Image.Texts, t => Assert.True(t.X >= 10 && t.Y > 10 && t.Y < 30));
            }
        }
    }

    /// <summary>
    /// The Android device with the stand-in display, laid out in landscape, for the UI tests.
    /// </summary>
    // The device as TaxiActivity makes it: a cloud app's.
    internal static class UiTestDevice
    {
        public static void Start()
        {
            // Only the first call creates the device; later test constructors reuse
            // Device.Current.
            if (Device.Current == null)
            {
                Device.Current = new AndroidCoreDevice(true);
                Device.Current.FixScreenOrientation(false);
            }
        }
    }
}

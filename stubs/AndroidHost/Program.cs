// Stand-in for the Android system's part in starting and showing the app: it creates the program's launcher activity,
// runs its life cycle and UI queue, lays out and draws its content view, and takes touches and commands on standard input.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using StbImageWriteSharp;
using Zaltelio.Parameters;
using Zaltelio.Storage;
using Zaltelio.Taxi.Data.Database;

namespace AndroidHost
{
    internal static class Program
    {
        private const string KUsage = "usage: AndroidHost [--data DIR] [--size WxH]\n" +
            "commands: tap X Y | back | screen | png FILE | wait MS | quit";

        private static int sWidth = 800;
        private static int sHeight = 480;
        private static Activity sActivity;
        private static View sShownView;
        private static Bitmap sScreen;
        private static int sDrawPending;

        private static int Main(string[] aArgs)
        {
            // The same data folder as the stand-in Context's when no --data is given.
            string lData = System.Environment.GetEnvironmentVariable("ANDROID_DATA");
            if (string.IsNullOrEmpty(lData))
            {
                lData = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "zaltelio-android");
            }

            for (int i = 0; i < aArgs.Length; i++)
            {
                if (aArgs[i] == "--data" && i + 1 < aArgs.Length)
                {
                    lData = aArgs[++i];
                }
                else if (aArgs[i] == "--size" && i + 1 < aArgs.Length && ParseSize(aArgs[++i]))
                {
                }
                else
                {
                    Console.Error.WriteLine(KUsage);
                    return 2;
                }
            }

            lData = System.IO.Path.GetFullPath(lData);
            System.Environment.SetEnvironmentVariable("ANDROID_DATA", lData);
            bool lFirstStart = Provision(lData);
            Display.SetHostSize(sWidth, sHeight);

            Type lLauncher = FindLauncherActivity();
            if (lLauncher == null)
            {
                Console.Error.WriteLine("The Zaltelio assembly has no [Activity(MainLauncher = true)].");
                return 1;
            }

            // This thread is the UI thread: the activity is created and started on it, then it runs the UI queue.
            Looper.PrepareMainLooper();
            View.DrawRequested += aView => RequestDraw();
            sActivity = (Activity)Activator.CreateInstance(lLauncher);
            LifeCycle("OnCreate", (Bundle)null);
            if (lFirstStart)
            {
                ProgramParameters();
            }
            LifeCycle("OnStart");
            LifeCycle("OnResume");
            RequestDraw();

            Thread lCommands = new Thread(ReadCommands);
            lCommands.Name = "Host commands";
            lCommands.IsBackground = true;
            lCommands.Start();

            Looper.Loop();
            return 0;
        }

        private static bool ParseSize(string aSize)
        {
            string[] lParts = aSize.Split('x');
            return lParts.Length == 2 && int.TryParse(lParts[0], out sWidth) && int.TryParse(lParts[1], out sHeight)
                && sWidth > 0 && sHeight > 0;
        }

        // First start: the app's files are filled from the data files shipped with the program (its assets).
        private static bool Provision(string aData)
        {
            string lFiles = System.IO.Path.Combine(aData, "files");
            if (Directory.Exists(lFiles))
            {
                return false;
            }

            CopyFolder(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets"), lFiles);
            Directory.CreateDirectory(lFiles);
            return true;
        }

        // First start, once the activity is created (its context and locale are set) and before its start-up thread
        // reads the parameter store (a second later): the store points the terminal at this machine, GPRS to
        // 127.0.0.1, where the dispatch base stand-in listens (the web API host falls back to it). The device-bound
        // security data is not written: that is the program's own programming.
        private static void ProgramParameters()
        {
            Configuration lParameters = new Configuration();
            lParameters.SetParameter((ushort)ParameterIds.Comm_CommsMode, "1");
            lParameters.SetParameter((ushort)ParameterIds.Comm_RemoteHostAddress, "127.0.0.1");
            PersistentStorage.CreateDirectory();
            ushort lCrc;
            new ParameterStorage().Save(lParameters, false, out lCrc);
        }

        private static void CopyFolder(string aSource, string aDestination)
        {
            if (!Directory.Exists(aSource))
            {
                return;
            }

            Directory.CreateDirectory(aDestination);
            foreach (string lFile in Directory.GetFiles(aSource))
            {
                File.Copy(lFile, System.IO.Path.Combine(aDestination, System.IO.Path.GetFileName(lFile)));
            }
            foreach (string lFolder in Directory.GetDirectories(aSource))
            {
                CopyFolder(lFolder, System.IO.Path.Combine(aDestination, System.IO.Path.GetFileName(lFolder)));
            }
        }

        private static Type FindLauncherActivity()
        {
            foreach (Type lType in Assembly.Load("Zaltelio").GetTypes())
            {
                ActivityAttribute lActivity = lType.GetCustomAttribute<ActivityAttribute>();
                if (lActivity != null && lActivity.MainLauncher && typeof(Activity).IsAssignableFrom(lType))
                {
                    return lType;
                }
            }
            return null;
        }

        // Calls one of the activity's (protected) life cycle methods, as the system does.
        private static void LifeCycle(string aMethod, params object[] aArgs)
        {
            MethodInfo lMethod = typeof(Activity).GetMethod(aMethod, BindingFlags.Instance | BindingFlags.NonPublic);
            lMethod.Invoke(sActivity, BindingFlags.DoNotWrapExceptions, null, aArgs, null);
        }

        // Invalidate asks for a draw: one is queued on the UI thread (from another thread, so never inside the caller).
        private static void RequestDraw()
        {
            if (Interlocked.Exchange(ref sDrawPending, 1) == 0)
            {
                ThreadPool.QueueUserWorkItem(aState => sActivity.RunOnUiThread(Draw));
            }
        }

        // Lays out a newly shown content view over the whole screen and draws it into the screen bitmap (UI thread).
        private static void Draw()
        {
            Volatile.Write(ref sDrawPending, 0);
            View lView = sActivity.ContentView;
            if (lView != sShownView || sScreen == null)
            {
                sShownView = lView;
                // The display turns to the orientation the activity asks for (--size gives the display's sides).
                int lLong = Math.Max(sWidth, sHeight);
                int lShort = Math.Min(sWidth, sHeight);
                bool lPortrait = sActivity.RequestedOrientation == ScreenOrientation.Portrait ||
                    sActivity.RequestedOrientation == ScreenOrientation.SensorPortrait;
                sScreen = lPortrait ? Bitmap.CreateBitmap(lShort, lLong, Bitmap.Config.Argb8888) : Bitmap.CreateBitmap(lLong, lShort, Bitmap.Config.Argb8888);
                if (lView != null)
                {
                    const int KExactly = 1 << 30;   // MeasureSpec.EXACTLY
                    lView.Measure(KExactly | sScreen.Width, KExactly | sScreen.Height);
                    lView.Layout(0, 0, sScreen.Width, sScreen.Height);
                }
            }

            if (lView != null)
            {
                using (Canvas lCanvas = new Canvas(sScreen))
                {
                    lView.Draw(lCanvas);
                }
            }
        }

        private static void Touch(MotionEventActions aAction, int aX, int aY)
        {
            View lView = sActivity.ContentView;
            if (lView != null)
            {
                long lNow = System.Environment.TickCount64;
                using (MotionEvent lEvent = MotionEvent.Obtain(lNow, lNow, aAction, aX, aY, 0))
                {
                    lView.OnTouchEvent(lEvent);
                }
            }
        }

        private static void ReadCommands()
        {
            string lLine;
            while ((lLine = Console.ReadLine()) != null)
            {
                string[] lWords = lLine.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (lWords.Length == 0)
                {
                    continue;
                }

                try
                {
                    switch (lWords[0])
                    {
                        case "tap":
                            int lX = int.Parse(lWords[1]);
                            int lY = int.Parse(lWords[2]);
                            OnUiThread(() =>
                            {
                                Touch(MotionEventActions.Down, lX, lY);
                                Touch(MotionEventActions.Up, lX, lY);
                            });
                            break;

                        case "back":
                            OnUiThread(sActivity.OnBackPressed);
                            break;

                        case "screen":
                            OnUiThread(() =>
                            {
                                Draw();
                                foreach (Bitmap.TextRecord lText in sScreen.Texts)
                                {
                                    Console.Out.WriteLine(lText.X + " " + lText.Y + " " + lText.Text);
                                }
                                Console.Out.Flush();
                            });
                            break;

                        case "png":
                            string lFile = lLine.Trim().Substring(3).Trim();
                            if (lFile.Length == 0)
                            {
                                throw new FormatException();
                            }
                            OnUiThread(() =>
                            {
                                Draw();
                                SavePng(lFile);
                            });
                            break;

                        case "wait":
                            Thread.Sleep(int.Parse(lWords[1]));
                            break;

                        case "quit":
                            System.Environment.Exit(0);
                            break;

                        default:
                            Console.Error.WriteLine(KUsage);
                            break;
                    }
                }
                catch (Exception lException) when (lException is FormatException || lException is IndexOutOfRangeException)
                {
                    Console.Error.WriteLine(KUsage);
                }
            }
            System.Environment.Exit(0);
        }

        // Runs the action on the UI thread, after what is queued there, and waits for it.
        private static void OnUiThread(Action aAction)
        {
            using (ManualResetEventSlim lDone = new ManualResetEventSlim())
            {
                sActivity.RunOnUiThread(() =>
                {
                    try
                    {
                        aAction();
                    }
                    catch (Exception lException)
                    {
                        Console.Error.WriteLine(lException);
                    }
                    finally
                    {
                        lDone.Set();
                    }
                });
                lDone.Wait();
            }
        }

        private static void SavePng(string aFile)
        {
            int lWidth = sScreen.Width;
            int lHeight = sScreen.Height;
            int[] lPixels = new int[lWidth * lHeight];
            sScreen.GetPixels(lPixels, 0, lWidth, 0, 0, lWidth, lHeight);
            byte[] lRgb = new byte[lPixels.Length * 3];
            for (int i = 0; i < lPixels.Length; i++)
            {
                lRgb[i * 3] = (byte)(lPixels[i] >> 16);
                lRgb[i * 3 + 1] = (byte)(lPixels[i] >> 8);
                lRgb[i * 3 + 2] = (byte)lPixels[i];
            }

            using (FileStream lStream = File.Create(aFile))
            {
                new ImageWriter().WritePng(lRgb, lWidth, lHeight, ColorComponents.RedGreenBlue, lStream);
            }
        }
    }
}

/*
 * Wraps the Android FrameView that the activity displays in a desktop-style window API. Property
 * setters and broadcast methods forward to the frame's MasterPanel, and each change that alters
 * what is seen ends in Invalidate, which queues the whole panel as a dirty rectangle and posts a
 * redraw. The threading helpers use the main Looper to decide whether the caller is on the UI
 * thread. Invoke posts work there and blocks for the result, while BeginInvoke posts and returns
 * at once. The frame is built last in the constructor, after a theme exists.
 */
using System;
using System.Drawing;
using System.Threading;

using Zaltelio.OperatingSystems;
using Zaltelio.UI.Drawing;
using Zaltelio.UI.Theming;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// A window of the app: a tree of controls shown in its FrameView, the Android view that the activity shows.
    /// Its Synchroniser runs calls of other threads on the Android UI thread.
    /// </summary>
    public class Window
    {
        #region Static members

        public static Window Synchroniser;

        #endregion Static members

        #region Private member data

        private FrameView iFrame;
        private bool iVisible;
        private string iText;
        private bool iGlobalUiDisable;

        #endregion Private member data

        #region Events

        public event EventHandler Closed;

        #endregion Events

        #region Construction

        public Window()
        {
            FontFactory.SetScale(null);
            // A theme is chosen only when none is current, so later windows keep whatever theme is
            // already set.
            if (Theme.Current == null)
            {
                Theme.Current = Theme.FromThemeId(Theme.ThemeIdentifier.DefaultDay);
            }

            iVisible = true;
            iText = string.Empty;
            // The frame is given this window and the main activity; no other line assigns iFrame,
            // so it stays the same for the window's life.
            iFrame = new FrameView(this, AndroidAppContext.MainActivity);
        }

        #endregion Construction

        #region Public properties

        public FrameView Frame
        {
            get { return iFrame; }
        }

        public ControlList Controls
        {
            get { return iFrame.Controls; }
        }

        public bool Visible
        {
            get { return iVisible; }
            set { iVisible = value; }
        }

        public string Text
        {
            get { return iText; }
            set { iText = value; }
        }

        public IntPtr Handle
        {
            // There is no native window handle here, so callers always get IntPtr.Zero.
            get { return IntPtr.Zero; }
        }

        public bool GlobalUiDisable
        {
            get { return iGlobalUiDisable; }
            set
            {
                // Stored before the broadcast, so any control that reads GlobalUiDisable during
                // BroadcastEnabled sees the new value.
                iGlobalUiDisable = value;
                iFrame.MasterPanel.BroadcastEnabled();
            }
        }

        #endregion Public properties

        #region Painting

        public void Invalidate()
        {
            // Marks the master panel's whole area from the origin as dirty; a 480x800 panel adds
            // Rectangle(0, 0, 480, 800).
            InvalidateRect(new Rectangle(0, 0, iFrame.MasterPanel.Width, iFrame.MasterPanel.Height));
        }

        /// <summary>
        /// Adds a rectangle (window co-ordinates) to the area the frame repaints when it draws next.
        /// </summary>
        public void InvalidateRect(Rectangle aRect)
        {
            // The frame's own master panel is sized while the frame is made; it is painted whole when shown.
            if (iFrame == null)
            {
                return;
            }

            // Callers on different threads may add at once, so additions to the shared UpdateRects
            // list are serialised by locking the list itself.
            lock (iFrame.UpdateRects)
            {
                iFrame.UpdateRects.Add(aRect);
            }
            // PostInvalidate is the Android invalidate that may be called off the UI thread; the
            // gathered rectangles wait until the frame next draws.
            iFrame.PostInvalidate();
        }

        public void Refresh()
        {
            Invalidate();
        }

        // The activity shows one window's frame at a time (AndroidAppContext.SetContentView): it is in front while shown.
        public void BringToFront()
        {
            Invalidate();
        }

        public void SendToBack()
        {
        }

        public virtual void SetWindowTitle(string title, bool translate)
        {
            iText = title;
        }

        public void Close()
        {
            // Controls are told first, then the window is marked hidden, and only then do Closed
            // handlers run, so they see Visible as false.
            iFrame.MasterPanel.BroadcastClose();
            iVisible = false;
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        #endregion Painting

        #region Broadcasts

        public void LocaleChanged()
        {
            iFrame.MasterPanel.BroadcastLocaleChanged();
            Invalidate();
        }

        public void ThemeChanged()
        {
            iFrame.MasterPanel.BroadcastThemeChanged();
            Invalidate();
        }

        public void SetListViewFontSize(double size)
        {
            iFrame.MasterPanel.SetListViewFonts(FontFactory.CreateFont((float)size));
            Invalidate();
        }

        #endregion Broadcasts

        #region Threading

        public bool InvokeRequired
        {
            get { return !Android.OS.Looper.MainLooper.IsCurrentThread; }
        }

        public bool IsInvokeRequired()
        {
            return InvokeRequired;
        }

        /// <summary>
        /// Runs the delegate on the UI thread and waits for its result.
        /// </summary>
        public object Invoke(Delegate d, params object[] args)
        {
            if (!InvokeRequired)
            {
                // Already on the UI thread, so the delegate runs directly: posting it and then
                // waiting here would block the very thread that must run it.
                return d.DynamicInvoke(args);
            }

            object result = null;
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                AndroidAppContext.RunOnUiThread(() =>
                {
                    try
                    {
                        result = d.DynamicInvoke(args);
                    }
                    catch (System.Reflection.TargetInvocationException e)
                    {
                        // DynamicInvoke wraps the delegate's own exception; the inner one is kept
                        // so it can be rethrown on the calling thread.
                        error = e.InnerException;
                    }
                    finally
                    {
                        // Set in finally, so the waiting thread wakes even when the delegate
                        // throws.
                        done.Set();
                    }
                });
                // Blocks the caller until the UI thread has run the delegate; the event is
                // disposed only after this wait returns.
                done.WaitOne();
            }

            if (error != null)
            {
                throw error;
            }
            return result;
        }

        public object DoInvoke(Delegate d, params object[] args)
        {
            return Invoke(d, args);
        }

        /// <summary>
        /// Queues the delegate to run on the UI thread.
        /// </summary>
        public void BeginInvoke(Delegate d, params object[] args)
        {
            // Always posted, even from the UI thread, so the delegate runs later and its result
            // and exceptions never reach the caller.
            AndroidAppContext.RunOnUiThread(() => d.DynamicInvoke(args));
        }

        public void AssertSynchronized()
        {
            if (InvokeRequired)
            {
                // Only logs the stack of the off-thread call; execution carries on.
                Android.Util.Log.Info("Window", "Called off the UI thread: " + Environment.StackTrace);
            }
        }

        #endregion Threading
    }
}

// Stand-in for Android.App.Activity: a screen of the app; its life cycle is run by the host.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        public bool IsFinishing { get; private set; }

        public ScreenOrientation RequestedOrientation { get; set; }

        public Window Window { get; } = new Window();

        // The window's content frame, which holds the view the activity shows.
        private readonly ViewGroup iContent = new ViewGroup(null);

        // The view the activity shows, for the host to lay out and draw (null: none).
        public View ContentView
        {
            get { return iContent.GetChildAt(0); }
        }

        public void SetContentView(View view)
        {
            iContent.RemoveAllViews();
            iContent.AddView(view);
        }

        public virtual bool OnKeyLongPress(Keycode keyCode, KeyEvent e)
        {
            return false;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed()
        {
        }

        // Runs the action at once on the UI thread, else queues it there.
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                Looper.MainLooper.Post(action);
            }
        }

        public void Finish()
        {
            IsFinishing = true;
            OnPause();
            OnStop();
            OnDestroy();
        }
    }
}

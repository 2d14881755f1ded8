// Stand-in for Android.Views.ViewGroup and IViewParent: holds its child views; a view has one parent at a time, as on Android.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
    public interface IViewParent
    {
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> iChildren = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public View GetChildAt(int index)
        {
            // A negative index throws here, where Android returns null.
            return index < iChildren.Count ? iChildren[index] : null;
        }

        public void AddView(View child)
        {
            if (child == null)
            {
                throw new ArgumentException("Cannot add a null child view to a ViewGroup");
            }
            if (child.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.Parent = this;
            iChildren.Add(child);
        }

        public void RemoveView(View view)
        {
            if (iChildren.Remove(view))
            {
                view.Parent = null;
            }
        }

        public void RemoveAllViews()
        {
            foreach (View child in iChildren)
            {
                child.Parent = null;
            }
            iChildren.Clear();
        }
    }
}

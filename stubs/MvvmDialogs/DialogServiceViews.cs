// Stand-in for the MvvmDialogs package: the attached property IsRegistered, by which a view makes
// itself known as the owner of the dialogs that its view model opens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MvvmDialogs
{
    public static class DialogServiceViews
    {
        public static readonly DependencyProperty IsRegisteredProperty = DependencyProperty.RegisterAttached(
            "IsRegistered", typeof(bool), typeof(DialogServiceViews), new PropertyMetadata(false, OnIsRegisteredChanged));

        private static readonly List<WeakReference<FrameworkElement>> views = new List<WeakReference<FrameworkElement>>();

        public static bool GetIsRegistered(DependencyObject target)
        {
            return (bool)target.GetValue(IsRegisteredProperty);
        }

        public static void SetIsRegistered(DependencyObject target, bool value)
        {
            target.SetValue(IsRegisteredProperty, value);
        }

        private static void OnIsRegisteredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement view && (bool)e.NewValue)
            {
                views.RemoveAll(r => !r.TryGetTarget(out _));
                views.Add(new WeakReference<FrameworkElement>(view));
            }
        }

        /// <summary>
        /// The window of the loaded registered view whose DataContext is the given view model.
        /// </summary>
        internal static Window FindOwnerWindow(object ownerViewModel)
        {
            var view = views
                .Select(r => r.TryGetTarget(out var v) ? v : null)
                .FirstOrDefault(v => v != null && GetIsRegistered(v) && v.IsLoaded && ReferenceEquals(v.DataContext, ownerViewModel));
            if (view == null)
            {
                throw new InvalidOperationException("No loaded view with DialogServiceViews.IsRegistered has "
                    + ownerViewModel?.GetType() + " as its DataContext.");
            }
            return view as Window ?? Window.GetWindow(view);
        }
    }
}

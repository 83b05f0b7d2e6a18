// Stand-in for CefSharp's load and address event arguments.
using System;

namespace CefSharp
{
    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        /// <summary>
        /// Only IsLoading here; CefSharp's arguments also carry the browser, CanGoBack and
        /// CanGoForward.
        /// </summary>
        public bool IsLoading { get; }
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public FrameLoadStartEventArgs(IFrame frame)
        {
            Frame = frame;
        }

        public IFrame Frame { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IFrame frame)
        {
            Frame = frame;
        }

        public IFrame Frame { get; }
    }

    public class AddressChangedEventArgs : EventArgs
    {
        public AddressChangedEventArgs(string address)
        {
            Address = address;
        }

        public string Address { get; }
    }
}

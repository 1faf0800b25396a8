// Stand-in for CefSharp.Wpf, the embedded Chromium browser, which the NuGet registry here does not
// serve. It is a renderer and is not rebuilt: this browser loads and runs nothing, and holds only
// the members that GarlaLin uses.
using System;
using System.Windows.Controls;

namespace CefSharp
{
    public class CefSettings
    {
        public string CachePath { get; set; }
    }

    public static class Cef
    {
        public static bool Initialize(CefSettings settings)
        {
            // This stub always reports success, while CefSharp's Initialize returns false when
            // Chromium fails to start.
            return true;
        }

        public static void Shutdown()
        {
        }
    }

    public class BindingOptions
    {
        public bool CamelCaseJavascriptNames { get; set; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public bool IsLoading { get; set; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
    }

    public interface IWebBrowser
    {
    }

    public interface IBrowser
    {
    }

    public interface IFrame
    {
    }

    public interface IContextMenuParams
    {
    }

    public interface IRunContextMenuCallback
    {
    }

    public interface IMenuModel
    {
        bool Clear();
    }

    public enum CefMenuCommand
    {
    }

    public enum CefEventFlags
    {
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control
    {
        public string Address { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }

#pragma warning disable 67 // nothing is loaded, so none of these is raised
        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
#pragma warning restore 67

        public void RegisterJsObject(string name, object objectToBind, BindingOptions options)
        {
        }

        /// <summary>
        /// This stub runs nothing, unlike CefSharp, which runs the script in the page's main frame.
        /// </summary>
        public void ExecuteScriptAsync(string script)
        {
        }
    }
}

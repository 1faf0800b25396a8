/*
 * Hosts an embedded Chromium browser in a layer above a DirectShow video player and a logo canvas,
 * and registers the ClassSystem and ClassPlayer helpers so page script can call them by those
 * names. The constructor reads settings and starts CEF with a cache folder under local application
 * data. If settings ask for it, it test-plays a bundled clip and waits briefly for the player to
 * open it or fail, offering a codec installer on failure. It then points the browser at its start
 * page. Each resize gives the player, browser and canvas the same size, resets the player through
 * ClassPlayer and reapplies the chosen aspect ratio. A video rectangle set from outside decides
 * where a double-click toggles full screen.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using CefSharp;
using CefSharp.Wpf;
using WPFMediaKit.DirectShow.Controls;
using MediaState = WPFMediaKit.DirectShow.MediaPlayers.MediaState;
using Screen = System.Windows.Forms.Screen;

namespace GarlaLin
{
    /// <summary>
    /// Interakční logika pro MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created with this window and registered under the same names for page script, keeping C#
        /// casing, so script calls reach these instances.
        /// </summary>
        protected ClassSystem classSystem;
        protected ClassPlayer classPlayer;
        /// <summary>
        /// Null until SetAspectRatio runs; while it is null, AspectResize leaves the player size
        /// alone.
        /// </summary>
        protected String aspectRatio;
        protected string testVideoPath;
        /// <summary>
        /// Set by the codec probe handlers; isOk starts true, so a probe that ends with no player
        /// event counts as success.
        /// </summary>
        protected bool proceed;
        protected bool isOk = true;
        protected bool previewVideoMode;
        protected ApplicationSettings settings;
        
        /// <summary>
        /// The video rectangle in window coordinates, used only by the double-click hit test; while
        /// the width or height is zero no point can fall inside it.
        /// </summary>
        protected double videoWidth;
        protected double videoHeight;
        protected double videoLeft;
        protected double videoTop;
        
        public Canvas canvas;

        /// <summary>
        /// Stays null until the constructor assigns it after InitializeComponent; until then the
        /// size getters return estimates from the window size.
        /// </summary>
        private FrameworkElement ContentArea;
        
        public MainWindow()
        {
            settings = new ApplicationSettings();
            // Read before InitializeComponent, so these are the estimates from Window_GetWidth and
            // Window_GetHeight, not measured sizes.
            var width = Window_GetWidth();
            var height = Window_GetHeight();
            Closing += Window_Closing;
            
            // Runs before InitializeComponent, which creates the browser control from the markup.
            Cef.Initialize(new CefSettings()
            {
                CachePath = Environment
                                .GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                            "\\Lepší.TV"
            });
            this.InitializeComponent();
            
            this.canvas = this.canvasElement;
            this.ContentArea = this.windowGrid;
            
            Panel.SetZIndex(mediaPlayer, -2);
            Panel.SetZIndex(canvas, -1);

            // These calls override the player's order from two lines up, giving canvas -1, player
            // 0, logo 1 and browser 2.
            Panel.SetZIndex(mediaPlayer, 0);
            Panel.SetZIndex(canvasLogo, 1);
            Panel.SetZIndex(browser, 2);

            this.classSystem = new ClassSystem(this);
            this.classPlayer = new ClassPlayer(this);
            
            
            
            // Window_SizeChanged replaces these pre-layout sizes once layout has run.
            canvas.Width = width;
            canvas.Height = height;

            
            mediaPlayer.Width = width;
            mediaPlayer.Height = height;
            
            canvasLogo.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            canvasLogo.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            
            this.browser.MenuHandler = new GarlaLinMenuHandler();
            if (settings.TestMedia)
            {
                // A successful open leaves isOk true and only ends the wait.
                RoutedEventHandler MediaOpened = (sender, e) =>
                {
                    proceed = true;
                };
                EventHandler<WPFMediaKit.DirectShow.MediaPlayers.MediaFailedEventArgs> MediaFailed = (sender, e) =>
                {
                    isOk = false;
                    proceed = true;
                };
                mediaPlayer.MediaOpened += MediaOpened;
                mediaPlayer.MediaFailed += MediaFailed;
                testVideoPath = "res/blank_hevc.mp4";
                // If the clip is missing, no player event fires, the wait runs its full 400 ms and
                // isOk stays true, so no prompt appears.
                if (File.Exists(testVideoPath))
                {
                    try
                    {
                        mediaPlayer.Source = new UriEncoded(Path.GetFullPath(testVideoPath));
                        mediaPlayer.Play();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("(file exception" + e.Message + ")");
                    }
                }
                // Waits up to 400 ms in a nested dispatcher frame, which keeps delivering the
                // player's events, and ends as soon as one of them sets proceed.
                var probeTime = Stopwatch.StartNew();
                var probeFrame = new DispatcherFrame();
                // Checks every 10 ms; setting Continue to false makes PushFrame return. For
                // example, if MediaOpened fires at 120 ms, the frame ends at the next tick, near
                // 130 ms.
                var probeTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(10), DispatcherPriority.Normal, (sender, e) =>
                {
                    probeFrame.Continue = !proceed && probeTime.ElapsedMilliseconds < 400;
                }, Dispatcher);
                Dispatcher.PushFrame(probeFrame);
                // Stopped so the timer doesn't keep firing after the frame has returned.
                probeTimer.Stop();
                
                // Detached so later playback events don't change proceed or isOk.
                mediaPlayer.MediaOpened -= MediaOpened;
                mediaPlayer.MediaFailed -= MediaFailed;
                if (!isOk)
                {
                    NoCodecs();
                }
            }

            try
            {
                // If this block throws, the logo stays visible and the layer order set earlier
                // stays in force.
                this.browser.Address = "https://www.streaming.example/onlinetv/?zarizeni=windows";
                this.browser.RegisterJsObject("classSystem", classSystem, new BindingOptions
                {
                    CamelCaseJavascriptNames = false
                });
                this.browser.RegisterJsObject("classPlayer", classPlayer, new BindingOptions
                {
                    CamelCaseJavascriptNames = false
                });
                this.canvasLogo.Visibility = Visibility.Hidden;
                Panel.SetZIndex(canvasLogo, -1);
                Panel.SetZIndex(mediaPlayer, 1);
                Panel.SetZIndex(this.browser, 2);
            }
            catch (Exception e)
            {
                Console.WriteLine("(exception " + e.Message + ")");
            }

            mediaPlayer.UnloadedBehavior = MediaState.Stop;
            this.browser.Focus();
        }

        /// <summary>
        /// Picks whichever of 3:4, 10:16 and 9:16 (as height over width) is closest to
        /// height/width. For 1366 by 768 the ratio is about 0.5622, so 0.5625 wins. Because the
        /// comparison is strict, a tie goes to the later entry.
        /// </summary>
        public static double Nearest(double height, double width)
        {
            double[] aspects = { 3.0 / 4.0, 0.625, 0.5625 };

            return aspects.Aggregate(
                (current, next) => Math.Abs(current - (height / width)) < Math.Abs(next - (height / width)) ? current : next);
        }
        
        /// <summary>
        /// Shows a modal question. OK runs the bundled installer and blocks the UI thread until it
        /// exits, doing nothing if the file is absent. Cancel, or a closed box, shuts the
        /// application down only when CloseWithoutCodecs is set.
        /// </summary>
        protected void NoCodecs()
        {
            var result = MessageBox.Show(
                "Pro přehrávání televize je nutná přítomnost kodeků. Přejete si spustit instalaci přidružených kodeků?",
                "Chybějící kodeky.",
                MessageBoxButton.OKCancel,
                MessageBoxImage.Question);

            string program = "res/codec.pack.setup.exe";

            switch (result)
            {
                case MessageBoxResult.OK:
                {
                    if (File.Exists(program))
                    {
                        var process = new Process();
                        process.StartInfo.FileName = program;
                        process.Start();
                        process.WaitForExit();
                    }
                    break;
                }
                case MessageBoxResult.None:
                case MessageBoxResult.Cancel:
                    if (settings.CloseWithoutCodecs)
                    {
                        Application.Current.Dispatcher.InvokeShutdown();
                        Application.Current.MainWindow.Close();
                        break;
                    }
                    break;
            }
        }

        public MediaUriElement GetMediaPlayer()
        {
            return this.mediaPlayer;
        }

        public ClassSystem GetClassSystem()
        {
            return this.classSystem;
        }

        public ClassPlayer GetClassPlayer()
        {
            return this.classPlayer;
        }

        public ApplicationSettings GetApplicationSettings()
        {
            return this.settings;
        }

        public string GetAspectRatio()
        {
            return this.aspectRatio;
        }

        /// <summary>
        /// Anything other than "4:3", including null or the default, is stored as "16:9"; for
        /// example, "21:9" becomes "16:9". Returns the stored value.
        /// </summary>
        public string SetAspectRatio(string aspectRatio = "16:9")
        {
            switch (aspectRatio)
            {
                case "4:3":
                    this.aspectRatio = "4:3";
                break;
                case "16:9":
                default:
                    this.aspectRatio = "16:9";
                break;
            }
            
            return this.aspectRatio;
        }

        public void AspectResize()
        {
            double ratio;
            // Any other value, including null, returns without resizing.
            switch (aspectRatio)
            {
                case "4:3":
                    ratio = 4.0 / 3.0;
                    break;
                case "16:9":
                    ratio = 16.0 / 9.0;
                    break;
                default:
                    return;
            }

            // The largest rectangle of that ratio that fits the content, centred by the alignment
            // that SetPositionPlayer sets, with the picture stretched to fill it.
            double width = Math.Min(Window_GetWidth(), Window_GetHeight() * ratio);
            // Example: content of 1280 by 1024 at 16:9 gives a width of min(1280, 1820.4) = 1280
            // and a height of 720. At 4:3 in 1920 by 1080 it gives 1440 by 1080.
            double height = width / ratio;
            mediaPlayer.Width = width;
            mediaPlayer.Height = height;
            // Setting the maximum sizes as well keeps layout from growing the player beyond the
            // computed rectangle.
            mediaPlayer.MaxWidth = width;
            mediaPlayer.MaxHeight = height;
            mediaPlayer.Stretch = System.Windows.Media.Stretch.Fill;
        }

        public bool GetPreviewVideoMode()
        {
            return this.previewVideoMode;
        }

        public void SetPreviewVideoMode(bool isPreview)
        {
            this.previewVideoMode = isPreview;
        }

        /// <summary>
        /// Hides the browser while a page loads, so the layers beneath show through, then shows it
        /// and gives it focus. The work goes through the dispatcher so it runs on the UI thread.
        /// </summary>
        private void Browser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            if (e.IsLoading){
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.browser.Visibility = Visibility.Hidden;
                }));
            } else{
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.browser.Visibility = Visibility.Visible;
                    this.browser.Focus();
                }));
            }
        }

        private void Browser_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
        }
        
        private void Browser_ConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {

        }
        
        private void Browser_LoadError(object sender, LoadErrorEventArgs e)
        {

        }

        private void Browser_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void Browser_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Ignored while the right button is held down. A point inside the video rectangle, with
        /// the right and bottom edges excluded, toggles full screen and clears the text selection
        /// that the double-click made. Resuming the player and restoring focus happen for any
        /// double-click.
        /// </summary>
        private void Browser_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.RightButton != MouseButtonState.Pressed)
            {
                // Compared with the stored video rectangle, so that rectangle must be kept in the
                // same main-window coordinates.
                var ptClient = Mouse.GetPosition(Application.Current.MainWindow);
                var width = GetVideoWidth();
                var height = GetVideoHeight();
                var left = GetVideoLeft();
                var top = GetVideoTop();
                    
                if (ptClient.X >= left && ptClient.X < left + width &&
                    ptClient.Y >= top && ptClient.Y < top + height)
                {
                     classSystem.ToggleFullScreen();
                     browser.ExecuteScriptAsync(
                        "function clearTextSelection(){if(document.selection && document.selection.empty){document.selection.empty();}else if(window.getSelection){var sel=window.getSelection();sel.removeAllRanges();}};clearTextSelection();");                    
                }
                if (classPlayer.IsPlaying())
                {
                    mediaPlayer.Play();
                }
                
                this.browser.Focus();
            }
        }

        /// <summary>
        /// Repeats the layer order from the constructor's success path, with the logo below the
        /// player.
        /// </summary>
        private void Browser_Loaded(object sender, RoutedEventArgs e)
        {
            Panel.SetZIndex(canvasLogo, -1);
            Panel.SetZIndex(mediaPlayer, 1);
            this.browser.Visibility = Visibility.Visible;
        }

        private void MediaUriPlayer_MediaPositionChanged(object sender, EventArgs e)
        {
            // Reaching the duration stops the player; BeginInvoke runs Stop after this event
            // handler has returned.
            if (mediaPlayer.MediaPosition >= mediaPlayer.MediaDuration)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    mediaPlayer.Stop();
                }));
            }
        }

        private void MediaPlayer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The script is called only if preview mode was on before this click, and the mode
            // then flips. Starting from off, the first click only turns it on and the second calls
            // the script and turns it off.
            if (previewVideoMode )
            {
                browser.ExecuteScriptAsync("classSystem.VideoOnClick();");
            }

            previewVideoMode = !previewVideoMode;
        }


        public double Window_GetWidth()
        {
            if (ContentArea != null)
            {
                // Zero until the first layout pass has measured the grid.
                return ContentArea.ActualWidth;
            }
            return this.Width - 20*SystemParameters.BorderWidth; // = reasonable estimate for ActualWidth which is not known yet
        }

        public double Window_GetHeight()
        {
            if (ContentArea != null)
            {
                return ContentArea.ActualHeight;
            }
            return this.Height - SystemParameters.CaptionHeight - 20*SystemParameters.BorderWidth; // = reasonable estimate for ActualHeight which is not known yet
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var width = Window_GetWidth();
            var height = Window_GetHeight();
            
            e.Handled = true;
            

            // Maximizing goes back through Normal with no border and topmost, so the window covers
            // the screen without a caption. The size is then taken from the monitor's working area
            // instead of the content area.
            if (WindowState == WindowState.Maximized)
            {
            
                this.Visibility = Visibility.Collapsed;
                this.Topmost = true;
                this.WindowState = WindowState.Normal;
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
                this.Visibility = Visibility.Visible;

                var screen = Screen.FromHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle);
                Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);
                int currentMonitorWidth = screen.WorkingArea.Width;
                int currentMonitorHeight = screen.WorkingArea.Height;

                // Converts screen pixels to WPF's 96-per-inch units. At 144 DPI, a 2560-pixel-wide
                // area becomes about 1706.7 units; the Nearest ratio 0.5625 then gives a height of
                // 960.
                double dpiFactor = 96.0 / graphics.DpiX;
                graphics.Dispose();

                width = currentMonitorWidth * dpiFactor;
                height = currentMonitorHeight * dpiFactor;
                
                // Snaps the height to the nearest supported ratio times the width, truncated to a
                // whole number. A 1920 by 1040 working area at 96 DPI becomes 1920 by 1080.
                height = (int) (Nearest(height, width) * width);
            }
            
            // All three layers get the same size so they stay on top of one another.
            mediaPlayer.Width = width;
            mediaPlayer.Height = height;
            
            browser.Width = width;
            browser.Height = height;
            
            canvas.Width = width;
            canvas.Height = height;
            
            classPlayer.SetPositionPlayer(0, 0, 0, 0);
            // After the full-window layout, so that a chosen aspect ratio is kept.
            AspectResize();
            this.browser.Focus();
        }

        /// <summary>
        /// These accessors only store and return the video rectangle that Browser_MouseDoubleClick
        /// tests against.
        /// </summary>
        public double GetVideoWidth()
        {
            return videoWidth;
        }

        public void SetVideoWidth(double videoWidth)
        {
            this.videoWidth = videoWidth;
        }

        public double GetVideoHeight()
        {
            return videoHeight;
        }

        public void SetVideoHeight(double videoHeight)
        {
            this.videoHeight = videoHeight;
        }

        public double GetVideoLeft()
        {
            return videoLeft;
        }

        public void SetVideoLeft(double videoLeft)
        {
            this.videoLeft = videoLeft;
        }

        public double GetVideoTop()
        {
            return videoTop;
        }

        public void SetVideoTop(double videoTop)
        {
            this.videoTop = videoTop;
        }

        public void Window_SendKey(Key key)
        {
    
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F11 toggles full screen through the same ClassSystem call as a double-click on the
            // video.
            if (e.Key == Key.F11)
            {
                classSystem.ToggleFullScreen();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Exceptions while stopping or closing the player are swallowed so the CEF and
            // application shutdown below still run.
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    mediaPlayer.Stop();
                }));
                
                if (mediaPlayer != null)
                {
                    mediaPlayer.Close();
                }
            }
            catch (Exception)
            {
                // ignored
            }
            
            if (browser != null)
            {
                // CEF is shut down before the dispatcher and application, after the player has
                // been stopped.
                Cef.Shutdown();
            }

            Application.Current.Dispatcher.InvokeShutdown();
            Application.Current.Shutdown();
        }

        private void Browser_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
    }

}

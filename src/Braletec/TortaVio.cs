/*
 * Plays media in a Silverlight MediaElement and drives a hand-drawn control bar around it. Once
 * the control has loaded, InitializeEvent wires every handler. After that, state changes write a
 * status text, download progress widens a download bar, and timeline markers added when the media
 * opens move a played-progress bar. Pressing and dragging on either bar seeks by turning the
 * pointer's X offset into whole seconds, with IsLeftButtonPressed shared between the press, move
 * and release handlers. Both bar lengths come from the control's Width minus fixed margins, so
 * every position and seek calculation depends on that Width.
 */
namespace Braletec
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// 视频播放器
    /// </summary>
    public partial class TortaVio : UserControl
    {
        #region 字段

        /// <summary>
        /// 指示鼠标左键是否按下
        /// </summary>
        public bool IsLeftButtonPressed = false;

        /// <summary>
        /// 指示视频是否循环播放
        /// </summary>
        public bool IsLoop = false;

        #endregion

        #region 构造函数

        public TortaVio()
        {
            InitializeComponent();
            // Handler wiring happens in InitializeEvent once the control has loaded.
            this.Loaded += new RoutedEventHandler(TstringMovieControl_Loaded);
        }

        #endregion

        #region 事件处理

        private void TstringMovieControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitializeEvent();
        }

        private void InitializeEvent()
        {
            tbInfo.Text = string.Empty;
            // The volume slider stays invisible until the pointer enters it.
            VolumeSlider.Opacity = 0;
            this.VolumeSlider.MouseEnter += new MouseEventHandler(VolumeSlider_MouseEnter);
            this.VolumeSlider.MouseLeave += new MouseEventHandler(VolumeSlider_MouseLeave);
            // MediaOpened builds the markers whose MarkerReached events advance the played bar.
            this.TstringMovieObject.MediaOpened += new RoutedEventHandler(TstringMovieObject_MediaOpened);
            this.TstringMovieObject.DownloadProgressChanged += new RoutedEventHandler(TstringMovieObject_DownloadProgressChanged);
            this.TstringMovieObject.MarkerReached += new TimelineMarkerRoutedEventHandler(TstringMovieObject_MarkerReached);
            this.TstringMovieObject.MediaEnded += new RoutedEventHandler(TstringMovieObject_MediaEnded);
            this.TstringMovieObject.CurrentStateChanged += new RoutedEventHandler(TstringMovieObject_CurrentStateChanged);

            //控制面板
            this.ControlPlay.MouseLeftButtonDown += new MouseButtonEventHandler(ControlPlay_MouseLeftButtonDown);
            this.tMutedButton.MouseLeftButtonDown += new MouseButtonEventHandler(tMutedButton_MouseLeftButtonDown);
            // The play button and the ControlPlay text share one play/pause toggle.
            this.tPlayButton.MouseLeftButtonDown += new MouseButtonEventHandler(ControlPlay_MouseLeftButtonDown);
            this.tFullScreenButton.MouseLeftButtonDown += new MouseButtonEventHandler(tFullScreenButton_MouseLeftButtonDown);
            this.tLoop.MouseLeftButtonDown += tLoop_MouseLeftButtonDown;

            //播放进度拖动按钮
            this.TstringPlayState.MouseLeftButtonDown += new MouseButtonEventHandler(TstringPlayState_MouseLeftButtonDown);
            this.TstringPlayState.MouseMove += new MouseEventHandler(TstringPlayState_MouseMove);
            this.TstringPlayState.MouseLeftButtonUp += new MouseButtonEventHandler(TstringPlayState_MouseLeftButtonUp);
            // Both bars use the same seek handlers, and the X offset is measured against whichever
            // element raised the event.
            this.DownloadedPercent.MouseLeftButtonDown += new MouseButtonEventHandler(TstringPlayState_MouseLeftButtonDown);
            this.DownloadedPercent.MouseMove += new MouseEventHandler(TstringPlayState_MouseMove);
            this.DownloadedPercent.MouseLeftButtonUp += new MouseButtonEventHandler(TstringPlayState_MouseLeftButtonUp);

            //为全屏播放事件注册时间
            System.Windows.Application.Current.Host.Content.FullScreenChanged += new EventHandler(Content_FullScreenChanged);

            //为音量设置条注册事件；
            for (int i = 1; i <= 20; i++)
            {
                // Looks up rectangles named _1 to _20 and skips any name that is not found.
                Rectangle R = (Rectangle)this.FindName(string.Format("_{0}", i));
                if (R != null)
                {
                    R.MouseEnter += new MouseEventHandler(VolumeItem_MouseEnter);
                    // Leaving a rectangle runs the enter handler for it again, so the volume stays
                    // at the last rectangle touched.
                    R.MouseLeave += new MouseEventHandler(VolumeItem_MouseEnter);
                }
            }
        }

        /// <summary>
        /// Maps the player state to the status text; Playing and any other state clear it.
        /// </summary>
        void TstringMovieObject_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            switch (this.TstringMovieObject.CurrentState)
            {
                case MediaElementState.Buffering:
                    Info("Buffering");
                    break;
                case MediaElementState.Closed:
                    Info("Closed");
                    break;
                case MediaElementState.Opening:
                    Info("Opening");
                    break;
                case MediaElementState.Paused:
                    Info("Paused");
                    break;
                case MediaElementState.Playing:
                    Info(null);
                    break;
                case MediaElementState.Stopped:
                    Info("Stopped");
                    break;
                default:
                    Info(null);
                    break;
            }
        }

        private void tLoop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsLoop = !IsLoop;
            // Half opacity shows that looping is on.
            this.tLoop.Opacity = IsLoop ? .5 : 1;
        }

        private void TstringMovieObject_MediaEnded(object sender, RoutedEventArgs e)
        {
            // With looping on, the play/pause toggle acts on whatever state the player is in at
            // this point.
            if (IsLoop)
            {
                ControlPlay_MouseLeftButtonDown(sender, null);
            }
            // These resets run whether or not looping is on: rewind to zero, empty the played bar,
            // fill the download bar to full length and clear the percentage.
            tPlayButton.Opacity = 1;
            this.ControlPlay.Text = "重播";
            this.TstringPlayState.Width = 0;
            this.DownloadedPercent.Width = this.OffsetLoadedProcessBarLeng();
            this.TstringMovieObject.Position = new TimeSpan(0, 0, 0);
            this.TstringSliderLoadedPercentText.Text = string.Empty;
        }

        private void TstringMovieObject_DownloadProgressChanged(object sender, RoutedEventArgs e)
        {
            // DownloadProgress runs from 0 to 1. With Width 600 the bar length is 540, so 0.5
            // gives 270 px and "50%", and the int cast turns 0.999 into "99%".
            this.DownloadedPercent.Width = this.TstringMovieObject.DownloadProgress * this.OffsetLoadedProcessBarLeng();
            this.TstringSliderLoadedPercentText.Text = string.Format("{0}%", (int)(this.TstringMovieObject.DownloadProgress * 100));
        }

        private void TstringSliderBg_MouseLeave(object sender, MouseEventArgs e)
        {
            this.IsLeftButtonPressed = false;
        }

        private void TstringPlayState_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.IsLeftButtonPressed = false;
        }

        private void TstringPlayState_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsLeftButtonPressed)
            {
                double allsecond = this.TstringMovieObject.NaturalDuration.TimeSpan.TotalSeconds;
                this.TstringPlayState.Width = e.GetPosition(sender as UIElement).X;
                // Seconds = duration / bar length * X, truncated. With Width 600 (length 460), a
                // 230 s clip and X = 115, that is 57.5, so the seek goes to 57 s.
                this.TstringMovieObject.Position = new TimeSpan(0, 0, (int)(allsecond / this.OffsetLeng() * this.TstringPlayState.Width));
            }
        }

        private void TstringPlayState_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The first press sets the flag and seeks at once, so a plain click seeks without any
            // drag.
            if (!this.IsLeftButtonPressed)
            {
                this.IsLeftButtonPressed = true;
                double allsecond = this.TstringMovieObject.NaturalDuration.TimeSpan.TotalSeconds;
                this.TstringPlayState.Width = e.GetPosition(sender as UIElement).X;
                this.TstringMovieObject.Position = new TimeSpan(0, 0, (int)(allsecond / this.OffsetLeng() * this.TstringPlayState.Width));
            }
        }

        private void tFullScreenButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles browser full screen; the size change itself is applied in
            // Content_FullScreenChanged.
            System.Windows.Application.Current.Host.Content.IsFullScreen = !System.Windows.Application.Current.Host.Content.IsFullScreen;
            // FrameIframe is hidden while in full screen and shown again when leaving it.
            this.FrameIframe.Visibility = System.Windows.Application.Current.Host.Content.IsFullScreen ? Visibility.Collapsed : Visibility.Visible;
            this.tFullScreenButton.Opacity = System.Windows.Application.Current.Host.Content.IsFullScreen ? .5 : 1;
        }

        private void tMutedButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.TstringMovieObject.IsMuted = !this.TstringMovieObject.IsMuted;
            this.tMutedButton.Opacity = this.TstringMovieObject.IsMuted ? .5 : 1;
        }

        private void VolumeSlider_MouseLeave(object sender, MouseEventArgs e)
        {
            this.VolumeSlider.Opacity = 0;
        }

        private void VolumeSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            this.VolumeSlider.Opacity = 1;
        }

        private void Content_FullScreenChanged(object sender, EventArgs e)
        {
            if (System.Windows.Application.Current.Host.Content.IsFullScreen)
            {
                // In full screen GlobeFrame takes the host's actual size; otherwise it returns to
                // a fixed 600 by 400.
                this.GlobeFrame.Width = System.Windows.Application.Current.Host.Content.ActualWidth;
                this.GlobeFrame.Height = System.Windows.Application.Current.Host.Content.ActualHeight;
            }
            else
            {
                this.GlobeFrame.Width = 600;
                this.GlobeFrame.Height = 400;
            }
            // Sets the download bar to the full length derived from the control's Width, whatever
            // the actual progress.
            this.DownloadedPercent.Width = this.OffsetLoadedProcessBarLeng();
        }

        private void VolumeItem_MouseEnter(object sender, MouseEventArgs e)
        {
            Rectangle r = e.OriginalSource as Rectangle;
            if (r != null)
            {
                // The number comes from the rectangle's name, e.g. "_7" gives 7.
                var itemNumber = double.Parse(r.Name.Replace("_", ""));
                for (int i = 1; i <= 20; i++)
                {
                    Rectangle R = (Rectangle)this.FindName("_" + i);
                    if (R != null)
                    {
                        // Rectangles numbered at or above the hovered one are opaque and lower
                        // ones are dimmed to 0.2.
                        if (i >= itemNumber)
                        {
                            R.Opacity = 1; 
                        }
                        else
                        {
                            R.Opacity = .2;
                        }
                    }
                }
                // Volume = 1 - n/10, so n = 2 gives 0.8 and n = 10 gives 0.
                this.TstringMovieObject.Volume = 1 - itemNumber / 10;
            }
        }

        private void TstringMovieObject_MarkerReached(object sender, TimelineMarkerRoutedEventArgs e)
        {
            // The duration check avoids dividing by zero before the length is known.
            if (this.TstringMovieObject.NaturalDuration.TimeSpan.TotalSeconds > 0)
            {
                // Width = marker time * bar length / duration; a marker at 115 s in a 230 s clip
                // with length 460 gives 230 px.
                this.TstringPlayState.Width = e.Marker.Time.TotalSeconds * this.OffsetLeng() / this.TstringMovieObject.NaturalDuration.TimeSpan.TotalSeconds;
            }
        }

        private void TstringMovieObject_MediaOpened(object sender, RoutedEventArgs e)
        {
            double allsecond = this.TstringMovieObject.NaturalDuration.TimeSpan.TotalSeconds;
            // Adds one marker per pixel of the played bar, for i from 1 to length - 1.
            for (int i = 1; i < this.OffsetLeng(); i++)
            {
                TimelineMarker m = new TimelineMarker();
                double second = allsecond / this.OffsetLeng() * i;
                // Times are truncated to whole seconds. With length 460 and 230 s, i = 1 gives 0 s
                // and i = 2 gives 1 s, so neighbouring markers can share a second.
                m.Time = new TimeSpan(0, 0, (int)(second));
                // The text keeps the untruncated second value.
                m.Text = second.ToString();
                m.Type = "Slider";
                this.TstringMovieObject.Markers.Add(m);
            }
        }

        private void ControlPlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only Paused, Playing and Stopped are handled; in Buffering, Opening or Closed a
            // click does nothing.
            switch (this.TstringMovieObject.CurrentState)
            {
                case MediaElementState.Paused:
                    this.TstringMovieObject.Play();
                    tPlayButton.Opacity = 1;
                    this.ControlPlay.Text = "播放";
                    // Passing an empty string makes Info clear the status line.
                    Info(string.Empty);
                    break;
                case MediaElementState.Playing:
                    this.TstringMovieObject.Pause();
                    tPlayButton.Opacity = 0.5;
                    this.ControlPlay.Text = "暂停";
                    Info("暂停");
                    break;
                case MediaElementState.Stopped:
                    this.TstringMovieObject.Play();
                    tPlayButton.Opacity = 1;
                    this.ControlPlay.Text = "播放";
                    break;
            }
        }

        #endregion

        #region 自定义方法

        /// <summary>
        /// 下载进程条总长度
        /// </summary>
        /// <returns></returns>
        private double OffsetLoadedProcessBarLeng()
        {
            // The download bar is the control Width less 60 px, e.g. 600 gives 540. This needs
            // Width set explicitly, because an unset Width is NaN.
            return this.Width - 60;
        }

        /// <summary>
        /// 播放进程条总长度
        /// </summary>
        /// <returns></returns>
        private double OffsetLeng()
        {
            // The played bar is the control Width less 140 px, e.g. 600 gives 460. The same value
            // sets the marker count and the seek scale.
            return this.Width - 140;
        }

        private void Info(string Information)
        {
            // Null and empty input both clear the status text.
            if (string.IsNullOrEmpty(Information))
            {
                this.tbInfo.Text = string.Empty;
            }
            else
            {
                this.tbInfo.Text = Information;
            }
        }
        #endregion
    }
}

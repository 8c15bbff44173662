// Stand-in for Silverlight's controls and media (System.Windows.Controls, System.Windows.Media): the members
// that TortaVio calls. The MediaElement reads its file's length with TagLibSharp; no picture or sound is made.
namespace System.Windows.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }
    }

    public class Grid : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = string.Empty;
    }

    public class MediaElement : FrameworkElement
    {
        private Uri source;
        private TimeSpan position;
        private TimeSpan end;

        /// <summary>
        /// Opens the video: relative to where the app is served from, once the handler that set it has returned.
        /// </summary>
        public Uri Source
        {
            get { return this.source; }
            set
            {
                this.source = value;
                this.SetState(MediaElementState.Opening);
                Deployment.Current.Dispatcher.BeginInvoke(this.Open);
            }
        }

        public MediaElementState CurrentState { get; private set; }
        public Duration NaturalDuration { get; private set; }

        public TimeSpan Position
        {
            get { return this.position; }
            set { this.position = value < TimeSpan.Zero ? TimeSpan.Zero : value > this.end ? this.end : value; }
        }

        public double DownloadProgress { get; private set; }
        public double Volume { get; set; } = 0.5;
        public bool IsMuted { get; set; }
        public TimelineMarkerCollection Markers { get; } = new TimelineMarkerCollection();
        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler DownloadProgressChanged;
        public event RoutedEventHandler MediaEnded;
        public event RoutedEventHandler CurrentStateChanged;
        public event TimelineMarkerRoutedEventHandler MarkerReached;

        public void Play()
        {
            this.SetState(MediaElementState.Playing);
        }

        public void Pause()
        {
            this.SetState(MediaElementState.Paused);
        }

        /// <summary>
        /// Time passes: while playing, the position moves on, each marker passed is reached, and at the end it pauses.
        /// </summary>
        internal void Advance(TimeSpan time)
        {
            if (this.CurrentState != MediaElementState.Playing)
            {
                return;
            }
            TimeSpan from = this.position;
            this.Position = from + time;
            foreach (TimelineMarker marker in this.Markers.Where(m => m.Time > from && m.Time <= this.position).OrderBy(m => m.Time).ToList())
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => this.MarkerReached?.Invoke(this, new TimelineMarkerRoutedEventArgs { OriginalSource = this, Marker = marker }));
            }
            if (this.position == this.end)
            {
                this.Pause();
                this.Raise(e => this.MediaEnded?.Invoke(this, e));
            }
        }

        private void Open()
        {
            try
            {
                using (TagLib.File file = TagLib.File.Create(new Uri(Application.Current.Host.Source, this.source).LocalPath))
                {
                    this.end = file.Properties.Duration;
                }
            }
            catch (Exception)
            {
                // A missing file, or one that is no media, leaves it closed.
                this.SetState(MediaElementState.Closed);
                // Silverlight would also raise MediaFailed here. This stub declares no such event,
                // so only the Closed state reports the failure.
                return;
            }
            // Progress jumps straight to 1 with a single DownloadProgressChanged, whereas
            // Silverlight raises that event repeatedly as the file arrives.
            this.DownloadProgress = 1;
            this.Raise(e => this.DownloadProgressChanged?.Invoke(this, e));
            this.NaturalDuration = new Duration(this.end);
            this.Raise(e => this.MediaOpened?.Invoke(this, e));
            // Plays as soon as the file opens. There is no AutoPlay property to turn this off;
            // Silverlight has one, true by default.
            this.Play();
        }

        private void SetState(MediaElementState state)
        {
            this.CurrentState = state;
            this.Raise(e => this.CurrentStateChanged?.Invoke(this, e));
        }

        private void Raise(Action<RoutedEventArgs> raise)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => raise(new RoutedEventArgs { OriginalSource = this }));
        }
    }
}

namespace System.Windows.Media
{
    using System;
    using System.Collections.Generic;

    public delegate void TimelineMarkerRoutedEventHandler(object sender, TimelineMarkerRoutedEventArgs e);

    /// <summary>
    /// Silverlight's enum also has Individualizing and AcquiringLicense, which this stub lacks.
    /// </summary>
    public enum MediaElementState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped
    }

    public class TimelineMarker
    {
        public TimeSpan Time { get; set; }
        public string Text { get; set; }
        public string Type { get; set; }
    }

    public class TimelineMarkerCollection : List<TimelineMarker>
    {
    }

    public class TimelineMarkerRoutedEventArgs : RoutedEventArgs
    {
        public TimelineMarker Marker { get; internal set; }
    }
}

// Stand-in for Silverlight's runtime (System.Windows and its Input, Shapes, Interop and Browser namespaces):
// the members that TortaVio, App and their generated parts call. Nothing is drawn or laid out.
namespace System.Windows
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Xml.Linq;

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Only X is kept, whereas Silverlight's Point also has Y.
    /// </summary>
    public struct Point
    {
        public double X { get; internal set; }
    }

    /// <summary>
    /// The media's length; until it is known (default), TimeSpan throws.
    /// </summary>
    public struct Duration
    {
        private TimeSpan? timeSpan;

        public Duration(TimeSpan timeSpan)
        {
            this.timeSpan = timeSpan;
        }

        public TimeSpan TimeSpan => this.timeSpan ?? throw new InvalidOperationException("The duration is Automatic and has no TimeSpan.");

        public override string ToString() => this.timeSpan?.ToString() ?? "Automatic";
    }

    /// <summary>
    /// Queues what is begun here; the plug-in runs the queue after each input.
    /// </summary>
    public class Dispatcher
    {
        internal readonly Queue<Action> Queue = new Queue<Action>();

        /// <summary>
        /// Returns nothing, unlike Silverlight, which returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action action) => this.Queue.Enqueue(action);
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class UIElement
    {
        internal UIElement Parent;
        public double Opacity { get; set; } = 1;
        public Visibility Visibility { get; set; }
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseEventHandler MouseMove;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;

        internal void Raise(string name, MouseButtonEventArgs e)
        {
            Delegate handler = name == "MouseEnter" ? this.MouseEnter : name == "MouseLeave" ? this.MouseLeave : name == "MouseMove" ? this.MouseMove
                : name == "MouseLeftButtonDown" ? (Delegate)this.MouseLeftButtonDown : this.MouseLeftButtonUp;
            (handler as MouseEventHandler)?.Invoke(this, e);
            (handler as MouseButtonEventHandler)?.Invoke(this, e);
        }
    }

    public class FrameworkElement : UIElement
    {
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public string Name { get; set; }
        public event RoutedEventHandler Loaded;

        /// <summary>
        /// Looks only in Names, which LoadComponent fills on the loaded component. On any other
        /// element this gives null, whereas Silverlight searches the element's namescope.
        /// </summary>
        public object FindName(string name)
        {
            object element;
            this.Names.TryGetValue(name, out element);
            return element;
        }

        internal void RaiseLoaded()
        {
            this.Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public UIElement RootVisual { get; set; }
        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Reads the XAML page "/ASSEMBLY;component/PATH" into the component: its attributes, and each child
        /// element as the stand-in's type of that name. Property elements (a dot in the name) only style and lay out.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            using (var stream = Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]))
            {
                Load(component, component, XDocument.Load(stream).Root);
            }
        }

        internal void RaiseStartup()
        {
            this.Startup?.Invoke(this, new StartupEventArgs());
        }

        internal void RaiseExit()
        {
            this.Exit?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            this.UnhandledException?.Invoke(this, e);
        }

        private static void Load(object component, object target, XElement element)
        {
            // An attribute that matches no property or event is skipped without error, whereas
            // Silverlight's XAML parser throws.
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name != "{http://schemas.microsoft.com/winfx/2006/xaml}Class"))
            {
                string name = attribute.Name.LocalName;
                PropertyInfo property = target.GetType().GetProperty(name);
                EventInfo handler = target.GetType().GetEvent(name);
                if (name == "Name")
                {
                    ((FrameworkElement)component).Names[attribute.Value] = target;
                }
                if (property != null)
                {
                    Type type = property.PropertyType;
                    property.SetValue(target, type == typeof(Uri) ? new Uri(attribute.Value, UriKind.RelativeOrAbsolute)
                        : type.IsEnum ? Enum.Parse(type, attribute.Value)
                        : Convert.ChangeType(attribute.Value, type, CultureInfo.InvariantCulture));
                }
                else if (handler != null)
                {
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, component, attribute.Value));
                }
            }
            foreach (XElement childElement in element.Elements().Where(e => !e.Name.LocalName.Contains(".")))
            {
                UIElement child = (UIElement)Activator.CreateInstance(typeof(UIElement).Assembly.GetTypes().First(t => t.Name == childElement.Name.LocalName && typeof(UIElement).IsAssignableFrom(t)));
                child.Parent = (UIElement)target;
                if (target is Grid)
                {
                    ((Grid)target).Children.Add(child);
                }
                else
                {
                    ((UserControl)target).Content = child;
                }
                Load(component, child, childElement);
            }
        }
    }
}

namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        internal double X;

        /// <summary>
        /// No layout is computed: the position is the X that the pointer was put at on the element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return new Point { X = this.X };
        }
    }

    /// <summary>
    /// There is no Handled property, so every element under the pointer gets each button event. In
    /// Silverlight, bubbling stops once a handler sets Handled.
    /// </summary>
    public class MouseButtonEventArgs : MouseEventArgs
    {
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
    }
}

namespace System.Windows.Interop
{
    using System;

    public class SilverlightHost
    {
        public Content Content { get; } = new Content();
        /// <summary>
        /// The plug-in sets this to the site folder with a trailing separator, so relative sources
        /// resolve inside that folder. Silverlight gives the address of the application package
        /// instead.
        /// </summary>
        public Uri Source { get; internal set; }
    }

    /// <summary>
    /// The plug-in's area: the screen's size while full screen, else the size that the page gives it.
    /// </summary>
    public class Content
    {
        private bool isFullScreen;

        public bool IsFullScreen
        {
            get { return this.isFullScreen; }
            set
            {
                // Takes effect at any time, whereas Silverlight ignores a switch to full screen
                // unless it comes from a user action such as a click.
                this.isFullScreen = value;
                Deployment.Current.Dispatcher.BeginInvoke(() => this.FullScreenChanged?.Invoke(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// These sizes are fixed, whereas Silverlight reports the real screen and page area.
        /// </summary>
        public double ActualWidth => this.isFullScreen ? 1280 : 600;
        public double ActualHeight => this.isFullScreen ? 720 : 400;

        public event EventHandler FullScreenChanged;
    }
}

namespace System.Windows.Browser
{
    using System;

    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    /// <summary>
    /// The page's window; its script engine is not rebuilt: a script is written to standard error,
    /// as a browser's console shows an uncaught error.
    /// </summary>
    public class HtmlWindow
    {
        public object Eval(string code)
        {
            Console.Error.WriteLine(code);
            return null;
        }
    }
}

// Stand-in for Silverlight's browser plug-in: it creates and starts the app, and hands it the pointer,
// the left button and the passing of time. An exception from a handler goes to the app's UnhandledException.
namespace Silverlight
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class Plugin
    {
        private readonly Application app;

        /// <summary>
        /// The element under the pointer, then its parents.
        /// </summary>
        private List<UIElement> under = new List<UIElement>();

        private double x;

        /// <summary>
        /// Creates the app, served from the folder site, raises Startup, shows RootVisual and raises its Loaded.
        /// </summary>
        public Plugin(Func<Application> create, string site)
        {
            this.app = create();
            this.app.Host.Source = new Uri(Path.GetFullPath(site) + Path.DirectorySeparatorChar);
            this.Call(this.app.RaiseStartup);
            this.Call(((FrameworkElement)this.app.RootVisual).RaiseLoaded);
            this.Run();
        }

        public static IEnumerable<UIElement> Children(UIElement element)
        {
            if (element is UserControl)
            {
                return new[] { ((UserControl)element).Content };
            }
            return element is Grid ? ((Grid)element).Children : Enumerable.Empty<UIElement>();
        }

        /// <summary>
        /// The pointer goes onto the element named name, x pixels from its left edge; false if there is none.
        /// </summary>
        public bool Move(string name, double x)
        {
            UIElement element = ((FrameworkElement)this.app.RootVisual).FindName(name) as UIElement;
            if (element == null)
            {
                return false;
            }
            List<UIElement> chain = new List<UIElement>();
            for (UIElement e = element; e != null; e = e.Parent)
            {
                chain.Add(e);
            }
            this.Raise(this.under.Except(chain), "MouseLeave");
            List<UIElement> entered = chain.Except(this.under).ToList();
            this.under = chain;
            this.x = x;
            this.Raise(entered, "MouseEnter");
            this.Raise(chain, "MouseMove");
            return true;
        }

        public void Down()
        {
            this.Raise(this.under, "MouseLeftButtonDown");
        }

        public void Up()
        {
            this.Raise(this.under, "MouseLeftButtonUp");
        }

        public void Wait(double seconds)
        {
            foreach (MediaElement media in Tree(this.app.RootVisual).OfType<MediaElement>())
            {
                this.Call(() => media.Advance(TimeSpan.FromSeconds(seconds)));
            }
            this.Run();
        }

        public void Exit()
        {
            this.Call(this.app.RaiseExit);
            this.Run();
        }

        private static IEnumerable<UIElement> Tree(UIElement element)
        {
            return new[] { element }.Concat(Children(element).SelectMany(Tree));
        }

        private void Raise(IEnumerable<UIElement> elements, string name)
        {
            MouseButtonEventArgs e = new MouseButtonEventArgs { OriginalSource = this.under.FirstOrDefault(), X = this.x };
            foreach (UIElement element in elements.ToList())
            {
                this.Call(() => element.Raise(name, e));
            }
            this.Run();
        }

        private void Run()
        {
            Queue<Action> queue = Deployment.Current.Dispatcher.Queue;
            while (queue.Count > 0)
            {
                this.Call(queue.Dequeue());
            }
        }

        /// <summary>
        /// Calls the app; what it throws goes to its UnhandledException, and on up if left unhandled.
        /// </summary>
        private void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = exception };
                this.app.RaiseUnhandledException(e);
                if (!e.Handled)
                {
                    throw;
                }
            }
        }
    }
}

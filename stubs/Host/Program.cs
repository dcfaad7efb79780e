// The phone itself, as a console program: it launches the app as the phone does (a UI thread with its dispatcher, the
// install folder as the current folder, App constructed, Launching, the manifest's default page) and passes on its
// user's input, one command a line (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Coding4Fun.Phone.Controls;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Host
{
    public static class Program
    {
        static Timelapse2.App app;

        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i]] = args[i + 1];
            if (options.ContainsKey("--store"))
                PhoneDevice.StoreFolder = Path.GetFullPath(options["--store"]);
            Directory.CreateDirectory(PhoneDevice.StoreFolder);
            if (options.ContainsKey("--camera"))
                PhoneDevice.CameraFolder = Path.GetFullPath(options["--camera"]);
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            var services = new Services.LoopbackServices(Path.Combine(Path.GetDirectoryName(PhoneDevice.StoreFolder), "Server"), options.ContainsKey("--uploads-off") ? options["--uploads-off"] : null);
            services.Answered += Deployment.Current.Dispatcher.KeepBusy;
            // Requests to these four addresses go to the loopback services, which keep only each
            // request's path and query (see Loopback.Create), where the phone would reach the
            // named hosts over the network.
            foreach (var prefix in new[] { "https://share.example", "https://photo-storage.example", "https://api-ssl.bitly.com", "https://apis.live.net" })
                WebRequest.RegisterPrefix(prefix, new Loopback(services.Address));
            PhoneDevice.Input = () =>
            {
                var line = Console.ReadLine();
                if (line != null)
                    Console.WriteLine("> " + line);
                return line;
            };

            var dispatcher = Deployment.Current.Dispatcher;
            dispatcher.Attach();
            dispatcher.Run(() => app = new Timelapse2.App());
            dispatcher.Run(() => PhoneApplicationService.Current.RaiseLaunching());
            var page = XDocument.Load("WMAppManifest.xml").Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            app.RootFrame.Navigate(new Uri("/" + page, UriKind.Relative));
            dispatcher.Settle();

            string command;
            while ((command = PhoneDevice.ReadLine()) != null)
            {
                if (command.Trim().Length == 0)
                    continue;
                dispatcher.Run(() =>
                {
                    try
                    {
                        Execute(command.Trim());
                    }
                    catch (CommandException ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                });
                dispatcher.Settle();
            }
            Close();
            return 0;
        }

        static PhoneApplicationFrame Frame
        {
            get { return app.RootFrame; }
        }

        static void Close()
        {
            var dispatcher = Deployment.Current.Dispatcher;
            dispatcher.Run(() => Frame.Leave(null, null, System.Windows.Navigation.NavigationMode.Back));
            dispatcher.Run(() => PhoneApplicationService.Current.RaiseClosing());
            dispatcher.Settle();
            Console.WriteLine("Closed");
            Environment.Exit(0);
        }

        static void Execute(string line)
        {
            var words = line.Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            var parts = rest.Split(' ');
            var page = Frame.Page;
            switch (words[0])
            {
                case "show":
                    Show(page);
                    break;
                case "tap":
                    Tap(Find(page, parts[0]), parts.Length > 2 ? new Point(double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture)) : (Point?)null);
                    break;
                case "flick":
                    var target = Find(page, parts[0]);
                    Listener(target).RaiseFlick(target, new FlickGestureEventArgs(double.Parse(parts[1], CultureInfo.InvariantCulture)));
                    break;
                case "select":
                    var list = Find(page, parts[0]) as Selector;
                    if (list == null)
                        throw new CommandException(parts[0] + " is no list");
                    list.SelectedIndex = int.Parse(parts[1]);
                    break;
                case "set":
                    var element = Find(page, parts[0]);
                    var value = rest.Substring(parts[0].Length).Trim();
                    if (element is TimeSpanPicker)
                        ((TimeSpanPicker)element).Value = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
                    else if (element is TextBox)
                        ((TextBox)element).Text = value;
                    else
                        throw new CommandException(parts[0] + " takes no text");
                    break;
                case "appbar":
                    var bar = page.ApplicationBar;
                    var item = bar == null ? null : bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>()).FirstOrDefault(b => b.Text == rest);
                    if (item == null)
                        throw new CommandException("No application bar item " + rest);
                    item.RaiseClick();
                    break;
                case "back":
                    if (Frame.CanGoBack)
                        Frame.GoBack();
                    else
                        Close();
                    break;
                case "shutter":
                    CameraButtons.PressShutter();
                    break;
                case "orient":
                    page.ChangeOrientation((PageOrientation)Enum.Parse(typeof(PageOrientation), rest));
                    break;
                case "wait":
                    Deployment.Current.Dispatcher.Advance(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                    break;
                case "toast":
                    if (ToastPrompt.Last == null)
                        throw new CommandException("No toast is shown");
                    ToastPrompt.Last.RaiseTap();
                    break;
                // The same App and page objects live on through Deactivated and Activated, as when
                // the phone resumes an app it kept in memory; the phone may instead end the
                // process, and the app is then built anew and must restore its state.
                case "switch":
                    Frame.Leave(null, null, System.Windows.Navigation.NavigationMode.New);
                    Console.WriteLine("Deactivated");
                    PhoneApplicationService.Current.RaiseDeactivated();
                    Console.WriteLine("Activated");
                    PhoneApplicationService.Current.RaiseActivated();
                    Frame.Enter(page, page.Address, System.Windows.Navigation.NavigationMode.Back);
                    break;
                case "quit":
                    Close();
                    break;
                default:
                    throw new CommandException("Unknown command: " + line);
            }
        }

        static void Tap(FrameworkElement element, Point? point)
        {
            // A button gets only its Click here, and its gesture listener is not raised, while a
            // real touch on the phone also reaches gesture listeners and Tap events.
            if (element is Button)
            {
                ((Button)element).RaiseClick();
                return;
            }
            var centre = new Point(double.IsNaN(element.Width) ? 0 : element.Width / 2, double.IsNaN(element.Height) ? 0 : element.Height / 2);
            Listener(element).RaiseTap(element, new GestureEventArgs { Position = point ?? centre });
        }

        static GestureListener Listener(FrameworkElement element)
        {
            var listener = GestureService.GetGestureListener(element);
            if (listener == null)
                throw new CommandException("Nothing listens to gestures on " + element.Name);
            return listener;
        }

        /// <summary>
        /// Finds an element that is shown: it and all its parents visible.
        /// </summary>
        static FrameworkElement Find(FrameworkElement root, string name)
        {
            var found = Walk(root).OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
            if (found == null)
                throw new CommandException("No element named " + name);
            return found;
        }

        static IEnumerable<object> Children(object element)
        {
            if (element is Panel)
                return ((Panel)element).Children;
            if (element is UserControl)
                return new object[] { ((UserControl)element).Content };
            if (element is ContentControl && ((ContentControl)element).Content is UIElement)
                return new object[] { ((ContentControl)element).Content };
            return new object[0];
        }

        static IEnumerable<object> Walk(object element)
        {
            return !Shown(element) ? new object[0] : new[] { element }.Concat(Children(element).SelectMany(Walk));
        }

        /// <summary>
        /// Laid out, so it can be touched even where its opacity hides it.
        /// </summary>
        static bool Shown(object element)
        {
            var ui = element as UIElement;
            return ui != null && ui.Visibility == Visibility.Visible;
        }

        static bool Visible(object element)
        {
            return Shown(element) && ((UIElement)element).Opacity > 0;
        }

        static void Show(PhoneApplicationPage page)
        {
            Console.WriteLine("Page: " + page.Address.OriginalString);
            foreach (var line in Describe(page))
                Console.WriteLine("  " + line);
            var bar = page.ApplicationBar;
            if (bar != null && bar.IsVisible)
                Console.WriteLine("  ApplicationBar: " + string.Join(" | ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(b => "[" + b.Text + "]").Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => m.Text))));
            var progress = SystemTray.ProgressIndicator;
            if (SystemTray.IsVisible && progress != null && progress.IsVisible)
                Console.WriteLine("  ProgressIndicator: " + progress.Text);
        }

        /// <summary>
        /// A line for each visible element that has a name or shows something, its items under it.
        /// </summary>
        static IEnumerable<string> Describe(object element)
        {
            if (!Visible(element))
                yield break;
            var framework = (FrameworkElement)element;
            var details = Details(framework);
            if (!string.IsNullOrEmpty(framework.Name) || details.Length > 0)
                yield return (element.GetType().Name + " " + framework.Name + " " + details).Replace("  ", " ").Trim();
            if (element is ItemsControl && !(element is ListPicker))
                foreach (var item in ((ItemsControl)element).ItemViews())
                    yield return "  - " + string.Join(" | ", Describe(item));
            foreach (var child in Children(element))
                foreach (var line in Describe(child))
                    yield return line;
        }

        static string Details(FrameworkElement element)
        {
            var parts = new List<string>();
            if (element is TextBlock && ((TextBlock)element).Text.Length > 0)
                parts.Add("\"" + ((TextBlock)element).Text + "\"");
            if (element is TextBox)
                parts.Add("text=\"" + ((TextBox)element).Text + "\"");
            if (element is ContentControl && ((ContentControl)element).Content is string)
                parts.Add("\"" + ((ContentControl)element).Content + "\"");
            if (element is Control && !((Control)element).IsEnabled)
                parts.Add("(disabled)");
            var image = element is Image ? ((Image)element).Source as BitmapSource : null;
            if (image != null && image.PixelWidth > 0)
                parts.Add(image.PixelWidth + "x" + image.PixelHeight);
            if (element is ProgressBar)
                parts.Add(((ProgressBar)element).IsIndeterminate ? "(busy)" : ((ProgressBar)element).Value + "/" + ((ProgressBar)element).Maximum);
            if (element is TimeSpanPicker)
                parts.Add(string.Format("{0}", ((TimeSpanPicker)element).Value));
            if (element is ListPicker)
            {
                var picker = (ListPicker)element;
                var views = picker.ItemViews().ToList();
                parts.Add("[" + string.Join(", ", views.Select((v, i) => (i == picker.SelectedIndex ? "*" : "") + string.Join(" ", Describe(v)))) + "]");
            }
            if (element.Margin != new Thickness())
                parts.Add("margin=" + element.Margin.Left + "," + element.Margin.Top);
            return string.Join(" ", parts);
        }
    }

    /// <summary>
    /// Sends the app's requests for its servers' addresses to the loopback services instead.
    /// </summary>
    class Loopback : IWebRequestCreate
    {
        readonly Uri services;

        public Loopback(Uri services)
        {
            this.services = services;
        }

        public WebRequest Create(Uri uri)
        {
            Deployment.Current.Dispatcher.KeepBusy();
            return WebRequest.CreateDefault(new Uri(services, uri.PathAndQuery));
        }
    }

    class CommandException : Exception
    {
        public CommandException(string message) : base(message)
        {
        }
    }
}

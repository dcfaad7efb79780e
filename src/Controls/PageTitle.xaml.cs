/*
 * Header control whose Title dependency property defaults to "not set"; the constructor makes the
 * control its own DataContext, so its XAML can bind straight to Title.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Timelapse2.Controls
{
    public partial class PageTitle : UserControl
    {
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(PageTitle), new PropertyMetadata("not set"));



        public PageTitle()
        {
            InitializeComponent();
            DataContext = this;
        }
    }
}

/*
 * Picks a content template from the content itself: every content change calls SelectTemplate,
 * which subclasses override, and the base version returns null, leaving no template.
 */
namespace Timelapse2
{
    using System.Windows;
    using System.Windows.Controls;

    public abstract class DataTemplateSelector : ContentControl
    {
        public virtual DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return null;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            ContentTemplate = SelectTemplate(newContent, this);
        }
    }
}

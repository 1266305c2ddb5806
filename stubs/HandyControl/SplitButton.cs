// Stand-in for HandyControl's SplitButton: a button that opens its DropDownContent below itself
// and closes it again when a menu item in it is clicked.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace HandyControl.Controls
{
    public class SplitButton : Button
    {
        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(nameof(DropDownContent),
            typeof(object), typeof(SplitButton), new PropertyMetadata(null));

        private readonly Popup dropDown = new Popup { Placement = PlacementMode.Bottom, StaysOpen = false };

        public SplitButton()
        {
            dropDown.PlacementTarget = this;
            dropDown.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((sender, e) => dropDown.IsOpen = false));
        }

        public object DropDownContent
        {
            get => GetValue(DropDownContentProperty);
            set => SetValue(DropDownContentProperty, value);
        }

        protected override void OnClick()
        {
            base.OnClick();
            dropDown.Child = DropDownContent as UIElement;
            dropDown.IsOpen = dropDown.Child != null;
        }
    }
}

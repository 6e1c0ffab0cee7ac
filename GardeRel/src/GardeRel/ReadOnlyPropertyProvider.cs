/*
 * Registers an attached Boolean IsReadOnly property, default false, which XAML or code can set on
 * any UIElement through the static Set and Get pair.
 */
using System;
using System.Windows;

namespace GardeRel
{
    class ReadOnlyPropertyProvider
    {
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.RegisterAttached("IsReadOnly", typeof(Boolean), typeof(ReadOnlyPropertyProvider), new PropertyMetadata(false));
        public static void SetIsReadOnly(UIElement element, Boolean value)
        {
            element.SetValue(IsReadOnlyProperty, value);
        }
        public static Boolean GetIsReadOnly(UIElement element)
        {
            return (Boolean)element.GetValue(IsReadOnlyProperty);
        }
    }
}

/*
 * Wraps one value of type T in a dependency property named Value so it can serve as a two-way
 * binding source for indicator parameters. Number reads it as an int, with booleans giving 1 or 0.
 */
using System;
using System.Windows;

namespace TechLine.Components.Base
{
    /// <summary>
    /// 設定繫結型態的基本類別
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseProperty<T> : DependencyObject
    {
        public static DependencyProperty ValueProperty;

        public BaseProperty(T val)
        {
            // The property is registered once per closed generic type, using the first instance's
            // value as its default; later instances set Value instead.
            if (ValueProperty == null)
            {

                ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(BaseProperty<T>),
                                                new FrameworkPropertyMetadata(val,
                                                    FrameworkPropertyMetadataOptions.AffectsRender));
            }
            else
                Value = val;

        }

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// 回傳數字
        /// </summary>
        public int Number
        {
            get
            {
                if (Value is Boolean)
                    if (Convert.ToBoolean(this.Value))
                        return 1;
                    else
                        return 0;
                else
                    return Convert.ToInt32(Value);
            }

        }
    }
}

/*
 * Describes one editable indicator parameter: the type code that selects the editor BaseSetting
 * creates, plus its label, combo items, binding and integer bounds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;

namespace TechLine.Components.Base
{
    public class ParamControl : FrameworkElement
    {
        public int type { get; set; }
        public string Title { get; set; }
        public string comboList { get; set; }
        public Binding bindObj { get; set; }
        public int bindValMax { get; set; }
        public int bindValMin { get; set; }

        public ParamControl()
        {
            type = 0;
        }
    }
}

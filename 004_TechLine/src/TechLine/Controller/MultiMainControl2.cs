/*
 * Subclass that only forwards the binding name to the MultiMainControl constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace TechLine.Controller
{
    public partial class MultiMainControl2 : MultiMainControl
    {
        public MultiMainControl2(string GlogbalBindingName)
            : base(GlogbalBindingName)
        {
        }
    }
}

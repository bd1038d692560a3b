using System;
using System.Windows.Controls;
using System.Windows.Media;
using I4Framework;
using TechLine.Controller;
using TechLine.DrawLine;

namespace TechLine.Components.Base
{
    /// <summary>
    /// 下單線基底 (TechOrder2 GoldenLine 等)
    /// </summary>
    public class BaseLineClass : UserControl, OrderLineInterface
    {
        protected BaseControl m_tech;
        protected MultiMainControl mainCtrl;

        /// <summary>
        /// A new 32-character hex GUID (format "N", no hyphens) is made per instance and never
        /// changes, so each line keeps a distinct key for its whole life.
        /// </summary>
        public String m_unicode { get; } = Guid.NewGuid().ToString("N");

        public virtual void setComponent(BaseControl techcontrol, MultiMainControl control, Brush color)
        {
            m_tech = techcontrol;
            mainCtrl = control;
        }

        public virtual void TC_DrawLine() { }

        /// <summary>
        /// Detaches from the parent only when that parent is a Panel, then drops both controller
        /// references; members that use m_tech or mainCtrl must not run after close.
        /// </summary>
        public virtual void TC_Close()
        {
            (Parent as Panel)?.Children.Remove(this);
            mainCtrl = null;
            m_tech = null;
        }

        protected void SetCustomCur(string file)
        {
            Image img = new Image() { Source = Func.GetBitmapImage(this, file, true, true), Width = 25, Height = 25 };
            Cursor = I4Framework.Utilities.CursorHelper.CreateCursor(new Grid() { Children = { img } }, 0, 0, 96, 96);
        }
    }
}

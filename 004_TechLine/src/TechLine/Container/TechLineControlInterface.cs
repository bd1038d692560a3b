using System.Windows;

using TechLine.Components;
using TechLine.Components.Base;

namespace TechLine.Container
{
    public interface TechLineControlInterface
    {
        /// <summary>
        /// 目前容器模式(0:靜態, 1:動態), 用來決定內容及容器的畫面模式
        /// itype 值為 TechLineControl.STATIC 或 TechLineControl.DYNAMIC.,
        /// </summary>
        int itype { get; set; }

        /// <summary>
        /// 游標目前所在K棒位置
        /// </summary>
        int GetMouseIdx { get; }

        /// <summary>
        /// These handlers take no event arguments, so any pointer state must come from the
        /// implementation.
        /// </summary>
        void canvas_MouseEnter();
        void canvas_MouseLeave();
        void canvas_MouseMove();
        /// <summary>
        /// 把游標線移到滑鼠目前位置
        /// </summary>
        void showCross(bool m_visible, bool isDrag = false);
    }
}

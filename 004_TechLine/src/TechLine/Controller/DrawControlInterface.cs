using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using I4Framework;

using TechLine.Container;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.DrawLine;

using System.Windows.Controls;

namespace TechLine.Controller
{
    /// <summary>
    /// Contract for the line-drawing controller; drawn-line classes are registered and fetched by
    /// the same int type key through TC_AddLineClass and TC_DrawLineClass.
    /// </summary>
    public interface DrawControlInterface
    {
        //繪線模式
        int TC_DrawLineType { get; set; }
        //線寬
        int TC_DrawLineWidth { get; set; }
        //線色
        SolidColorBrush TC_DrawLineColor { get; set; }
        //異動區間
        string TC_changeRangeMsgID { get; }

        string TC_DrawType { get; }

        TechInterface TC_DrawLineComponent { get; set; }
        BaseControl TC_DrawLineControl { get; set; }

        /// <summary>
        /// 清除所有繪圖線
        /// </summary>
        void TC_drawLineClear();
        //向上，向下移動
        void TC_drawLineReverse();

        /// <summary>
        /// 增加圖示物件
        /// </summary>
        /// <param name="type"></param>
        /// <param name="lineComponent"></param>
        void TC_AddLineClass(int type, BaseDrawLine lineComponent);

        /// <summary>
        /// 取得圖示物件
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        BaseDrawLine TC_DrawLineClass(int type);

        /// <summary>
        /// Load draw line data to DrawControl
        /// </summary>
        List<String> TC_LoadLineList();

        /// <summary>
        /// 新增畫線
        /// </summary>
        /// <param name="drawline"></param>
        void TC_AddCustomLine(linePath drawline);

        /// <summary>
        /// Order lines have their own add and remove pair, separate from TC_AddCustomLine.
        /// </summary>
        void TC_AddOrdermLine(linePath drawline);
        void TC_removeOrdermLine(linePath drawline);

        void TC_drawLineSlider(BaseControl bctrl, bool isSlider);
    }
}

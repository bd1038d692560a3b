using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using TechLine.Container;
using TechLine.Controller;

namespace TechLine.Components.Base
{
    /// <summary>
    /// Contract for a chart's price scale; a TechInterface reaches its scale through
    /// TC_ScaleInterface, and both expose a settable TC_row.
    /// </summary>
    public interface ScaleInterface
    {
        /// <summary>
        /// 目前所屬的mainCrlt
        /// </summary>
        MultiMainControl mainCtrl { get; set; }

        #region public property
        /// <summary>
        /// 是否顯示控制畫面
        /// </summary>
        Visibility Visibility { get; set; }

        /// <summary>
        /// scale 所屬層次
        /// </summary>
        int TC_row
        {
            get;
            set;
        }

        /// <summary>
        /// 寫DB小數位
        /// </summary>
        int TC_Decimal
        {
            get;
            set;
        }

        /// <summary>
        /// 上修正，供外部要去取得值來進行運算
        /// </summary>
        double TC_Max { get; }

        /// <summary>
        /// 下修正，供外部要去取得值來進行運算
        /// </summary>
        double TC_Min { get; }

        /// <summary>
        /// 取得刻度個數
        /// </summary>
        int TC_ScaleCount { get; }

        string TC_OrderPrice { get; }

		/// <summary>
		/// 提供外部取得行情線圖上方文字的放置畫布
		/// </summary>
		Canvas TC_ItemCanva { get; }
        #endregion

        #region public function
        /// <summary>
        /// 設定元件
        /// </summary>
        /// <param name="type"></param>
        /// <param name="param"></param>
        void TC_SetComponent(int type, string param);

        /// <summary>
        /// 繪出Scale刻度
        /// </summary>
        /// <param name="max"></param>
        /// <param name="min"></param>
        /// <param name="count"></param>
        void TC_DrawScale(double max, double min, int count);

        /// <summary>
        /// 標示畫線的資訊
        /// </summary>
        /// <param name="param"></param>
        void TC_DrawItem(System.Collections.Generic.Dictionary<string, string> param);

        /// <summary>
        /// 將Item標籤放於Scale
        /// </summary>
        /// <param name="item"></param>
        /// <param name="type"></param>
        void TC_PutTagItem(UserControl item, int type = 1);

        /// <summary>
        /// Item坐標計算
        /// </summary>
        /// <param name="dy"></param>
		void DrawInfo(double dy, TagItem titem = null, bool isOrder = false);

        /// <summary>
        /// Takes the same vertical coordinate dy as DrawInfo and returns the scale value as text.
        /// </summary>
        string TC_getScaleValue(double dy);

        /// <summary>
        /// 清除
        /// </summary>
        void TC_ClearView();

		/// <summary>
		/// 關閉
		/// </summary>
		void TC_Close();

        void SetPathColorBinding(Path drawPath);
        void SetPathTagBinding(Path drawPath);

		#endregion
    }
}

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TechLine.Components.Base
{
    /// <summary>
    /// Contract for one technical chart: it is paired with a ScaleInterface through
    /// TC_ScaleInterface, sits in container TC_Container at row TC_row, and supplies the InfoItem
    /// list for its info area.
    /// </summary>
    public interface TechInterface
    {
        /// <summary>
        /// 0:新市場, 1:專業市場
        /// </summary>
        bool TC_IsOnlyOne { get; }

        /// <summary>
        /// 對應Scale
        /// </summary>
        ScaleInterface TC_ScaleInterface { get; set; }

        /// <summary>
        /// 層次
        /// </summary>
        int TC_row { get; set; }

        /// <summary>
        /// 所屬容器號碼
        /// </summary>
        int TC_Container { get; set; }

        /// <summary>
        /// K線週期型態
        /// </summary>
        String TC_Period { get; set; }
		int ChartType { get; set; }

		/// <summary>
		/// 主線圖的畫布所屬區域
		/// </summary>
        Canvas TC_Tech_Canvas { get; }

        #region public function
        /// <summary>
        /// 設定元件
        /// </summary>
        /// <param name="param"></param>
        void TC_SetComponent(string param);

        /// <summary>
        /// 繪出
        /// </summary>
        void TC_DrawTech();
        /// <summary>
        /// 設定資料
        /// </summary>
        void TC_SetTechData(bool refreshData);

		/// <summary>
		/// 取得指標的參數
		/// </summary>
		/// <returns></returns>
        String TC_GetParameter();

        /// <summary>
        /// 顯示設定視窗
        /// </summary>
        /// <returns></returns>
		UserControl TC_ShowSettingWindow();

        List<ParamControl> TC_ShowSettingItem();

        /// <summary>
        /// InfoArea 所需要的內容有幾個
        /// </summary>
        /// <returns></returns>
        List<InfoItem> TC_GetInfoItemList();

        /// <summary>
        /// 這個技術圖要修改InfoItem的顯示
        /// </summary>
        void TC_ShowInfo(int idx);

		#region 線圖相關
		void TC_LineCommand(int lineType);

		void TC_putDrawLine(String[] paramAry);

        void TC_CacheData(String skey);

        /// <summary>
        /// 清除 kbar
        /// </summary>
        void TC_ClearView();

		void TC_Close();
        #endregion

        void TC_RedrawLastBar();

        void TC_SetRealTimeData(bool isAdd = false);
        #endregion


    }
}

/*
 * Computes per-bar indicator series for a chart. Each function walks bars through GetBarData and
 * returns one double per bar, in bar order. SMA keeps a running window sum. EMA smooths either the
 * bars' close or volume, or any given list. WeightedClose and TypicalPrice derive a price from
 * each bar's high, low and close, optionally starting from a later bar.
 */
using System.Collections.Generic;
using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Components
{
    /// <summary>
    /// 技術指標共用計算 (每根K棒一個值)
    /// </summary>
    public static class TechFunc
    {
        /// <summary>
        /// 簡單平均 chartType 0:收盤價 1:成交量, 未滿期數為 -1
        /// </summary>
        public static List<double> SMA(int period, BaseControl tech, int chartType)
        {
            List<double> res = new List<double>();
            double sum = 0;
            for (int i = 0; i < tech.TotalBarCount; i++)
            {
                sum += Value(tech.GetBarData(i), chartType);
                // This is a running sum: after bar i is added, bar i-period is dropped, so the sum
                // covers exactly the last period bars. Example with period 3 and closes 1, 2, 3,
                // 4: the output is -1, -1, 2, 3.
                if (i >= period)
                    sum -= Value(tech.GetBarData(i - period), chartType);
                res.Add(i < period - 1 ? -1 : sum / period);
            }
            return res;
        }

        public static List<double> EMA(int period, BaseControl tech, int chartType)
        {
            List<double> src = new List<double>();
            for (int i = 0; i < tech.TotalBarCount; i++)
                src.Add(Value(tech.GetBarData(i), chartType));
            return EMA(period, src);
        }

        /// <summary>
        /// 指數平均 EMA = (2x + (n-1)前值) / (n+1)
        /// </summary>
        public static List<double> EMA(int period, List<double> src)
        {
            List<double> res = new List<double>();
            for (int i = 0; i < src.Count; i++)
                res.Add(i == 0 ? src[0] : (src[i] * 2 + res[i - 1] * (period - 1)) / (period + 1));
            return res;
        }

        /// <summary>
        /// (H+L+2C)/4
        /// </summary>
        public static List<double> WeightedClose(BaseControl tech, int start = 0)
        {
            List<double> res = new List<double>();
            for (int i = start; i < tech.TotalBarCount; i++)
            {
                KData d = tech.GetBarData(i);
                res.Add(((double)d.High + d.Low + 2.0 * d.Close) / 4);
            }
            return res;
        }

        /// <summary>
        /// (H+L+C)/3
        /// </summary>
        public static List<double> TypicalPrice(BaseControl tech, int start = 0)
        {
            List<double> res = new List<double>();
            for (int i = start; i < tech.TotalBarCount; i++)
            {
                KData d = tech.GetBarData(i);
                res.Add(((double)d.High + d.Low + d.Close) / 3);
            }
            return res;
        }

        static double Value(KData d, int chartType)
        {
            // Any chartType other than 0 selects volume.
            return chartType == 0 ? d.Close : d.Volume;
        }
    }
}

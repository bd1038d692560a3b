/*
 * Computes and draws a money flow index line. Each bar's typical price, (High + Low + Close) / 3,
 * times its volume counts as positive or negative flow depending on whether the typical price rose
 * or fell from the previous bar. The index compares the sums of both flows over the last m_MFI
 * bars. TC_SetTechData rebuilds all per-bar lists, TC_SetRealTimeData appends or rewrites each
 * list's newest entry, and DrawData or TC_RedrawLastBar turn list_k into one path figure. The
 * typical price and flow lists must stay index-aligned with the bars, since the window sums index
 * them by bar number.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using TCoreAPI;
using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Components
{
    public class MFI : BaseControl
    {
        InfoItem infoItem1 = new InfoItem();
        /// <summary>
        /// Used only as the default when isShowPriceTag is first fetched; set by a third parameter
        /// field equal to "1".
        /// </summary>
        private bool isLastPrice;
        #region 變數宣告
        private SolidColorBrush colorK = Brushes.White;

        /// <summary>
        /// list_k holds the index per bar, list_tp the typical prices, and list_pmf and list_nmf
        /// each bar's positive or negative flow, at least one of which is zero.
        /// </summary>
        private List<double> list_k = new List<double>();
        private List<double> list_tp = new List<double>();
        private List<double> list_pmf = new List<double>();
        private List<double> list_nmf = new List<double>();

        private System.Windows.Shapes.Path drawPathK = new System.Windows.Shapes.Path();

        //Path設定
        PathFigure kPathFigure = new PathFigure();
        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        /// <summary>
        /// kPathFigure is the only figure here, so TC_RedrawLastBar reaches it as
        /// kPathFigureCollection[0].
        /// </summary>
        PathGeometry kPathGeometry = new PathGeometry();
        #endregion

        private string m_name = "";
        /// <summary>
        /// Window length in bars, bound to the settings dialog with a minimum of 1.
        /// </summary>
        public BaseProperty<int> m_MFI = new BaseProperty<int>(0);

        /// <summary>
        /// Builds the path once and places it on the canvas; later code only refills kPathFigure's
        /// start point and segments.
        /// </summary>
        public MFI()
        {
            drawPathK.StrokeThickness = 1;

            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;
            m_name = Func.GetResource("TechLine.MFI.k01", "MFI").ToString();
            Tech_Canvas.Children.Add(drawPathK);
        }

        /// <summary>
        /// Reads color, period and an optional price-tag flag, the order TC_GetParameter writes.
        /// Strings with fewer than two fields are ignored. A bad color or period throws and is
        /// logged, leaving the fields set so far. isShowPriceTag is fetched only while null, so
        /// later calls keep the user's choice.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] set = param.Split(',');
                if (set.Count() >= 2)
                {
                    try
                    {
                        colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(set[0]));
                        colorK.Freeze();
                        m_MFI.Value = int.Parse(set[1]);
                        if (set.Length >= 3)
                        {
                            if (set[2] == "1")
                            {
                                isLastPrice = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Err, this, ex.StackTrace);
                    }

                }
            }
            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "MFI", isLastPrice) as BaseProperty<bool>;
            }
            drawPathK.Stroke = colorK;
            infoItem1.SetPathColorBinding(drawPathK);
            DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }

        /// <summary>
        /// 取得參數顏色設定
        /// 此方法當參數有更動需儲存時，會由ChartPanel呼叫啟用
        /// 回傳格式有無參數以及順序只會與TC_SetComponent相同
        /// </summary>
        /// <returns></returns>
        public override string TC_GetParameter()
        {
            // The first two fields match what TC_SetComponent parses, and the third comes from the
            // isShowPriceTag that TC_SetComponent fetched.
            return $"{drawPathK.Stroke},{m_MFI.Value},{isShowPriceTag.Number}";
        }

        #region 繪製區
        public override void TC_DrawTech()
        {
            DrawData();
        }

        /// <summary>
        /// 清除畫面資訊
        /// </summary>
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            kPathFigure.Segments.Clear();
        }

        #endregion


        #region 指標值計算

        /// <summary>
        /// Returns with nothing passed to setDataLimit when there are no bars. With refreshData the
        /// four lists are rebuilt in one pass over all bars; without it the existing list_k is only
        /// passed on.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0)
            {
                return;
            }
                if (refreshData)
                {
                    TC_Period = $"({m_MFI.Value.ToString()})";
                    infoItem1.text_title.Text = m_name + TC_Period;
                    list_k.Clear();
                    list_tp.Clear();
                    list_pmf.Clear();
                    list_nmf.Clear();
                    //TP(typical price)=(H+L+C)/3
                    //PMF(positive money flow)=TP*Volume,當天TP>前一天TP
                    //NMF(negative money flow)=TP*Volume,當天TP<前一天TP
                        //1日 : (+/-) = ( (最高價 + 最低價 + 收盤價) / 3 ) * 成交量  
                    //MFI(n) = 100 - ( 100 / ( 1 + Σ_(1~n) PMF / Σ_(1~n) NMF )  ) 
                    double PMF   = 0;
                    double NMF    =  0;
                    double MFI = 100;

                    for (int i = 0; i < TotalBarCount; i++)
                    {
                        KData tmpBar = this.GetBarData(i);
                        double tmptp = (tmpBar.High + tmpBar.Low + tmpBar.Close)/3;
                        PMF = 0;
                        NMF = 0;
                        // The first bar has no earlier typical price, so both its flows are zero;
                        // an unchanged typical price also gives zero flow.
                        if (list_tp.Count > 0)
                        {
                            if ( tmptp > list_tp.Last())
                            {
                                PMF = (tmptp * tmpBar.Volume);
                            }
                            else if ( tmptp < list_tp.Last())
                            {
                                NMF = (tmptp * tmpBar.Volume);
                            }
                        }
                        list_tp.Add(tmptp);
                        list_pmf.Add(PMF);
                        list_nmf.Add(NMF);
                        
                        //可以進行計算
                        if (i >= m_MFI.Value)
                        {
                            double tmpPmf = 0;
                            double tmNmf = 0;
                            for (int ab=0;ab< m_MFI.Value; ab++)
                            {
                                tmpPmf += list_pmf[i -ab];
                                tmNmf += list_nmf[i - ab];
                            }
                            // 100 - 100 * N / (N + P) equals 100 - 100 / (1 + P / N). Example:
                            // positive 300 and negative 100 give 100 - 10000 / 400 = 75, and no
                            // negative flow gives 100.
                            if (tmNmf == 0)
                            {
                                MFI = 100;
                            }
                            else
                            {
                                MFI = 100 - 100.0 * tmNmf / (tmNmf + tmpPmf);
                            }
                            
                        }
                        list_k.Add(MFI);
                    }
                }
            setDataLimit(list_k, CHART_TYPE.INDICATOR, false, 0);
        }

        #endregion

        /// <summary>
        /// Rebuilds the line from ViewBarIndex for at most ViewBarCount points, stopping at the end
        /// of list_k or at a negative index. The first point becomes the figure's StartPoint and
        /// each later one a segment, at x = slot * BarWidth + BarWidth / 2.
        /// </summary>
        private void DrawData()
        {
            kPathFigure.Segments.Clear();

            int count = ViewBarCount;

            if (count == 0)
            {
                return;
            }
            if (list_k.Count > 0)
            {
                double unitHeight = UnitHeight;
                double tenthBarWidth = BarWidth / 2;
                int SIdex = ViewBarIndex;
                double dx = -1;
                double dy = -1;
                for (int i = SIdex, j = 0; j < count && i < list_k.Count; i++, j++)
                {
                    if (i < 0)
                    {
                        break;
                    }
                    dx = j * BarWidth + tenthBarWidth;
                    dy = GetTechLineY(list_k[i], unitHeight);
                    if (j == 0)
                    {
                        kPathFigure.StartPoint = new Point(dx, dy);
                    }
                    else
                    {
                        kPathFigure.Segments.Add(new LineSegment(new Point(dx, dy), true));
                    }
                }
                // Passing the visible count makes the tag show the last visible bar; ViewBarIndex
                // 100 with 50 bars gives index 149.
                showScaleItem(count);
            }
        }

        /// <summary>
        /// With idx above zero the tag shows list_k at ViewBarIndex + idx - 1 if that index exists;
        /// otherwise it shows the newest value. When the tag is off or list_k is empty, an empty
        /// dictionary is still passed to TC_DrawItem.
        /// </summary>
        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    int tempindx = ViewBarIndex + idx - 1;
                    if (tempindx < list_k.Count)
                    {
                        dic.Add("value", TransValueFormat(list_k[tempindx]));
                    }
                }
                else
                {
                    dic.Add("value", TransValueFormat(list_k.Last()));
                }
            }
            TC_ScaleInterface.TC_DrawItem(dic);
        }

        /// <summary>
        /// 設定技術指標線的即時資料
        /// </summary>
        /// <param name="isAdd">用以決定是否為增加一根K棒的資料</param>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            // Recomputes only the newest bar. With isAdd its flow is judged against the current
            // last typical price and appended. Without isAdd it is judged against the
            // second-to-last entry, since the last entry is this bar being overwritten. An empty
            // list_tp gets the bar appended with zero flow in either mode.
            if (TotalBarCount < 1)
            {
                return;
            }
            // Taken from TotalBarCount, so the window below relies on the flow lists holding one
            // entry per bar.
            int lastIndex = TotalBarCount-1;
            KData lastBar = GetBarData(lastIndex);
            double tmpPmf = 0;
            double tmpNmf = 0;
            double num = 100;
            double tmptp = (lastBar.High + lastBar.Low + lastBar.Close)/3;
            if (list_tp.Count > 0)
            {
                if (isAdd)
                {
                    if (tmptp > list_tp.Last())
                    {
                        tmpPmf = (tmptp * lastBar.Volume);
                    }
                    else if (tmptp < list_tp.Last())
                    {
                        tmpNmf = (tmptp * lastBar.Volume);
                    }

                    list_tp.Add(tmptp);
                    list_pmf.Add(tmpPmf);
                    list_nmf.Add(tmpNmf);
                }
                else
                {
                    if (list_tp.Count > 1)
                    {
                        if (tmptp > list_tp[list_tp.Count -2])
                        {
                            tmpPmf = (tmptp * lastBar.Volume);
                        }
                        else if (tmptp < list_tp[list_tp.Count - 2])
                        {
                            tmpNmf = (tmptp * lastBar.Volume);
                        }
                        list_tp[list_tp.Count - 1] = tmptp;
                        list_pmf[list_pmf.Count - 1] = tmpPmf;
                        list_nmf[list_nmf.Count - 1] = tmpNmf;
                    }
                }
            }
            else
            {
                list_tp.Add(tmptp);
                list_pmf.Add(tmpPmf);
                list_nmf.Add(tmpNmf);
            }

            //可以進行計算
            if (lastIndex >= m_MFI.Value)
            {
                double PMF = 0;
                double NMF = 0;
                for (int ab = 0; ab < m_MFI.Value; ab++)
                {
                    PMF += list_pmf[lastIndex - ab];
                    NMF += list_nmf[lastIndex - ab];
                }
                if (NMF == 0)
                {
                    num = 100;
                }
                else
                {
                    num = 100 - 100.0 * NMF / (NMF + PMF);
                }

            }

            if (isAdd)
            {
                list_k.Add(num);
            }
            else if (list_k.Count > 0)
            {
                list_k[list_k.Count - 1] = num;
            }

            //假如比目前新值最大值還要大，則取代最大值
            if (TC_viewMax < list_k.Last())
            {
                TC_viewMax = list_k.Last();
            }
            else if (TC_viewMin > list_k.Last())
            {
                // A value that is not a new maximum may still lower the minimum.
                TC_viewMin = list_k.Last();
            }
        }

        /// <summary>
        /// Moves only the final segment to the newest value, keeping its x, then refreshes the tag
        /// with the newest value. Skips when the scale is inverted, list_k is empty or the figure
        /// has no segments, as when only one bar is visible.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double tmpMax = TC_scaleMax;
            double tmpMin = TC_scaleMin;
            if(tmpMax < tmpMin) { return; }
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
            {
                return;
            }
            double Uheight = UnitHeight;

            double dy = GetTechLineY(list_k.Last(), Uheight);
            int lastIndex = kPathFigureCollection[0].Segments.Count - 1;
            double dx = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;
            kPathFigureCollection[0].Segments[lastIndex] = new LineSegment(new Point(dx, dy), true);
            showScaleItem(-1);
        }


        /// <summary>
        /// Rows bind directly to m_MFI, the path color and isShowPriceTag, so edits reach
        /// TC_GetParameter.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            return new List<ParamControl>
            {
                SettingBindingInteger(m_MFI, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue),
                SettingBindingColor(drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString()),
                SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString())
            };
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>() { infoItem1 };
        }

        /// <summary>
        /// An index outside the bars blanks the value; one inside the bars but beyond list_k leaves
        /// the previous text.
        /// </summary>
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }
            if (0 <= idx && idx < TotalBarCount)
            {
                if (idx < list_k.Count)
                {
                    infoItem1.C0 = TransValueFormat(list_k[idx]);
                }
            }
            else
            {
                clearInfo();
            }
        }

        /// <summary>
        /// The date text is cleared only while this control takes hit testing.
        /// </summary>
        private void clearInfo()
        {
            infoItem1.C0 = "";
            if (IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }
    }
}

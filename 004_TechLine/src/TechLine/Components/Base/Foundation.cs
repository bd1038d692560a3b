/*
 * Chart base layer that switches its left-mouse handling between modes and draws on shared
 * canvases. TC_LineCommand picks the mode from the line type: mode 1 drags a translucent box to
 * zoom to a bar range, mode 2 has no left-button handling, and mode 3 draws a linePath that goes
 * to the draw controller on release. The fields isDragging, startPoint, endPoint and m_path carry
 * one gesture from button-down through moves to button-up, or to a change-range framework message
 * that ends it. TC_DrawTech clips both canvases to the plot area and redraws order lines, and
 * TC_putDrawLine rebuilds saved lines from strings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Data;
using BoolToVisConverter = System.Windows.Controls.BooleanToVisibilityConverter;

using I4Framework;

using TechLine.Container;
using TechLine.Controller;
using TechLine.Components;

namespace TechLine.Components.Base
{
    /// <summary>
    /// 底層元件
    /// </summary>
    public class Foundation : BaseControl
    {
        #region 變數處理

		/// <summary>
		/// 委託單圖示的畫布
		/// </summary>
		public Canvas Order_Canvas;

        /// <summary>
        /// 指標畫線
        /// </summary>
        private int itype = 0;
		/// <summary>
		/// itype above records the current mode (1 zoom, 2 none, 3 draw) so that repeated
		/// TC_LineCommand calls return early; isDraw is true while the line-drawing handlers are
		/// attached.
		/// </summary>
		private bool isDraw = false;

		// 圖表拖曳變數
		private Rectangle viewRect = null;			//拖曳的區域	
		/// <summary>
		/// Gesture anchors in this control's coordinates: startPoint is taken on button-down, and
		/// endPoint is refreshed on moves and read when a change-range message ends the gesture.
		/// </summary>
		private Point startPoint;
		private Point endPoint;

		//畫線新增路徑
		private linePath m_path;
		#endregion


		public Foundation()
        {
            // Max starts at the lowest double and min at the highest, which gives an inverted,
            // empty range.
            TC_viewMax = Double.MinValue;
            TC_viewMin = Double.MaxValue;


            // This is the zoom selection box; it sits in Tech_Canvas only while a zoom drag runs,
            // and Foundation_MouseMove2 sizes and shows it.
            viewRect = new Rectangle();
            viewRect.Stroke = Brushes.Silver;
            viewRect.Fill = Brushes.Gray;
            viewRect.Opacity = 0.6;
            viewRect.StrokeThickness = 1;
        }

		/// <summary>
		/// 新增委託單圖示的畫布
		/// </summary>
		public void CreateOrderCanvas()
		{
			// Without an order container there is nothing to hand the canvas to, so Order_Canvas
			// stays null and each later use of it is skipped.
			if (TC_mainCtrl.TC_OrderContainer != null)
			{
				Order_Canvas = new Canvas();
				Order_Canvas.ClipToBounds = false;
				Order_Canvas.Background = null;
				setCanvasBinding(Order_Canvas);
				this.Children.Add(Order_Canvas);
				// The order container draws into this same canvas object.
				TC_mainCtrl.TC_OrderContainer.TC_OrderCanvas = Order_Canvas;

				//畫布顯示控制項是他的同步化
				BaseProperty<bool> BooleanProperty = GetGlobalProperty(GlobalSettingType.BooleanProperty, "Order_Canvas", true) as BaseProperty<bool>;
				// Visibility follows the global boolean property named Order_Canvas: true shows
				// the canvas and false collapses it.
				Binding VisBindX = new Binding("Value");
				VisBindX.Source = BooleanProperty;
				VisBindX.Converter = new BoolToVisConverter();
				Order_Canvas.SetBinding(UIElement.VisibilityProperty, VisBindX);
			}
		}

        public override void TC_SetTechData(bool refreshData)
        {
			//無任何實作
        }
        /// <summary>
        /// 繪圖
        /// </summary>
        public override void TC_DrawTech()
        {
			//畫布隱藏中狀態
            if (Tech_Canvas.Width == 0 && Tech_Canvas.Height == 0)
                return;

			//設定畫布可以繪圖的區域
			Size newsize = new Size(this.ActualWidth, this.ActualHeight);
			// The clip height is the control height plus TC_ShiftHeader minus 18, and the clip
			// starts TC_ShiftBottom above the top; for example, height 300, header 20 and bottom
			// 10 give a clip that starts at y = -10 and is 302 high.
			newsize.Height += TC_mainCtrl.TC_ShiftHeader - 18;

			RectangleGeometry RG = new RectangleGeometry(new Rect(new Point(0, -TC_mainCtrl.TC_ShiftBottom), newsize));
			Tech_Canvas.Clip = RG;
			if (Order_Canvas != null)
			{
				Order_Canvas.Clip = RG;
				// m_dh is pixels per price unit; for example, a 200-pixel canvas over a scale of
				// 100 to 110 gives 20.
				m_dh = Order_Canvas.ActualHeight / (TC_scaleMax - TC_scaleMin);
				if (TC_mainCtrl != null && TC_mainCtrl.TC_OrderContainer != null)
					TC_mainCtrl.TC_OrderContainer.TC_MoveStrikeItem(0);
			}

			// Each child that implements OrderLineInterface redraws after the clip and m_dh are
			// set.
			for (int x = 0; x < Tech_Canvas.Children.Count; x++)
			{
				if (Tech_Canvas.Children[x] is DrawLine.OrderLineInterface)
					((DrawLine.OrderLineInterface)Tech_Canvas.Children[x]).TC_DrawLine();
			}
		}
        #region 線圖相關
		/// <summary>
		/// 跨執行序的事件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="MsgType"></param>
		/// <param name="MsgData"></param>
		/// <param name="Group"></param>
		public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, Object MsgData, Object Group)
		{
			// Both controllers are read below, so the message is ignored until both exist.
			if (TC_drawCtrl == null || TC_mainCtrl == null)
				return;

			//圖表拉開啟
			if ((Group as string) == TC_drawCtrl.TC_changeRangeMsgID)
			{
				// This ends whatever drag is in progress when the change-range message arrives;
				// with no drag running, the message does nothing.
				if (isDragging)
				{
					isDragging = false;
					
					//資料畫縮放
					if (TC_drawCtrl.TC_DrawLineType == 0)
					{
						// Line type 0 means zoom, so the selection box is torn down as in
						// Foundation_MouseLeftButtonUp2, and the zoom uses the last endPoint
						// recorded by Foundation_MouseMove2.
						MouseMove -= new MouseEventHandler(Foundation_MouseMove2);
						Tech_Canvas.Children.Remove(viewRect);
						viewRect.Visibility = Visibility.Hidden;

						// Pixels become bar indexes by integer truncation; with BarWidth 5, x = 12
						// and x = 48 give bars 2 and 9, so TC_ZoomView gets "2,9", while equal
						// indexes mean no zoom.
						int stbarIdx = (int)(startPoint.X / BarWidth);
						int endbarIdx = (int)(endPoint.X / BarWidth);
						if (stbarIdx != endbarIdx)
                        {
							TC_mainCtrl.TC_ZoomView(stbarIdx.ToString() + "," + endbarIdx.ToString());
						}
					}
					else
					{
						//畫線完成
						if (m_path != null)
						{
							// Any other line type finishes the pending line at the last position
							// recorded by Foundation_MouseMove.
							TC_drawCtrl.TC_AddCustomLine(m_path);
							m_path.finishDraw(endPoint);
						}
					}

				}
			}
		}

        public override void TC_LineCommand(int lineType)
        {
			// Removing before adding keeps exactly one right-button subscription however often
			// this runs, because delegates for the same method and target compare equal.
			this.MouseRightButtonUp -= new MouseButtonEventHandler(Foundation_MouseClick);
			this.MouseRightButtonUp += new MouseButtonEventHandler(Foundation_MouseClick);

			// The stored type is refreshed from the draw controller rather than from lineType, and
			// this happens before the early returns below.
			if (lineType != m_DrawLineType)
			{
				m_DrawLineType = TC_drawCtrl.TC_DrawLineType;
				// Mode 1 (zoom) is taken for line type 0, or for any negative type when
				// TC_isNormalType is set; drawing handlers come off, zoom handlers go on, and the
				// change-range message is registered so OnFrameworkMessageEx can end a drag.
				if (lineType == 0 || (TC_mainCtrl.TC_isNormalType && lineType < 0))	//萬用游標 or 走勢圖任何游標
				{
					//滑鼠游標已經是滑鼠游標, 離開
					if (itype == 1)
						return;

					this.MouseLeftButtonDown -= new MouseButtonEventHandler(Foundation_MouseLeftButtonDown);
					this.MouseLeftButtonUp -= new MouseButtonEventHandler(Foundation_MouseLeftButtonUp);
					this.MouseMove -= new MouseEventHandler(Foundation_MouseMove);

					this.MouseLeftButtonDown += new MouseButtonEventHandler(Foundation_MouseLeftButtonDown2);
					this.MouseLeftButtonUp += new MouseButtonEventHandler(Foundation_MouseLeftButtonUp2);


					Func.RegisterMessage(this, TC_drawCtrl.TC_changeRangeMsgID, false);

					isDraw = false;
					itype = 1;
				}
				else if (lineType < 0)	//任何走勢圖指標
				{
					//走勢圖指標
					if (itype == 2)
						return;

					// Mode 2 attaches no left-button handlers; it removes whichever set is left
					// from mode 3 or mode 1, and in the mode 1 case it also cancels a running zoom
					// drag and the message registration.
					if (isDraw)	//畫線區域
					{
						this.MouseLeftButtonDown -= new MouseButtonEventHandler(Foundation_MouseLeftButtonDown);
						this.MouseLeftButtonUp -= new MouseButtonEventHandler(Foundation_MouseLeftButtonUp);
						this.MouseMove -= new MouseEventHandler(Foundation_MouseMove);
						isDraw = false;
					}
					else
					{
						this.MouseLeftButtonDown -= new MouseButtonEventHandler(Foundation_MouseLeftButtonDown2);
						this.MouseLeftButtonUp -= new MouseButtonEventHandler(Foundation_MouseLeftButtonUp2);
						if (isDragging)
						{
							isDragging = false;
							this.MouseMove -= new MouseEventHandler(Foundation_MouseMove2);
							viewRect.Visibility = Visibility.Hidden;
							Tech_Canvas.Children.Remove(viewRect);
						}
						Func.UnRegisterMessage(this, TC_drawCtrl.TC_changeRangeMsgID);
					}
					itype = 2;
				}
				else //畫線模式
				{
					//指標畫線模式
					if (itype == 3)
						return;

					// Mode 3 swaps the zoom handlers for the drawing ones; when isDraw is already
					// true, nothing changes, itype included.
					if (!isDraw)	//非畫線區域
					{
						this.MouseLeftButtonDown -= new MouseButtonEventHandler(Foundation_MouseLeftButtonDown2);
						this.MouseLeftButtonUp -= new MouseButtonEventHandler(Foundation_MouseLeftButtonUp2);
						this.MouseMove -= new MouseEventHandler(Foundation_MouseMove2);

						this.MouseLeftButtonDown += new MouseButtonEventHandler(Foundation_MouseLeftButtonDown);
						this.MouseLeftButtonUp += new MouseButtonEventHandler(Foundation_MouseLeftButtonUp);
						this.MouseMove += new MouseEventHandler(Foundation_MouseMove);
						isDraw = true;
						itype = 3;
					}
				}
			}
		}
		/// <summary>
		/// 畫線
		/// </summary>
		/// <param name="paramAry"></param>
		public override void TC_putDrawLine(string[] paramAry)
		{
			if (TC_drawCtrl != null && TC_mainCtrl != null)
			{
				int re_lineType = TC_drawCtrl.TC_DrawLineType;
				// paramAry layout: [0] row, [1] line type, [2],[3] start point, [4] start price,
				// [5] offsetX1, [6] end price, [7] offsetX2, [8],[9] bar indexes, [10] color
				// string, [11] thickness, [12] owner ToString(), [13]-[16] start date, start time,
				// end date, end time.
				try
				{
					// Only the line saved for this row and this control's ToString() is rebuilt.
					if (paramAry[0] == TC_row.ToString() && this.ToString() == paramAry[12])
					{
						TC_drawCtrl.TC_DrawLineControl = this;
						m_path = new linePath(this, TC_mainCtrl);
						m_path.m_lineType = int.Parse(paramAry[1]);
						startPoint = new Point(double.Parse(paramAry[2]), double.Parse(paramAry[3]));
						m_path.creatCustLine(startPoint);
						m_path.m_stPrice = double.Parse(paramAry[4]);
						m_path.m_offsetX1 = double.Parse(paramAry[5]);
						m_path.m_endPrice = double.Parse(paramAry[6]);
						m_path.m_offsetX2 = double.Parse(paramAry[7]);
						m_path.m_stIndex = int.Parse(paramAry[8]);
						m_path.m_endIndex = int.Parse(paramAry[9]);
						m_path.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(paramAry[10]));
						m_path.StrokeThickness = Double.Parse(paramAry[11]);
						m_path.StartDate = Int32.Parse(paramAry[13]);
						m_path.StartTime = paramAry[14].ToString();
						m_path.EndDate = Int32.Parse(paramAry[15]);
						m_path.EndTime = paramAry[16].ToString();
						m_path.RestorePath();
						Tech_Canvas.Children.Add(m_path.drawPath);

						//實例做線圖
						TC_drawCtrl.TC_DrawLineType = m_path.m_lineType;
					}
				}
				catch (Exception err)
				{
					// A short array or an unparseable field lands here and is logged; if the
					// failure comes before the Children.Add, the line never reaches the canvas.
					Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, err.StackTrace);
				}
				// This runs on every path, so the draw-line type in use before the call is always
				// restored.
				TC_drawCtrl.TC_DrawLineType = re_lineType;
			}
		}

		/// <summary>
		/// 滑鼠放開, 結束畫線
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Foundation_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (isDragging && m_path != null)
			{
				// This is the same test as on button-down: a type with a registered line class is
				// a custom line on Tech_Canvas; otherwise the line went to Order_Canvas and is
				// registered as an order line.
				if (TC_drawCtrl.TC_DrawLineClass(TC_drawCtrl.TC_DrawLineType) != null)
					TC_drawCtrl.TC_AddCustomLine(m_path);
				else if (Order_Canvas != null)
					TC_drawCtrl.TC_AddOrdermLine(m_path);

				isDragging = !isDragging;
				m_path.finishDraw(e.GetPosition(this));
			}
		}

		/// <summary>
		/// 滑鼠按下, 開始畫線
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Foundation_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			// Double clicks neither start nor stop a line.
			if (e.ClickCount > 1)
			{
				return;
			}

			//畫線固定區域
			if (Tech_Canvas.Clip == null)
			{
				// If TC_DrawTech has not set a clip yet, the clip covers the render height plus
				// TC_ShiftHeader, without the 18-pixel reduction.
				Size newsize = this.RenderSize;
				newsize.Height += TC_mainCtrl.TC_ShiftHeader;
				Tech_Canvas.Clip = new RectangleGeometry(new Rect(new Point(0, -TC_mainCtrl.TC_ShiftBottom), newsize));
			}
			TC_drawCtrl.TC_DrawLineControl = this;

			if (!isDragging)
			{
				startPoint = e.GetPosition(this);
				m_path = new linePath(this, TC_mainCtrl);
				// Dragging starts only if creatCustLine accepts the start point; otherwise the new
				// path is never shown and the next press tries again.
				if (m_path.creatCustLine(startPoint))
				{
					if (TC_drawCtrl.TC_DrawLineClass(TC_drawCtrl.TC_DrawLineType) != null)
						Tech_Canvas.Children.Add(m_path.drawPath);
					else if (Order_Canvas != null)
						Order_Canvas.Children.Add(m_path.drawPath);
					isDragging = !isDragging;
				}
			}
		}

		private void Foundation_MouseClick(object sender, MouseButtonEventArgs e)
		{
			
		}

		void Foundation_MouseLeftButtonDown2(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount > 1)
			{
				return;
			}

			// A zoom drag starts only on a single click, with no drag or order drag running, and
			// only when isFoundation is set.
			if (!isDragging && !isOrderDrag)
			{
				if (isFoundation)
				{
					isDragging = true;
					MouseMove += new MouseEventHandler(Foundation_MouseMove2);
					TC_drawCtrl.TC_DrawLineComponent = this;
					startPoint = e.GetPosition(this);
					// viewRect is still hidden here; Foundation_MouseMove2 sizes and shows it on
					// the first move.
					Tech_Canvas.Children.Add(viewRect);
				}
			}
		}

		/// <summary>
		/// 滑鼠放開, 結束區間圖表放大縮小
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Foundation_MouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
		{
			if (isDragging)
			{
				isDragging = false;
				MouseMove -= new MouseEventHandler(Foundation_MouseMove2);
				viewRect.Visibility = Visibility.Hidden;
				Tech_Canvas.Children.Remove(viewRect);

				endPoint = e.GetPosition(this);
				// The BarWidth > 0 check keeps the pixel-to-bar division meaningful.
				if (BarWidth > 0)
				{
					int stbarIdx = (int)(startPoint.X / BarWidth);
					int endbarIdx = (int)(endPoint.X / BarWidth);
					// A leftward drag zooms even within one bar, and the indexes are passed in
					// drag order; with BarWidth 10, x from 80 to 20 sends "8,2", while x from 35
					// to 38 stays in bar 3 and sends nothing.
					if (stbarIdx != endbarIdx || endPoint.X < startPoint.X)
					{
						TC_mainCtrl.TC_ZoomView(stbarIdx.ToString() + "," + endbarIdx.ToString());
					}
				}
			}
		}

		/// <summary>
		/// 處理畫狀線的移動
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Foundation_MouseMove(object sender, MouseEventArgs e)
		{
			if (isDragging && m_path != null)
			{
				m_path.mouseMove(e.GetPosition(this));
				// This is kept so OnFrameworkMessageEx can finish the line at the last known
				// position.
				endPoint = e.GetPosition(this);
			}
		}

		/// <summary>
		/// 滑鼠移動, 移動區間圖表放大縮小
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Foundation_MouseMove2(object sender, MouseEventArgs e)
		{
			if (isDragging)
			{
				endPoint = e.GetPosition(this);
				// The box stays hidden while it is resized, and its top-left is the smaller
				// coordinate on each axis; start (50,40) and end (20,90) give left 20, top 40,
				// width 30 and height 50.
				viewRect.Visibility = Visibility.Hidden;
				viewRect.Width = Math.Abs(endPoint.X - startPoint.X);
				viewRect.Height = Math.Abs(endPoint.Y - startPoint.Y);

				if (endPoint.X >= startPoint.X)
					Canvas.SetLeft(viewRect, startPoint.X);
				else
					Canvas.SetLeft(viewRect, endPoint.X);

				if (endPoint.Y >= startPoint.Y)
					Canvas.SetTop(viewRect, startPoint.Y);
				else
					Canvas.SetTop(viewRect, endPoint.Y);

				viewRect.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// 清除Container所有內部變數
		/// </summary>
		public override void TC_ClearView()
		{
			base.TC_ClearView();

			// Scale bounds for this row return to the same inverted extremes the constructor uses.
			TC_mainCtrl.TC_SetScaleMax(TC_row, Double.MinValue);
			TC_mainCtrl.TC_SetScaleMin(TC_row, Double.MaxValue);

			if (Tech_Canvas != null)
				Tech_Canvas.Children.Clear();
			if (Order_Canvas != null)
				Order_Canvas.Children.Clear();
		}

		public override void TC_Close()
		{
			// Message registrations for the change-range ID and the group name are dropped before
			// the base teardown.
			Func.UnRegisterMessage(this, TC_drawCtrl.TC_changeRangeMsgID);
			Func.UnRegisterMessage(this, TC_mainCtrl.TC_GroupName);
			base.TC_Close();

			if (Order_Canvas != null)
			{
				Order_Canvas.Children.Clear();
				Order_Canvas = null;
			}

			m_path = null;
			viewRect = null;
		}
		#endregion

	}
}

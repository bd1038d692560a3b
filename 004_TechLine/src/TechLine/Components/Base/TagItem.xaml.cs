/*
 * Small label whose value text is black at font size 11, with a background set by SetBackground;
 * getValueTxt hands the inner TextBlock to callers so they can fill and place it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using TechLine.Container;

namespace TechLine.Components.Base
{
    /// <summary>
    /// 標籤
    /// </summary>
    public partial class TagItem : UserControl
    {
		//浮報
		public double TxtValue;

		public TagItem(int itype = 0)
        {
			InitializeComponent();
			text_value.Foreground = Brushes.Black;
			text_value.FontSize = 11;
		}

		#region public 函式

		/// <summary>
		/// 取得外圍的TextBlock
		/// </summary>
		/// <returns></returns>
		public TextBlock getValueTxt()
		{
			return text_value;
		}
		/// <summary>
		/// 設定說明框背景
		/// </summary>
		/// <param name="scb"></param>
		public void SetBackground(Brush scb)
		{
			Bvalue.Background = scb;
		}
		#endregion
	}
}

/*
 * Legend entry for one indicator, with a title and a value text whose colors come from global
 * settings or from a line's stroke. The control is its own DataContext, so its markup binds to C0
 * and refreshes through PropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

using I4Framework;

using TechLine.Container;
using TechLine.Controller;

namespace TechLine.Components.Base
{
    /// <summary>
    /// 指標說明
    /// </summary>
    public partial class InfoItem : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
		private string _Cval;
		private string _C0;
		public string m_symbol;

		/// <summary>
		/// 指數類型
		/// </summary>
		public int line_type = 2;

		public InfoItem()
        {
            InitializeComponent();
            this.DataContext = this;
        }

		#region public 函述

		/// <summary>
		/// 清空數值
		/// </summary>
		public void ClearValue()
		{
			// Setting an empty string notifies listeners unless the value is already empty.
			C0 = "";
		}
		/// <summary>
		/// 設定顏色文字顏色
		/// </summary>
		/// <param name="drawPath"></param>
		public void SetPathColorBinding(Path drawPath)
		{
			// The value text takes the path's Stroke, so recoloring the line also recolors its
			// legend value.
			Binding CBind = new Binding("Stroke");
			CBind.Source = drawPath;
			CBind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
			text_value.SetBinding(TextBlock.ForegroundProperty, CBind);
		}
		/// <summary>
		/// 設定預設文字顏色
		/// </summary>
		/// <param name="main"></param>
		public void SetTextBinding(MainControlInterface main)
		{
			main.TC_SetGlobalBinding(text_value, TextBlock.ForegroundProperty, GlobalSettingKey.ChartFontColor);
		}
		/// <summary>
		/// 設定指標說明顏色
		/// </summary>
		/// <param name="main"></param>
		public void SetTitleBinding(MainControlInterface main)
		{
			main.TC_SetGlobalBinding(text_title, TextBlock.ForegroundProperty, GlobalSettingKey.TitleColor);
		}
		/// <summary>
		/// 設定指標說明樣式
		/// </summary>
		/// <param name="style"></param>
		public void SetTitleStyle(string style)
		{
			// A result that is not a Style becomes null through as, which clears the title style.
			text_title.Style = Func.GetResource(style, null) as Style;
		}
		#endregion

		#region 屬性綁定變數
		/// <summary>
		///商品交易價
		/// </summary>
		public string C0
		{
			get
			{
				return _C0;
			}
			set
			{
				// The comparison uses _Cval, which equals _C0 after every set, so notification
				// fires only on a real change, including the first non-null value because both
				// fields start null.
				if (_Cval != value)
				{
					_Cval = value;
					_C0 = value;
					Notify("C0");
				}
			}
		}

		/// <summary>
		/// 屬性綁定
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		protected void Notify(string propName)
		{
			// Nothing is raised when no handler is subscribed.
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
			}
		}
		#endregion

	}
}

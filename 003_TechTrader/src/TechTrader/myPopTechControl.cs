/*
 * Hosts one chart in a single closable tab for a pop-up window. changeContent puts a TechControl
 * into the tab, titles the tab with the chart's display symbol, and wires the template's close
 * button to the chart parent's close handler. TC_Close detaches the chart again, and
 * getTechControl returns whatever chart the tab holds, or null before changeContent runs.
 */
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using TechLine.Controller;

namespace TechTrader
{
    /// <summary>
    /// 彈出視窗內的圖表頁籤
    /// </summary>
    public class myPopTechControl : UserControl
    {
        private MultiMainControl m_mainCtrl;
        private TabControl tab = new TabControl();
        private TabItem ti = new TabItem();

        public TechControl getTechControl { get { return ti.Content as TechControl; } }

        public myPopTechControl(MultiMainControl mainCtrl)
        {
            m_mainCtrl = mainCtrl;
            tab.Items.Add(ti);
            Content = tab;
        }

        public void changeContent(TechControl tc)
        {
            tab.Tag = tc.Tag;
            ti.Header = MultiMainControl.TC_getShowSymbol(tc.m_symbol);
            ti.Content = tc;
            ti.Style = Func.GetResource("CloseTabItemStyle") as Style;
            // The new Style's template has to be applied before Template.FindName can locate
            // CloseButton; without this step FindName returns null and the button is never wired.
            ti.ApplyTemplate();
            var closeButton = ti.Template.FindName("CloseButton", ti) as Button;
            if (closeButton != null)
            {
                closeButton.Click += tc.m_parent.btn_close_Click;
                closeButton.Tag = ti;
            }
        }

        public void TC_Close()
        {
            ti.Content = null;
            m_mainCtrl = null;
        }
    }
}

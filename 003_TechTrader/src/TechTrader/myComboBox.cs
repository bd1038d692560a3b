/*
 * Account picker. setAccount splits each comma-separated entry and shows its account and name.
 * m_account and m_accName read fields 0 and 1 of the selected entry, or "" when nothing is
 * selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TechLine.Components;
using TechLine.Controller;

namespace TechTrader
{
    /// <summary>
    /// 帳號下拉選單 (帳號,名稱,狀態,券商)
    /// </summary>
    public class myComboBox : UserControl
    {
        public ComboBox cboAccount = new ComboBox();
        private List<string[]> m_list = new List<string[]>();

        public string m_account { get { return cboAccount.SelectedIndex < 0 ? "" : m_list[cboAccount.SelectedIndex][0]; } }
        public string m_accName { get { return cboAccount.SelectedIndex < 0 ? "" : m_list[cboAccount.SelectedIndex][1]; } }

        public myComboBox()
        {
            Content = cboAccount;
        }

        public void setMainControl(MultiMainControl mainCtrl)
        {
            // The background follows the global chart background setting.
            mainCtrl.TC_SetGlobalBinding(this, BackgroundProperty, GlobalSettingKey.ChartBackground);
        }

        public void setAccount(List<string> accList)
        {
            // Each entry needs at least one comma, or building the display text fails. For
            // example, "1234,Name" shows as "1234 Name".
            m_list = accList.Select(s => s.Split(',')).ToList();
            cboAccount.ItemsSource = m_list.Select(a => a[0] + " " + a[1]).ToList();
        }
    }
}

/*
 * Popup list of preset periods for one period type: it builds a read-only table of period values
 * and display names, and selects the current interval. When the user picks an item, the period is
 * passed to the parent and the popup closes. The parent sets m_type, m_TechType, m_minute_interval
 * and m_parent before load.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Data;

using I4Framework;
using Define = I4Framework.Define;

using TechApp;

namespace TechTrader
{
    /// <summary>
    /// TechPeriodControl.xaml 的互動邏輯
    /// </summary>
    public partial class TechPeriodControl : UserControl
    {

        DataTable list_db;

        public int m_type = 4;
        public int m_minute_interval = 1;
        public int m_TechType = 4;
        public UserControl1 m_parent;
        /// <summary>
        /// Preset periods for each type: 4 has minute counts, 5 has tick counts and 6 has quantity
        /// counts. Any other m_type makes setListContent throw.
        /// </summary>
        Dictionary<int, List<int>> listMap = new Dictionary<int,List<int>>();
        private bool isInit = false;
        private string strType = "";

        public TechPeriodControl()
        {
            InitializeComponent();

            // 建立表頭
            list_db = new DataTable("PeriodDATA");
            list_db.Columns.Add("RowTitle", typeof(string));
            list_db.Columns.Add("PERIOD", typeof(int));
            list_db.Columns.Add("NAME", typeof(string));

            // The view is read-only and unsorted, so rows appear in listMap order.
            list_db.DefaultView.AllowDelete = false;
            list_db.DefaultView.AllowEdit = false;
            list_db.DefaultView.AllowNew = false;
            list_db.DefaultView.ApplyDefaultSort = false;

            m_list.ItemsSource = list_db.DefaultView;
            listMap.Add(4, new List<int>(new int[] {1,2,3,5,10,15,30,60}));
            listMap.Add(5, new List<int>(new int[] { 1, 5, 10, 50, 100, 250, 500,1000,2500,5000 }));
            listMap.Add(6, new List<int>(new int[] { 1000, 5000, 10000, 15000, 25000 }));
            m_list.SelectionChanged += new SelectionChangedEventHandler(m_list_SelectionChanged);
            Loaded += new RoutedEventHandler(TechPeriodControl_Loaded);
            Unloaded += new RoutedEventHandler(TechPeriodControl_Unloaded);
        }

        void TechPeriodControl_Loaded(object sender, RoutedEventArgs e)
        {

            switch (m_type)
            {
                case 4:
                    strType = Func.GetResource("TechTrader.k17", "Mins").ToString();
                    break;
                case 5:
                    strType = "Tick";
                    break;
                case 6:
                    strType = Func.GetResource("TechTrader.k48", "Qty").ToString();
                    break;
            }

            setListContent();
            isInit = true;
            // The current interval is highlighted only when the list shows the chart's own period
            // type. isInit keeps this selection from being handled as a user choice.
            if (m_type == m_TechType)
                m_list.SelectedValue = m_minute_interval;
            else
                m_list.SelectedIndex = -1;
            isInit = false;


        }

        void TechPeriodControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing on unload lets the next load rebuild the list for a possibly changed
            // m_type.
            list_db.Clear();
        }



        private void setListContent()
        {
            list_db.Clear();

            int index = 0;
            foreach (int i in listMap[m_type])
            {
                // Adding with "" fills only RowTitle, and the next two lines set the period and
                // its label; for example, type 5 with 250 gives "250 Tick".
                list_db.Rows.Add("");
                list_db.Rows[index]["PERIOD"] = i;
                list_db.Rows[index]["NAME"] = string.Format("{0} {1}", i, strType);

                index++;
            }
        }

        void m_list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores deselection, selections before m_parent is set, and the selection made
            // during load.
            if (m_list.SelectedIndex != -1 && m_parent != null && !isInit)
            {
                try
                {
                    int iP = (int)m_list.SelectedValue;

                    // Passes a day count of 0 to changePerid. A failed cast or call is logged and
                    // the popup stays open.
                    m_parent.changePerid(m_type, iP, 0);
                    m_parent.HidePopup();
                }
                catch (Exception gEx)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, gEx.StackTrace);
                }


            }
        }
    }
}

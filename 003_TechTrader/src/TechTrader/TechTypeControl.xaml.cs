/*
 * Lets the user pick a chart period (minutes, day, week or month) and a bar interval, and keeps a
 * day or bar count within limits set for each period. Changing the period sets m_type and the
 * count limits. It then rebuilds the interval combo, from listMap for minutes or as one fixed
 * entry otherwise, and selects the first entry. Changing the interval parses the leading number of
 * its label into m_minute_interval when m_type is a minute type. m_day_count_minK reads and writes
 * the count box directly.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;

namespace TechTrader
{
    /// <summary>
    /// TechTypeControl.xaml 的互動邏輯
    /// </summary>
    public partial class TechTypeControl : UserControl
    {
        /// <summary>
        /// Interval choices keyed by type code; the period handler reads only key 4.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, List<int>> listMap = new System.Collections.Generic.Dictionary<int, List<int>>();
        public int m_minute_interval = 1;
        public int m_type = 4;
        public int m_default_day_count = 5;
        /// <summary>
        /// Returns the count box value, or 1 when the box is empty; the setter ignores values above
        /// the box's Maximum, so 20000 is dropped under the day limit of 10000.
        /// </summary>
        public int m_day_count_minK
        {
            get
            {
                if (txt_dayCnt.Value.HasValue==true)
                {
                    return (int)txt_dayCnt.Value;
                }
                else
                {
                    return 1;
                }
            }
            set
            {
                if (txt_dayCnt.Maximum >= value)
                {                    
                    txt_dayCnt.Value = value;
                }
            }
        }

       public TechTypeControl()
        {       
            InitializeComponent();
            listMap.Add(4, new List<int>(new int[] { 1, 2, 3, 5, 10, 15, 30, 60 }));
            listMap.Add(5, new List<int>(new int[] { 1, 5, 10, 50, 100, 250, 500, 1000, 2500, 5000 }));
            listMap.Add(6, new List<int>(new int[] { 1000, 5000, 10000, 15000, 25000 }));
            m_day_count_minK = 30;
            // Picks the first period entry, which the period handler maps to minute bars.
            cbo_Period.SelectedIndex = 0;
        }        

        private void cbo_Period_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            // Cleared first so each period lists only its own intervals.
            cbo_count.Items.Clear();
            switch (cbo_Period.SelectedIndex)
            {
                case 0://分時
                    m_type = 4;
                    foreach (var i in listMap[m_type])
                    {
                        cbo_count.Items.Add(string.Format("{0} {1}",i, I4Framework.Func.GetResource("TechApp.UserControl1.k09","Mins")));
                    }
                    txt_dayCnt.Minimum = 3;
                    txt_dayCnt.Maximum = 60;
                    txt_dayCnt.Text = m_default_day_count.ToString();
                    // Caps the count at the default, so a stored 30 becomes 5.
                    if (m_day_count_minK > m_default_day_count) m_day_count_minK = m_default_day_count;
                    cbo_count.IsEnabled = true;
                    break;
                case 1://日線
                    m_type = 0;
                    txt_dayCnt.Minimum = 180;
                    txt_dayCnt.Maximum = 10000;
                    txt_dayCnt.Text = "360";
                    cbo_count.Items.Add(string.Format("{0} {1}", 1, I4Framework.Func.GetResource("TechApp.UserControl1.k03", "Day"))); 
                    cbo_count.IsEnabled = false;
                    break;
                case 2://週線
                    m_type = 1;
                    txt_dayCnt.Minimum = 350;
                    txt_dayCnt.Maximum = 10000;
                    txt_dayCnt.Text = "700";
                    cbo_count.Items.Add(string.Format("{0} {1}", 1, I4Framework.Func.GetResource("TechApp.UserControl1.k04", "Week")));
                    cbo_count.IsEnabled = false;
                    break;
                case 3://月線
                    m_type = 2;
                    txt_dayCnt.Minimum = 600;
                    txt_dayCnt.Maximum = 10000;
                    txt_dayCnt.Text = "1200";
                    cbo_count.Items.Add(string.Format("{0} {1}", 1, I4Framework.Func.GetResource("TechApp.UserControl1.k05", "Month")));
                    cbo_count.IsEnabled = false;
                    break;
            }

            // Ensures an interval is selected after every rebuild.
            if (cbo_count.Items.Count > 0) cbo_count.SelectedIndex = 0;
        }

        private void cbo_count_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the items leaves no selection (-1), which is skipped here.
            if (cbo_count.SelectedIndex == -1) return;
            if (m_type == 4 || m_type == 5)
            {
                // Parses the first two characters of the label, so "15 Mins" gives 15 and "1 Mins"
                // gives "1 ", which int.TryParse accepts as 1 because trailing whitespace is
                // allowed; a failed parse sets the field to 0.
                int.TryParse(cbo_count.SelectedItem.ToString().Substring(0, 2), out m_minute_interval);
            }
        }
    }
}

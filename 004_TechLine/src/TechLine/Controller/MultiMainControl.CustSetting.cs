/*
 * Persists custom settings and builds the hover text for one bar across the shared main control.
 * Settings go to a text file as "key;value" lines, and the info text joins the bar's date and time
 * with each indicator's non-empty info.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using I4Framework;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Container;
using TechLine.DrawLine;
using TCoreAPI;

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Static, so the settings file is written at most once per process, whichever instance
        /// calls first.
        /// </summary>
        private static Boolean m_isSettingSaved = false;
        private static Dictionary<string, string> MapCustSetting = new Dictionary<string, string>();
        private static List<string> m_indexList = new List<string>();
        private static Dictionary<string, string[]> m_mapTechIndex = new Dictionary<string, string[]>();
        private static Dictionary<string, Dictionary<string, object>> mapGlobalBinding = new Dictionary<string, Dictionary<string, object>>();
        private static Dictionary<string, DataTable> GlobalSetting_db = new Dictionary<string, DataTable>();
        private static myPopup myPopup = null;
        private static Dictionary<string, int> GlobalKbarOffset = new Dictionary<string, int>();
        private static Dictionary<int, BaseDrawLine> mapLineClass = new Dictionary<int, BaseDrawLine>();
        private static Mutex m_writeFileMutex = new Mutex();

        public void SaveCustSetting()
        {
            if (!m_isSettingSaved)
            {
                m_isSettingSaved = true;
                // FileMode.Create truncates any existing file, so the map's current contents
                // replace it completely.
                using (StreamWriter streamWriter = new StreamWriter(new FileStream(Prop.AppUsersPath + "TechAppTechLineSetting.txt", FileMode.Create), Encoding.UTF8))
                {
                    foreach (KeyValuePair<string, string> item in MapCustSetting)
                    {
                        streamWriter.WriteLine(item.Key + ";" + item.Value);
                    }
                    streamWriter.Close();
                }
            }
            // The order control is saved on every call, even when the settings file was already
            // written.
            if (TC_OrderCtrl != null)
                TC_OrderCtrl.TC_SaveOrderSetting();
        }

        public string GetTechLineInfo(int idx)
        {
            // An empty indicator list or an index past the loaded bars yields an empty string.
            if (techList.Count == 0 || KDataList.Count <= idx)
                return "";
            string str;
            KData data = KDataList[idx];
            str = TC_GetTimeFormat(data.Date.ToString(), 1) + " " + KDataList[idx].Time + "\n";

            foreach(BaseControl tech in techList)
            {
                if (tech.TC_GetInfo(idx) != "")
                {
                    str += tech.TC_GetInfo(idx) + "\n";
                }
            }
            // Every added line ends with "\n", so this drops the last one: a header plus one
            // indicator gives "date time\ninfo".
            str = str.Substring(0, str.Length - 1);
            return str;
        }
    }
}

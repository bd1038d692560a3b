/*
 * Keeps a per-symbol binary cache of K-bar records, persists and restores user-drawn chart lines,
 * and handles selecting and deleting those lines, zooming, and keyboard movement of the crosshair.
 * The drawn-line state is three parallel lists (drawList for the owning control, lineList for the
 * Path, mylineList for the linePath object) that share one index, plus mapDrawLine, which maps
 * each control to its indices in those lists. Every add, remove and undo must keep those indices
 * aligned. Saved lines are written only to the file that TC_putDrawLine last loaded, which
 * m_lineFile records. The cache file is read synchronously by readSymbolData, written on a worker
 * thread by saveSymbolData under m_writeFileMutex, and deleted by TC_forceRecovery before it
 * requests the data again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading;
using System.Windows.Threading;
using System.IO;

using I4Framework;
using static I4Framework.Define;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.DrawLine;

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Binds dp on the control to the global settings column whose name is Key.ToString(),
        /// attaching the converter when one is given; if the table or the column is absent, nothing
        /// is bound and the property keeps its current value.
        /// </summary>
        public void TC_SetGlobalBinding(FrameworkElement control, DependencyProperty dp, GlobalSettingKey Key, IValueConverter BindConvert = null)
        {
            String KeyString = Key.ToString();
            if (GlobalSetting_db.ContainsKey(m_GlogbalBindingName) && GlobalSetting_db[m_GlogbalBindingName].Columns.Contains(KeyString))
            {
                System.Windows.Data.Binding myBinding = new System.Windows.Data.Binding(KeyString);
                if (BindConvert != null)
                {
                    myBinding.Converter = BindConvert;
                }
                myBinding.Source = GlobalSetting_db[m_GlogbalBindingName];
                control.SetBinding(dp, myBinding);
            }
        }

        /// <summary>
        /// Builds a shorter display name by dropping the leading dotted segments; symbols with
        /// four, five, or seven or more segments are rewritten, and any other count is returned
        /// unchanged, e.g. "TFX.HSI.06.201701" becomes "06 201701".
        /// </summary>
        public static string TC_getShowSymbol(string symbol)
        {
            String[] sLength = symbol.Split('.');
            if (sLength.Length == 4)//ex. TFX.HSI.06.201701
            {
                return String.Format("{0} {1}", sLength[2], sLength[3]);
            }
            else if (sLength.Length == 5)//ex. TFX.HSI.06.201701.*
            {
                return String.Format("{0} {1}", sLength[3], sLength[4]);
            }
            else if (sLength.Length >= 7)//ex. TFX.OTC.GCUR.95.201801.P.19850
            {
                if (sLength.Length == 7)
                {
                    // With exactly seven segments the last segment is placed before the sixth, so
                    // "TFX.OTC.GCUR.95.201801.P.19850" becomes "95 201801 19850P".
                    return String.Format("{0} {1} {2}{3}", sLength[3], sLength[4], sLength[6], sLength[5]);
                }
                else
                {
                    // With more than seven segments, everything from index 6 on is rejoined with
                    // dots so a value containing dots stays whole, e.g. "...201801.P.19850.5"
                    // gives "95 201801 19850.5P".
                    String temp = sLength[6];
                    for (int i = 7; i < sLength.Length; i++)
                    {
                        temp = temp + "." + sLength[i];
                    }
                    return String.Format("{0} {1} {2}{3}", sLength[3], sLength[4], temp, sLength[5]);
                }
            }
            return symbol;
        }

        /// <summary>
        /// Splits a yyyyMMdd integer and an HHmmss integer into calendar fields and converts the
        /// result to local time; a default DateTime is returned when both inputs are zero or the
        /// fields are invalid.
        /// </summary>
        public static DateTime UtcToLocal(int idate, int itime)
        {
            DateTime tmp = new DateTime();
            // Only the case where both are zero returns early; a zero date with a nonzero time
            // reaches the constructor, which rejects year 0, and that exception is logged below.
            if (idate == 0 && itime == 0)//兩個都是0
            {
                Func.SystemLogger(LogStatus.SYSTEM, "UtcToLocal:", "Date or Time is zero");
                return tmp;
            }
            else
            {
                //20120101, 130000
                try
                {
                    // Worked example: 20120101 gives 20120101/10000 = 2012, 20120101%10000/100 = 1
                    // and 20120101%100 = 1; 130000 gives 13, 0 and 0 in the same way.
                    DateTime dt = new DateTime(idate / 10000, idate % 10000 / 100, idate % 100,
                        itime / 10000, itime % 10000 / 100, itime % 100);
                    // The constructed value has Unspecified kind, which ToLocalTime treats as UTC,
                    // so the inputs are read as UTC.
                    tmp = dt.ToLocalTime();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.SYSTEM, "MainControl", ex.StackTrace);
                    Func.SystemLogger(LogStatus.SYSTEM, "UtcToLocal:", idate.ToString() + "Time:" + itime.ToString());
                }
            }
            return tmp;
        }

        /// <summary>
        /// Parses with the exact format and the current culture (null provider), then converts to
        /// UTC, which treats the Unspecified parse result as local time; on a parse failure the
        /// error is logged and a default DateTime is returned.
        /// </summary>
        public static DateTime LocalToUtc(String datetime, String format)
        {
            DateTime ddd = new DateTime();
            try
            {
                ddd = DateTime.ParseExact(datetime, format, null).ToUniversalTime();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.SYSTEM, "MainControl", ex.StackTrace);
            }
            return ddd;//ex dt:2016061013:30:00
        }
        public Container.myPopup TC_UserPopup
        {
            get
            {
                return myPopup;
            }
        }
        /// <summary>
        /// The width must be stored before SetBarWidth runs, because that method reads it; the time
        /// line redraw is queued on its own dispatcher, so it runs later and its exceptions are
        /// logged, not thrown to the caller.
        /// </summary>
        public void TC_SetScaleWidth(double dwidth)
        {
            this.TC_ViewCanvasWidth = dwidth;
            this.SetBarWidth();
            if (timeLine != null)
            {
                timeLine.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        timeLine.TC_DrawTech(true);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.SYSTEM, this, ex.StackTrace);
                    }
                }));
            }
        }
        /// <summary>
        /// Bar width is canvas width divided by the bar count, which is m_viewDays when positive
        /// and otherwise m_count, plus TC_KbarOffset for a trend container that is not normal type;
        /// for example, a width of 600 over 120 days gives 5, and 300 over 150 gives 2.
        /// </summary>
        void SetBarWidth()
        {
            if (m_viewDays > 0)
            {
                this.TC_BarWidth = this.TC_ViewCanvasWidth / m_viewDays;
            }
            else
            {
                if (this.TC_ContainerType != ContainerType.trend || this.TC_isNormalType)
                {
                    this.TC_BarWidth = this.TC_ViewCanvasWidth / m_count;
                }
                else
                {
                    this.TC_BarWidth = this.TC_ViewCanvasWidth / (m_count + TC_KbarOffset);
                }
            }

            // A one-pixel gap is used only on bars wider than 3, so the 5-wide bar above gets a
            // gap and the 2-wide bar does not.
            if (this.TC_BarWidth > 3)
            {
                this.TC_BarGap = 1;
            }
            else
            {
                this.TC_BarGap = 0;
            }
        }

        /// <summary>
        /// Forces a full reload for the current symbol by saving the lines, dropping the history
        /// cache, deleting the cache file, and ordering the data again under the saved name.
        /// </summary>
        public void TC_forceRecovery()
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "Do TC_forceRecovery:" + m_symbol);
            if (m_symbol != "")
            {
                m_symbol_temp = m_symbol;
                // TC_SaveDrawLine builds its file name from m_symbol, so it has to run before
                // m_symbol is cleared two steps below.
                TC_SaveDrawLine();
                int DataCount;
                // The count sent with REMOVEHISTORYCACHE depends only on m_type: 3 below 4, 2 at
                // 4, and 1 above.
                if (m_type < 4)
                    DataCount = 3;
                else if (m_type == 4)
                    DataCount = 2;
                else
                    DataCount = 1;
                this.PublicTopic("REMOVEHISTORYCACHE", DataCount, m_symbol);
                m_symbol = "";
                // This path must match the one readSymbolData and saveSymbolData build:
                // TechData\<symbol>.D.dat, or .M.dat when m_type is 4.
                String FilePath = Prop.AppUsersRootPath + "TechData\\" + m_symbol_temp + ".";
                if (m_type != 4)
                    FilePath += "D.dat";
                else
                    FilePath += "M.dat";
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }
                OrderData(m_symbol_temp, m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK);
            }
        }
        /// <summary>
        /// Clears rList and fills it with cached KData records on or after the start date, and
        /// returns the start key (yyMMddHH) of the period after the last record in the file; it
        /// returns an empty string when there is no file, the file is empty, that last record is
        /// before the start, or reading fails.
        /// </summary>
        String readSymbolData(String symbol, List<KData> rList)
        {
            String strDBPath = Prop.AppUsersRootPath + "TechData\\" + symbol + ".";
            if (m_type != 4)
                strDBPath += "D.dat";
            else
                strDBPath += "M.dat";

            rList.Clear();
            if (!File.Exists(strDBPath))
            {
                return "";
            }
            String temp = "";            
            // The file is a run of fixed-size blocks of the marshalled KData layout that
            // saveSymbolData writes, so each loop pass consumes exactly one record.
            var size = Marshal.SizeOf(typeof(KData));
            FileStream fs = null;
            try
            {
                fs = new FileStream(strDBPath, FileMode.Open);
                // An empty file returns at once, before the do-while below, which would otherwise
                // read one block before testing the length.
                if (fs.Position >= fs.Length)
                {
                    fs.Close();
                    return temp;
                }

                byte[] arrByte = new byte[size];
                // start_date_k is compared in yyMMdd00 form; in the recovery case, with
                // m_RecoverTime 2016-06-10 and m_day_count_minK 3, AddDays(2) gives 2016-06-12 and
                // a key of 16061200.
                int start_date_k = int.Parse(m_startTime);
                if (isRecoverData)//由回復來
                {
                    DateTime dt = m_RecoverTime.AddDays(5 - m_day_count_minK);
                    start_date_k = int.Parse(String.Format("{0:yyMMdd00}", dt));
                }
                KData tmpKData;
                do
                {
                    fs.Read(arrByte, 0, size);
                    // The buffer is pinned only long enough to copy it into a KData value, and the
                    // handle is freed at once; tmpKData keeps the last record read for use after
                    // the loop.
                    GCHandle handle = GCHandle.Alloc(arrByte, GCHandleType.Pinned);
                    object obj = Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(KData));
                    handle.Free();
                    tmpKData = (KData)obj;

                    //utcDate是 2016年的話會成倍數因此只取後六位
                    if (tmpKData.Open == 0 || tmpKData.High == 0 || tmpKData.Low == 0 || tmpKData.Close == 0)
                    {

                        // A record with a zero price is only logged; it is still added to rList if
                        // it passes the date test below.
                        String temp1 = string.Format("ReadData-DataError:Date={0},Time={1},Open={2},High={3},Low={4},Close={5},Volume={6}",
                            tmpKData.Date, tmpKData.Time, tmpKData.Open, tmpKData.High, tmpKData.Low, tmpKData.Close, tmpKData.Volume);
                        Func.SystemLogger(LogStatus.DEBUG, this, temp1);
                    }

                    // Example: utcDate 20160612 % 1000000 = 160612, times 100 = 16061200, which
                    // puts the record in the same yyMMdd00 form as start_date_k, so a record is
                    // kept when its day is on or after the start day.
                    if (start_date_k <= tmpKData.utcDate % 1000000 * 100)
                        rList.Add(tmpKData);
                }
                while (fs.Position < fs.Length);
                fs.Close();
                fs = null;
                Func.SystemLogger(LogStatus.DEBUG, this, "readSymbolData-End:" + rList.Count);
                Func.SystemLogger(LogStatus.DEBUG, this, "readSymbolData-Date:" + tmpKData.utcDate);
                Func.SystemLogger(LogStatus.DEBUG, this, "readSymbolData-Time:" + tmpKData.utcTime);
                // The next-request key is derived only from the final record in the file, and only
                // when that record itself passed the date filter.
                if (start_date_k <= tmpKData.utcDate % 1000000 * 100)
                {
                    if (m_type == 4)
                    {
                        // For m_type 4, utcDate 20160610 and utcTime 133000 give m_yyyymmddhh
                        // 2016061013, and one hour later returns "16061014"; this also leaves
                        // m_yyyymmddhh set as a field.
                        m_yyyymmddhh = tmpKData.utcDate * 100 + (tmpKData.utcTime / 10000);
                        DateTime tmpDateTime = DateTime.ParseExact(m_yyyymmddhh.ToString(), "yyyyMMddHH", null);
                        temp = String.Format("{0:yyMMddHH}", tmpDateTime.AddHours(1));
                    }
                    else
                    {
                        // Other types use the Date field, not utcDate, plus one day: 20160610
                        // returns "16061100".
                        DateTime tmpDateTime = DateTime.ParseExact(tmpKData.Date.ToString(), "yyyyMMdd", null);
                        temp = String.Format("{0:yyMMdd00}", tmpDateTime.AddDays(1));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.SYSTEM, this, ex.StackTrace);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs = null;
                }
            }
            return temp;
        }
        /// <summary>
        /// Writes sList into the cache file on a new thread; nothing is written when saving is
        /// turned off, the list is empty, or m_day_count_minK is 1 or less.
        /// </summary>
        void saveSymbolData(String symbol, List<KData> sList)
        {
            if(!isSaveTechData)
                return;
            if (sList.Count == 0 || m_day_count_minK <= 1)
            {
                return;
            }
            // This thread is not marked as background, unlike the one in deleteSymbolData, so it
            // can keep the process running until the write ends.
            new Thread(() =>
            {
                // The mutex serialises concurrent saves to the cache; file errors inside the try
                // are caught, so the release at the end still runs after them.
                m_writeFileMutex.WaitOne();
                String dirPath = Prop.AppUsersRootPath + "TechData\\";
                String strDBPath = dirPath + symbol + ".";
                if (m_type != 4)
                    strDBPath += "D.dat";
                else
                    strDBPath += "M.dat";

                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                bool bWriteFile = true;
                try
                {
                    FileStream fs;
                    if (File.Exists(strDBPath))
                    {
                        fs = new FileStream(strDBPath, FileMode.Open);
                        int size;
                        byte[] bytes;
                        GCHandle handle;
                        object obj;
                        //讀第一筆
                        size = Marshal.SizeOf(typeof(KData));
                        bytes = new byte[size];
                        fs.Read(bytes, 0, size);
                        handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                        obj = Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(KData));
                        handle.Free();
                        KData firstKData = (KData)obj;

                        //讀最後一筆
                        fs.Seek(-size, SeekOrigin.End);
                        fs.Read(bytes, 0, size);
                        handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                        obj = Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(KData));
                        handle.Free();
                        KData lastKData = (KData)obj;
                        fs.Close();
                        fs = null;
                        // If the file already ends after the first new record, the new block would
                        // overlap stored data, so the write is skipped entirely.
                        if (lastKData.utcDate > sList[0].utcDate || (lastKData.utcDate == sList[0].utcDate && lastKData.utcTime > sList[0].utcTime))
                        {
                            Func.SystemLogger(LogStatus.DEBUG, this, "saveSymbolData:" + m_symbol + ":" + lastKData.utcDate + ":" + lastKData.utcTime);
                            bWriteFile = false;
                        }
                        else if (firstKData.utcDate > OriDataList.First().utcDate - 99)//例如現在開始是2015，記錄的是2007
                        {
                            fs = new FileStream(strDBPath, FileMode.Append);
                        }
                        else
                        {
                            // Rewrite path: the file is replaced by OriDataList records dated up
                            // to the last stored record's date, followed by sList.
                            File.Delete(strDBPath);
                            fs = new FileStream(strDBPath, FileMode.OpenOrCreate);
                            List<KData> _tmpList = new List<KData>();
                            foreach (KData tmpK in OriDataList)
                            {
                                if (tmpK.utcDate <= lastKData.utcDate)
                                {
                                    _tmpList.Add(tmpK);
                                }
                            }
                            _tmpList.AddRange(sList);
                            // From here, sList refers to a new list, so the Clear at the end
                            // empties that copy on this path but empties the caller's list on the
                            // other paths.
                            sList = _tmpList.ToList<KData>();
                        }
                    }
                    else
                    {
                        fs = new FileStream(strDBPath, FileMode.OpenOrCreate);
                    }
                    if (bWriteFile)
                    {
                        // Records are written in list order using the same marshalled size, which
                        // gives readSymbolData its fixed-size layout.
                        BinaryWriter writer = new BinaryWriter(fs);
                        foreach (KData tmpK in sList)
                        {
                            byte[] bytes = new byte[Marshal.SizeOf(tmpK)];
                            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                            Marshal.StructureToPtr(tmpK, handle.AddrOfPinnedObject(), false);
                            handle.Free();
                            writer.Write(bytes);
                        }
                        writer.Close();
                        writer = null;
                        fs.Close();
                        fs = null;
                        Func.SystemLogger(LogStatus.DEBUG, this, "saveSymbolData:" + symbol);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.SYSTEM, this, ex.StackTrace);
                }
                sList.Clear();
                m_writeFileMutex.ReleaseMutex();
            }).Start();

        }
        /// <summary>
        /// The existence check runs on the calling thread, and only the delete itself runs on a
        /// background thread, where a failure is logged.
        /// </summary>
        void deleteSymbolData(String symbol)
        {
            String dirPath = Prop.AppUsersRootPath + "TechData\\";
            String fileName = dirPath + symbol + ".";
            if (m_type != 4)
                fileName += "D.dat";
            else
                fileName += "M.dat";

            if (!File.Exists(fileName))
                return;

            new Thread(() =>
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "deleteSymbolData:" + symbol);
                try
                {
                    File.Delete(fileName);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.SYSTEM, this, ex.StackTrace);
                }
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Path of the line file that TC_putDrawLine last loaded; saving writes only to the file
        /// matching it.
        /// </summary>
        String m_lineFile = "";//畫線已讀回的檔案
        /// <summary>
        /// File name is AppUsersPath + symbol + "(" + type + ")line.ini", or with ".&lt;minute
        /// interval&gt;" added for type 4, e.g. "X(2)line.ini" or "X(4.5)line.ini"; the file is
        /// overwritten with one saveStatus line per entry in mylineList.
        /// </summary>
        public void TC_SaveDrawLine()
        {
            String fileName = Prop.AppUsersPath + m_symbol + "(" + m_type;
            if (m_type != 4)
                fileName += ")line.ini";
            else
                fileName += "." + m_minute_interval + ")line.ini";
            if (fileName != m_lineFile || (TC_ContainerType == ContainerType.trend && !TC_isNormalType))//未讀回此檔的畫線不存, 走勢圖不存
                return;
            //overWrite the file
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            using (StreamWriter writer = new StreamWriter(fileName))
            {
                for (int i = 0; i < mylineList.Count; i++)
                {
                    writer.WriteLine(mylineList[i].saveStatus());
                }
                writer.Close();
            }
        }
        /// <summary>
        /// Loads lines once for each file name; m_lineFile is set before the existence check, so a
        /// symbol with no file yet still allows its lines to be saved later.
        /// </summary>
        public void TC_putDrawLine()
        {
            String fileName = Prop.AppUsersPath + m_symbol + "(" + m_type;
            if (m_type != 4)
                fileName += ")line.ini";
            else
                fileName += "." + m_minute_interval + ")line.ini";
            if (fileName == m_lineFile)//已讀回
                return;
            m_lineFile = fileName;
            if (File.Exists(fileName))
            {
                using (StreamReader reader = new StreamReader(fileName))
                {
                    String line = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        String[] param = line.Split(',');
                        // The first comma field picks the target container; lines whose container
                        // is not in mapTechContainers are skipped, and a non-numeric first field
                        // makes int.Parse throw.
                        int iPathType = int.Parse(param[0]);
                        if (mapTechContainers.ContainsKey(iPathType))
                        {
                            mapTechContainers[iPathType].foundation.TC_putDrawLine(param);
                        }
                    }
                    reader.Close();
                }
            }
        }
        /// <summary>
        /// Only LineList.txt entries with exactly four ';' fields are used; the first field is the
        /// integer key and the third is the name.
        /// </summary>
        public void GetmapLine()//獲得名稱列表
        {
            List<string> list = TC_LoadLineList();
            for (int i = 0; i < list.Count; i++)
            {
                String[] arrline = list[i].Split(';');
                if (arrline.Length == 4)
                {
                    mapLine.Add(Convert.ToInt32(arrline[0]), arrline[2]);
                }
            }
        }

        /// <summary>
        /// Returns every line of LineList.txt in order, or an empty list when the file does not
        /// exist.
        /// </summary>
        public List<String> TC_LoadLineList()
        {
            List<String> mlist = new List<String>();
            string filename = Prop.AppRootPath + @"LineList.txt";
            if (filename == "")
                return mlist;
            if (File.Exists(filename))
            {
                using (StreamReader reader = new StreamReader(filename))
                {
                    String line = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        mlist.Add(line);
                    }
                    reader.Close();
                }
            }
            return mlist;
        }
        /// <summary>
        /// Assigning by index replaces any line class already registered for the type.
        /// </summary>
        public void TC_AddLineClass(int type, BaseDrawLine lineComponent)
        {
            mapLineClass[type] = lineComponent;
        }
        /// <summary>
        /// Returns null for a type that was never registered, so callers must check the result.
        /// </summary>
        public BaseDrawLine TC_DrawLineClass(int type)
        {
            if (mapLineClass.ContainsKey(type))
            {
                return mapLineClass[type];
            }
            return null;
        }
        /// <summary>
        /// The index recorded for the current control is drawList.Count taken before the three
        /// Adds, so it equals the new entry's position in drawList, lineList and mylineList.
        /// </summary>
        public void TC_AddCustomLine(linePath drawline)
        {
            List<int> tmp = new List<int>();
            if (mapDrawLine.ContainsKey(TC_DrawLineControl))
            {
                tmp = mapDrawLine[TC_DrawLineControl];
            }
            tmp.Add(drawList.Count);
            mapDrawLine[TC_DrawLineControl] = tmp;
            mylineList.Add(drawline);
            lineList.Add(drawline.drawPath);
            TC_DrawLineControl.PreviewMouseRightButtonDown += Mouse_Right_Event;
            TC_DrawLineControl.MouseLeftButtonDown += Select_Canvas;
            drawList.Add(TC_DrawLineControl);
        }
        /// <summary>
        /// The Path is removed from its parent canvas before the lists are trimmed; if drawline is
        /// not in mylineList, IndexOf returns -1 and RemoveLineAt ignores it.
        /// </summary>
        public void TC_RemoveDrawLine(linePath drawline)
        {
            drawline.TC_parent.Tech_Canvas.Children.Remove(drawline.drawPath);
            if (drawList.Count > 0)
            {
                RemoveLineAt(mylineList.IndexOf(drawline));
            }
        }
        /// <summary>
        /// Removes entry idx from all three lists and repairs mapDrawLine: idx is removed as a
        /// value from its control's list, and every larger index is lowered by one; for example,
        /// {0,2} and {1,3} with idx 1 become {0,1} and {2}.
        /// </summary>
        private void RemoveLineAt(int idx)
        {
            if (idx < 0) return;
            drawList[idx].Tech_Canvas.Children.Remove(lineList[idx]);
            if (mapDrawLine.ContainsKey(drawList[idx])) mapDrawLine[drawList[idx]].Remove(idx);
            foreach (var idxList in mapDrawLine.Values)
                for (int j = 0; j < idxList.Count; j++)
                    if (idxList[j] > idx) idxList[j]--;
            drawList.RemoveAt(idx);
            lineList.RemoveAt(idx);
            mylineList.RemoveAt(idx);
        }
        public void TC_AddOrdermLine(linePath drawline)
        {
            ordlineList.Add(drawline);
        }
        public void TC_removeOrdermLine(linePath drawline)
        {
            ordlineList.Remove(drawline);
        }
        /// <summary>
        /// Undoes the newest line; removing the last element of that control's index list works
        /// because TC_AddCustomLine appends rising indices, so the newest index is always last.
        /// </summary>
        public void TC_drawLineReverse()
        {
            if (drawList.Count > 0)
            {
                if (mapDrawLine.ContainsKey(drawList[drawList.Count - 1])) mapDrawLine[drawList[drawList.Count - 1]].RemoveAt(mapDrawLine[drawList[drawList.Count - 1]].Count - 1);
                drawList[drawList.Count - 1].Tech_Canvas.Children.Remove(lineList[lineList.Count - 1]);
                drawList.RemoveAt(drawList.Count - 1);
                lineList.RemoveAt(lineList.Count - 1);
                mylineList[mylineList.Count - 1] = null;
                mylineList.RemoveAt(mylineList.Count - 1);
            }
        }
        void MI_Click(object sender, RoutedEventArgs e)
        {
            Delete_Key();
        }
        public void Delete_Key()
        {
            delete_path();
        }
        /// <summary>
        /// Double clicks are ignored; the menu holds a delete item only while a path is selected,
        /// and otherwise it is cleared so no menu opens.
        /// </summary>
        void Mouse_Right_Event(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1) return;
            Canvas obj = sender as Canvas;
            if (remotepath == null)
            {
                obj.ContextMenu = null;
                return;
            }
            MenuItem MI = new MenuItem();
            MI.Header = Func.GetResource("TechLine.Control.DeleteLine", "DeleteLine").ToString();
            MI.Click += MI_Click;
            obj.ContextMenu = new ContextMenu();
            obj.ContextMenu.Items.Add(MI);
        }
        /// <summary>
        /// Hit tests at the mouse position and walks up the visual tree toward the canvas,
        /// selecting the first Path found; a click that reaches the canvas itself clears the
        /// selection unless Ctrl is held.
        /// </summary>
        void Select_Canvas(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1) return;
            Canvas obj = sender as Canvas;
            Point point = Mouse.GetPosition(obj);
            IInputElement hitTestResult = obj.InputHitTest(point);
            while (hitTestResult != obj)
            {
                if (hitTestResult != null && hitTestResult is System.Windows.Shapes.Path)
                {
                    Select_drawline_Canvas(hitTestResult, null);
                    break;
                }
                hitTestResult = System.Windows.Media.VisualTreeHelper.GetParent((DependencyObject)hitTestResult) as IInputElement;
            }
            if (remotepath != null && hitTestResult == obj)
            {
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))//不是按ctrl 才resume顏色
                {
                    RestorePath();
                }
            }
        }
        /// <summary>
        /// Gives the default line color back to the multi-selection, or otherwise to the single
        /// selected path; each path is removed and added again, which moves it to the end of
        /// Children so it draws on top.
        /// </summary>
        void RestorePath()
        {
            if (remotepathlist.Count != 0)
            {
                foreach (System.Windows.Shapes.Path p in remotepathlist)
                {
                    for (int i = 0; i < drawList.Count; i++)
                    {
                        if (drawList[i].Tech_Canvas.Children.Contains(p) && mapDrawLine.ContainsKey(drawList[i]))
                        {
                            drawList[i].Tech_Canvas.Children.Remove(p);//先移掉path                                          
                            p.Stroke = TC_DrawLineColor;
                            drawList[i].Tech_Canvas.Children.Add(p);
                            break;
                        }
                    }
                }
                remotepathlist.Clear();
                remotepath = null;
            }
            else
            {
                for (int i = 0; i < drawList.Count; i++)
                {
                    if (drawList[i].Tech_Canvas.Children.Contains(remotepath) && mapDrawLine.ContainsKey(drawList[i]))
                    {
                        drawList[i].Tech_Canvas.Children.Remove(remotepath);//先移掉path                                          
                        remotepath.Stroke = TC_DrawLineColor;
                        drawList[i].Tech_Canvas.Children.Add(remotepath);
                        remotepath = null;
                        break;
                    }
                }
            }
        }
        void Select_drawline_Canvas(Object sender, MouseButtonEventArgs e)
        {
            // Remove_drawline_Canvas returns early while this flag is true.
            if (!canremove) canremove = true;
            // With Ctrl held, the previous selection joins remotepathlist to build a
            // multi-selection; without Ctrl, any earlier highlight is restored first.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (remotepath != null)
                {
                    if (!remotepathlist.Contains(remotepath)) remotepathlist.Add(remotepath);
                }
            }
            else
            {
                if (remotepath != null) RestorePath();
            }
            // The clicked path becomes remotepath and is highlighted but is not yet in
            // remotepathlist; a later Ctrl click or delete_path adds it.
            remotepath = sender as System.Windows.Shapes.Path;
            for (int i = 0; i < drawList.Count; i++)
            {
                if (drawList[i].Tech_Canvas.Children.Contains(remotepath) && mapDrawLine.ContainsKey(drawList[i]))
                {
                    drawList[i].Tech_Canvas.Children.Remove(remotepath);//先移掉path
                    remotepath.Stroke = new SolidColorBrush(Color.FromRgb(125, 124, 100));
                    drawList[i].Tech_Canvas.Children.Add(remotepath);
                }
            }
        }

        /// <summary>
        /// Each path's index is looked up again just before it is removed, because RemoveLineAt
        /// shifts the positions of later entries.
        /// </summary>
        void delete_path()
        {
            if (remotepathlist.Count != 0)
            {
                if (remotepath != null && !remotepathlist.Contains(remotepath)) remotepathlist.Add(remotepath);
                foreach (System.Windows.Shapes.Path p in remotepathlist)
                {
                    RemoveLineAt(lineList.IndexOf(p));
                }
                remotepathlist.Clear();
                remotepath = null;
            }
            else
            {
                if (remotepath != null)
                {
                    RemoveLineAt(lineList.IndexOf(remotepath));
                }
                remotepath = null;
            }
        }
        public void Remove_drawline_Canvas(object sender, MouseButtonEventArgs e)
        {
            if (canremove) return;
            canremove = true;
            remotepath = sender as System.Windows.Shapes.Path;
            delete_path();
        }
        /// <summary>
        /// Clears every child of each tracked canvas, not only the line paths; closed panes with a
        /// null canvas are skipped.
        /// </summary>
        public void TC_drawLineClear()
        {
            for (int i = 0; i < drawList.Count; i++)
            {
                if (drawList[i].Tech_Canvas != null)//已關閉的窗格
                    drawList[i].Tech_Canvas.Children.Clear();
            }
            drawList.Clear(); mapDrawLine.Clear();
            lineList.Clear(); mylineList.Clear();
        }
        /// <summary>
        /// Redraws the lines belonging to bctrl through its indices in mapDrawLine, and redraws
        /// order lines on that control only when TC_OrderCtrl is set.
        /// </summary>
        public void TC_drawLineSlider(BaseControl bctrl, Boolean isSlider)
        {
            if (lineList.Count > 0 && mapDrawLine.ContainsKey(bctrl) && mapDrawLine[bctrl].Count > 0)
            {
                for (int i = 0; i < mapDrawLine[bctrl].Count; i++)
                {
                    int iMaplinIdx = mapDrawLine[bctrl][i];
                    mylineList[iMaplinIdx].reDrawPath();
                }
            }

            if (this.TC_OrderCtrl != null)
            {
                foreach (linePath oLine in this.ordlineList)
                {
                    if (oLine.TC_parent == bctrl)
                    {
                        oLine.reDrawPath();
                    }
                }
            }
        }
        /// <summary>
        /// sparam is "from,to" in bar positions; from &lt; to zooms in, and otherwise the view is
        /// restored, while input without exactly two fields is ignored and non-numeric fields make
        /// int.Parse throw.
        /// </summary>
        public void TC_ZoomView(String sparam)
        {
            String[] param = sparam.Split(',');
            if (param.Count() != 2)
                return;
            int from = int.Parse(param[0]);
            int to = int.Parse(param[1]);
            if (from < to)
            {
                // Only the first zoom step saves the view, so repeated zooms still restore to the
                // original.
                if (!isZoomIn)
                {
                    isZoomIn = true;
                    m_oldShift = m_shift;
                    m_oldViewDays = m_viewDays;
                }
                // Example: with 500 bars and m_index 0, "380,479" gives 100 view days, shift
                // 500-1-479 = 20, and the message "DataCount:120:100".
                int _viewDays = to - from + 1;
                int _shift = TC_DataList_All.Count - 1 - to - m_index;
                if (m_shift != _shift || m_viewDays != _viewDays)
                {
                    TC_SetSlider(_shift, _viewDays);
                    String values = String.Format("DataCount:{0}:{1}", _shift + _viewDays, _viewDays);
                    Func.SendMessage(this, MessageType.NOTIFY_CONTENT, values, M_ZoomIn);
                }
            }
            else
            {
                isZoomIn = false;
                if (m_shift != 0 || m_viewDays != m_oldViewDays)
                {
                    // Restoring always returns to shift 0, the newest bars, with the saved view
                    // size.
                    TC_SetSlider(0, m_oldViewDays);
                    String values = String.Format("DataCount:{0}:{1}", m_oldViewDays, m_oldViewDays);
                    Func.SendMessage(this, MessageType.NOTIFY_CONTENT, values, M_ZoomIn);
                }
            }
            SetBarWidth();
        }
        /// <summary>
        /// Moves the crosshair one bar by lowering ShowIdx; a step below TC_ViewBarIndex, or any
        /// step while the view is moving, is queued in TC_KeyRL as +1.
        /// </summary>
        public void SetRight()
        {
            if (IsMoveView)
            {
                TC_KeyRL.Add(1);
                return;
            }
            if (ttH == null)
                return;
            BaseScale scale = this.TC_GetMainScale();
            if (scale == null)
                return;
            if (KDataList.Count > 0 && ShowIdx > 0 && ShowIdx <= KDataList.Count)
            {
                ShowIdx--;
                if (ShowIdx < this.TC_ViewBarIndex)
                {
                    TC_KeyRL.Add(1);
                }
                // ttH.Y includes TC_ShiftHeader, so the header shift is taken off again before the
                // value is passed to DrawInfo.
                ttH.Y = scale.GetOnlyYcoordinate(this.TC_DataList_All[ShowIdx].Close / 1e10) + TC_ShiftHeader;
                mouseMoveCollection.Add(ShowIdx);
                // Decimal places are counted after the '.' in s_decimal, and a result less than
                // its length minus 2 becomes 1: "0.01" keeps 2, while "100.25" gives 2 < 4 and
                // rounds to 1.
                int wantLength = s_decimal.Length - s_decimal.IndexOf(".") - 1;
                if (wantLength < s_decimal.Length - 2)
                {
                    wantLength = 1;
                }
                String value = Math.Round(this.TC_DataList_All[ShowIdx].Close / 1e10, wantLength, MidpointRounding.AwayFromZero).ToString();
                scale.DrawInfo(ttH.Y - TC_ShiftHeader, ref value);
                TC_ShowTimeInfo(ShowIdx);
            }
            else
            {
                TC_KeyRL.Add(1);
                mouseMoveCollection.Add(ShowIdx);
            }
        }
        /// <summary>
        /// Mirror of SetRight: ShowIdx rises up to KDataList.Count - 1, and moving past
        /// TC_ViewBarIndex + TC_ViewBarCount, or any step while the view is moving, queues -1 in
        /// TC_KeyRL.
        /// </summary>
        public void SetLeft()
        {
            if (IsMoveView)
            {
                TC_KeyRL.Add(-1);
                return;
            }

            if (ttH == null)
                return;

            BaseScale scale = this.TC_GetMainScale();
            if (scale == null)
                return;

            if ((ShowIdx < KDataList.Count - 1) && (ShowIdx > -1) && (KDataList.Count > 0))
            {
                ShowIdx++;
                if (ShowIdx >= this.TC_ViewBarIndex + this.TC_ViewBarCount)
                {
                    TC_KeyRL.Add(-1);
                }
                ttH.Y = scale.GetOnlyYcoordinate(this.TC_DataList_All[ShowIdx].Close / 1e10) + TC_ShiftHeader;
                mouseMoveCollection.Add(ShowIdx);
                int wantLength = s_decimal.Length - s_decimal.IndexOf(".") - 1;
                if (wantLength < s_decimal.Length - 2)
                {
                    wantLength = 1;
                }
                String value = Math.Round(this.TC_DataList_All[ShowIdx].Close / 1e10, wantLength, MidpointRounding.AwayFromZero).ToString();
                scale.DrawInfo(ttH.Y - TC_ShiftHeader, ref value);
                TC_ShowTimeInfo(ShowIdx);
            }
            else
            {
                TC_KeyRL.Add(-1);
                mouseMoveCollection.Add(ShowIdx);
            }

        }
        /// <summary>
        /// Loads name;value pairs from the first two ';' fields only while MapCustSetting is empty,
        /// so later calls keep the first load; lines with fewer than two fields are skipped.
        /// </summary>
        public void RestoreCustSetting()
        {
            String bindFile = Prop.AppUsersPath + @"TechAppTechLineSetting.txt";
            if (bindFile == "")
                return;
            if (MapCustSetting.Count > 0)
                return;
            if (File.Exists(bindFile))
            {
                using (StreamReader reader = new StreamReader(bindFile))
                {
                    String line = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        String[] arrLine = line.Split(';');
                        if (arrLine.Count() > 1)
                            MapCustSetting.Add(arrLine[0], arrLine[1]);
                    }
                    reader.Close();
                }
            }
        }
    }
}

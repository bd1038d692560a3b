// Stands in for the platform framework (I4Framework.Func): log, resources, settings, message bus, images.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static I4Framework.Define;

namespace I4Framework
{
    public static class Func
    {
        static readonly object sync = new object();
        static readonly Dictionary<string, List<object>> groups = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, Dictionary<string, string>> stores = new Dictionary<string, Dictionary<string, string>>();

        public static void SystemLogger(LogStatus status, object sender, params string[] msg)
        {
            lock (sync) File.AppendAllText(Prop.AppUsersPath + "SystemLog.txt", $"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff}\t{status}\t{sender?.GetType().FullName}\t{string.Join(" ", msg ?? new string[0])}{Environment.NewLine}");
        }

        public static object GetResource(string key, string defaultValue = null) => Application.Current?.TryFindResource(key) ?? defaultValue ?? key;

        public static void RegisterMessage(object receiver, string group, bool? flag = null)
        {
            lock (groups)
            {
                if (!groups.TryGetValue(group, out var list)) groups[group] = list = new List<object>();
                if (!list.Contains(receiver)) list.Add(receiver);
            }
        }

        public static void UnRegisterMessage(object receiver, string group)
        {
            lock (groups) if (groups.TryGetValue(group, out var list)) list.Remove(receiver);
        }

        public static void SendMessage(object sender, MessageType type, object data, string group) => Send(sender, type, data, null, group);

        public static void SendMessage(object sender, MessageType type, object data, DispatcherPriority priority, string group) => Send(sender, type, data, priority, group);

        static void Send(object sender, MessageType type, object data, DispatcherPriority? priority, string group)
        {
            object[] receivers;
            lock (groups) receivers = groups.TryGetValue(group, out var list) ? list.ToArray() : new object[0];
            foreach (var r in receivers)
            {
                var m = r.GetType().GetMethod("OnFrameworkMessageEx", new[] { typeof(object), typeof(MessageType), typeof(object), typeof(object) });
                if (m == null) continue;
                Action call = () => { try { m.Invoke(r, new[] { sender, type, data, group }); } catch (Exception ex) { SystemLogger(LogStatus.ERROR, r, group, (ex.InnerException ?? ex).ToString()); } };
                var d = (r as DispatcherObject)?.Dispatcher ?? Application.Current?.Dispatcher;
                if (d == null || (priority == null && d.CheckAccess())) call();
                else d.BeginInvoke(call, priority ?? DispatcherPriority.Normal);
            }
        }

        static Dictionary<string, string> Store(string file)
        {
            if (stores.TryGetValue(file, out var d)) return d;
            stores[file] = d = new Dictionary<string, string>();
            if (File.Exists(file))
                foreach (var line in File.ReadAllLines(file))
                {
                    int i = line.IndexOf('=');
                    if (i > 0) d[line.Substring(0, i)] = line.Substring(i + 1);
                }
            return d;
        }

        static string Get(string file, string key, string defaultValue)
        {
            lock (sync) return Store(file).TryGetValue(key, out var v) ? v : defaultValue;
        }

        static void Set(string file, string key, string value)
        {
            lock (sync)
            {
                var d = Store(file);
                d[key] = value;
                File.WriteAllLines(file, d.Select(p => p.Key + "=" + p.Value));
            }
        }

        static string AppFile => Prop.AppUsersPath + "AppProperty.txt";
        static string CommonFile => Prop.AppUsersPath + "AppCommonProperty.txt";

        public static string GetAppProperty(string key, string defaultValue) => Get(AppFile, key, null) ?? Get(Prop.AppConfituresPath + "AppDefault.txt", key, defaultValue);
        public static void SetAppProperty(string key, string value) => Set(AppFile, key, value);
        public static string GetAppCommonProperty(string key, string defaultValue) => Get(CommonFile, key, null) ?? GetAppCommonDefaultProperty(key, defaultValue);
        public static void SetAppCommonProperty(string key, string value, bool save = true) => Set(CommonFile, key, value);
        public static string GetAppCommonDefaultProperty(string key, string defaultValue) => Get(Prop.AppConfituresPath + "AppCommonDefault.txt", key, defaultValue);
        public static string GetAppPermanentData(string key, string defaultValue) => Get(AppFile, key, defaultValue);
        public static string GetAppGlobalPermanentData(string key, string defaultValue, bool flag) => Get(CommonFile, key, defaultValue);

        public static ImageSource GetImageFromFile(object sender, string path, System.Drawing.Imaging.ImageFormat format, bool flag = false) => LoadImage(Path.IsPathRooted(path) ? path : Prop.AppRootPath + path);

        public static BitmapImage GetBitmapImage(object sender, string fileName, bool flag1 = false, bool flag2 = false) => LoadImage(Prop.AppDictionariesAPath + "Images\\" + fileName);

        static BitmapImage LoadImage(string file)
        {
            if (!File.Exists(file)) return null;
            var img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.UriSource = new Uri(file, UriKind.Absolute);
            img.EndInit();
            img.Freeze();
            return img;
        }

        public static T TryFindLogicalParent<T>(DependencyObject child) where T : DependencyObject
        {
            for (var p = LogicalTreeHelper.GetParent(child); p != null; p = LogicalTreeHelper.GetParent(p))
                if (p is T t) return t;
            return null;
        }
    }
}

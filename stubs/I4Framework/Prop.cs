// Stands in for the platform framework (I4Framework.Prop): the host's folders and windows.
using System;
using System.IO;
using System.Windows;

namespace I4Framework
{
    public static class Prop
    {
        public static Window MainWindow { get; set; }
        public static FrameworkElement MainPage { get; set; }
        public static readonly string AppRootPath = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string AppDictionariesRPath = "Dictionaries/";
        public static readonly string AppDictionariesAPath = AppRootPath + "Dictionaries\\";
        public static readonly string AppConfituresPath = Dir(AppRootPath + "Configures\\");
        public static readonly string AppUsersRootPath = Dir(AppRootPath + "Users\\");
        public static readonly string AppUsersPath = Dir(AppUsersRootPath + Environment.UserName + "\\");
        static string Dir(string path) { Directory.CreateDirectory(path); return path; }
    }
}

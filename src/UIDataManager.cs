/*
 * Supplies the folder for calibration data files, a fixed number format string and typed lookup of
 * calibration parameters from an IParamList. The folder and format are static and fixed when the
 * type is first used; lookups go through a lazily created shared instance.
 */
using ZalmeFen.ManagerService;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;

namespace ZalmeFen.Controls.SystemCalib
{
    public class UIDataManager
    {
        static UIDataManager instance;

        #region 视觉设备用到的光栅，点位数据的文件夹位置
        /// <summary>
        /// Read from ConfigPath once at type initialization; a later change to the config file has
        /// no effect unless this is set again.
        /// </summary>
        public static string CalibDataDir { get; set; } = ConfigPath;
        #endregion

        public static string DataFormatStr { get; }

        /// <summary>
        /// Uses the LocalDataPath app setting when that key exists, else the application base
        /// directory, then appends CalibData.
        /// </summary>
        protected static string ConfigPath
        {
            get
            {
                var path = AppDomain.CurrentDomain.BaseDirectory;
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                List<string> tmpKeys = config.AppSettings.Settings.AllKeys.ToList<string>();
                if (tmpKeys.Contains("LocalDataPath"))
                {
                    path = config.AppSettings.Settings["LocalDataPath"].Value;
                }
                return System.IO.Path.Combine(path, "CalibData");
            }
        }

        static UIDataManager()
        {
            // Standard .NET fixed-point format with ten decimals: 1.5 formats as 1.5000000000.
            DataFormatStr = "F10";
        }

        public static UIDataManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new UIDataManager();
                }
                return instance;
            }
        }
        public UIDataManager()
        {

        }


        /// <summary>
        /// Gives null when the found parameter is not a T.
        /// </summary>
        public T GetUIData<T>(IParamList plist)
            where T : CalibParameterBase
        {
            IParameter thisPm = plist.GetParameter<T>();

            return thisPm as T;
        }

    }
}

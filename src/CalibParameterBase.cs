/*
 * Adds change notification to ParameterBase for the calibration parameter classes. A subclass
 * setter either calls RaisePropertyChanged directly or goes through SetAndNotify. SetAndNotify
 * writes the backing field and raises the event only when the new value differs from the old one.
 * IsManualCreated is a plain flag outside that notification path.
 */
using ZalmeFen.ManagerService;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// 实现参数属性变化通知
    /// </summary>
    public class CalibParameterBase : ParameterBase, INotifyPropertyChanged
    {
        /// <summary>
        /// 属性发生变化事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 触发属性更改事件的方法
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means that a subscriber removed between the
            // null check and the call cannot cause a NullReferenceException. With no subscribers,
            // nothing is raised.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 设置对象属性的值并触发属性更改事件
        /// </summary>
        /// <typeparam name="T">属性类型</typeparam>
        /// <param name="field">属性字段</param>
        /// <param name="value">属性值</param>
        /// <param name="propertyName">属性名称</param>
        /// <returns>属性是否发生更改的标志</returns>
        protected virtual bool SetAndNotify<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            // Uses the type's default equality, so for a reference type without an Equals override
            // only the same instance counts as equal. Example: setting 5 over 5 returns false and
            // raises nothing. The compiler fills propertyName with the calling member's name.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                RaisePropertyChanged(propertyName);

                return true;
            }
            else
                return false;
        }
        #region 属性解耦

        private bool isManualCreated = false;

        /// <summary>
        /// Setting this raises no PropertyChanged event.
        /// </summary>
        public bool IsManualCreated
        {
            get { return isManualCreated; }
            set { isManualCreated = value; }
        }


        #endregion
    }
}

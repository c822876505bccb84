/*
 * A process-wide singleton passes each button enable change, by key, to every subscriber of
 * BtnEnableChanged, and nothing happens when there are none; DelegateCommand here only forwards
 * its arguments to the canvas command.
 */
using System;

namespace ZalmeFen.Controls.Components
{
    /// <summary>
    /// 全局按钮使能：任务运行时通知按钮变灰
    /// </summary>
    public class GlobalBtnEnable
    {
        public static GlobalBtnEnable Instance { get; } = new GlobalBtnEnable();

        public event Action<string, bool> BtnEnableChanged;

        public void PublishEvent(string key, bool enabled)
        {
            BtnEnableChanged?.Invoke(key, enabled);
        }
    }

    public class DelegateCommand : ControlCanvas.DelegateCommand
    {
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
            : base(execute, canExecute)
        {
        }
    }
}

/*
 * Small models and helpers for the drawing canvas: PrimShape carries a region as an untyped
 * object, RectRegion describes a rectangle by its centre and size, DesignPanel registers an
 * inheritable crossing-line flag, and DelegateCommand adapts plain delegates to ICommand.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    public enum ToolType
    {
        Rectangle,
        Circle
    }

    /// <summary>
    /// 画布上的图形
    /// </summary>
    public class PrimShape
    {
        /// <summary>
        /// Typed as object, so consumers test it with a pattern such as is RectRegion before use.
        /// </summary>
        public object Region { get; set; }
    }

    /// <summary>
    /// 矩形区域，图像像素坐标：CenterPoint.X 为列，Y 为行
    /// </summary>
    public class RectRegion
    {
        public Point CenterPoint { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public static class DesignPanel
    {
        /// <summary>
        /// Inherits lets a value set on a container reach every descendant element; the default is
        /// false.
        /// </summary>
        public static readonly DependencyProperty IsCrossingLineVisibleProperty = DependencyProperty.RegisterAttached(
            "IsCrossingLineVisible", typeof(bool), typeof(DesignPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));
    }
}

namespace ZalmeFen.Controls.ControlCanvas
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<bool> canExecute;

        public DelegateCommand(Action execute, Func<bool> canExecute = null)
            : this(p => execute(), canExecute)
        {
        }

        protected DelegateCommand(Action<object> execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // The event is forwarded to CommandManager.RequerySuggested, so WPF re-asks CanExecute
            // on its own input events and the command never raises the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }

    public class DelegateCommand<T> : DelegateCommand
    {
        /// <summary>
        /// The cast throws when the command parameter is not a T, including a null parameter when T
        /// is a value type.
        /// </summary>
        public DelegateCommand(Action<T> execute)
            : base(p => execute((T)p), null)
        {
        }
    }
}

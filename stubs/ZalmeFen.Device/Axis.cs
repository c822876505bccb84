// Stand-in for the motion controller driver (ZalmeFen.Device axes and MortorMotion): a device that
// can't be had here. A simulated axis: a move sets the position at once and every wait succeeds.
using System.Threading;

namespace ZalmeFen.Device
{
    public class AxisState
    {
        public double ActualPos { get; set; }
    }

    public class AxisParam
    {
        public double AbsPos { get; set; }
        public double Velocity { get; set; }
    }

    public interface IAxis
    {
        string Name { get; }
        int AxisIndex { get; }
        AxisState State { get; }
        AxisParam Param { get; }
        void AbsoluteMove();
        bool WaitPosition(int timeOut, CancellationToken token = default);
        double GetPositionImmediate();
    }

    /// <summary>
    /// A simulated axis of the stand-in machine.
    /// </summary>
    public class SimulatedAxis : IAxis
    {
        public SimulatedAxis(string name, int axisIndex)
        {
            Name = name;
            AxisIndex = axisIndex;
        }

        public string Name { get; }
        public int AxisIndex { get; }
        public AxisState State { get; } = new AxisState();
        public AxisParam Param { get; } = new AxisParam();

        public void AbsoluteMove()
        {
            State.ActualPos = Param.AbsPos;
        }

        public bool WaitPosition(int timeOut, CancellationToken token = default)
        {
            return true;
        }

        public double GetPositionImmediate()
        {
            return State.ActualPos;
        }
    }
}

namespace ZalmeFen.Device.Motion
{
    public static class MortorMotion
    {
        public static void SafeAbsoluteMove(this IAxis axis, double pos, bool isWaitStop = false)
        {
            axis.Param.AbsPos = pos;
            axis.AbsoluteMove();
            if (isWaitStop)
            {
                axis.WaitPosition(int.MaxValue);
            }
        }

        public static void SafeRelativeMove(this IAxis axis, double distance, bool isWaitStop = false, bool isAlgorithm = false)
        {
            SafeAbsoluteMove(axis, axis.State.ActualPos + distance, isWaitStop);
        }
    }
}

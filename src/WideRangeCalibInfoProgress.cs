/*
 * Reports one calibration step: grid row and column, running index, measured point and whether it
 * succeeded.
 */
using System;

namespace ZalmeFen.Controls.SystemCalib
{
    public class WideRangeCalibInfoProgress
    {
        public int Row { get; set; }
        public int Col { get; set; }
        public int Index { get; set; }
        public VisionCalibDataItem VisionCalibDataItem { get; set; }
        public bool Result { get; set; }
    }
}

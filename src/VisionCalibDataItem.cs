/*
 * Pairs one image point in pixels with the matching ruler readings on X and Y, with an IsUse flag
 * that starts true. ToString prints the pixel pair and the ruler pair on two lines.
 */
using ZallavoFramework.Core.Common;

namespace ZalmeFen.Controls.SystemCalib
{
    public class VisionCalibDataItem : ViewModelBase
    {
        double _pixelX;
        double _pixelY;
        double _rulerX;

        double _rulerY;

        public double PixelX
        {
            get { return _pixelX; }
            set
            {
                _pixelX = value;
                RaisePropertyChanged("PixelX");
            }
        }

        public double PixelY
        {
            get { return _pixelY; }
            set
            {
                _pixelY = value;
                RaisePropertyChanged("PixelY");
            }
        }

        public double RulerX
        {
            get { return _rulerX; }
            set
            {
                _rulerX = value;
                RaisePropertyChanged("RulerX");
            }
        }

        public double RulerY
        {
            get { return _rulerY; }
            set
            {
                _rulerY = value;
                RaisePropertyChanged("RulerY");
            }
        }

        /// <summary>
        /// Starts true, so each new point is in use until cleared.
        /// </summary>
        bool _isuse = true;
        public bool IsUse
        {
            get { return _isuse; }
            set
            {
                _isuse = value;
                RaisePropertyChanged("IsUse");
            }
        }

        public override string ToString()
        {
            return string.Format("像素：{0},{1}\r\n光栅：{2},{3}", PixelX, PixelY, RulerX, RulerY);
        }

        
    }
}

/*
 * Cuts a matching template out of a live frame. MatchTemplateService holds the selected device and
 * a CameraModel that keeps a reference back to it; CreateTemplateSync snaps one frame from the
 * selected device's camera, takes the first drawn rectangle as the crop, copies it row by row into
 * a packed buffer, and hands that buffer with its size to WaferRecips.SaveTemplate.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SemiconductorVisionAlgorithm.SemiWaferRecip;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Device;
using ZalmeFen.ManagerService;

namespace ZalmeFen.Controls.PatternTemplate.ViewModel
{
    /// <summary>
    /// 模板制作服务：从所选相机截取模板
    /// </summary>
    public class MatchTemplateService
    {
        public MatchTemplateService(List<HardwareDevice> devices, IAxis axisX, IAxis axisY, IAxis axisZ, IAxis axisRotate)
        {
            CameraModel = new CameraModel(this);
        }

        public int SelectCameraIndex { get; set; }
        public HardwareDevice SelectItem { get; set; }
        public CameraModel CameraModel { get; }
    }

    public class CameraModel
    {
        private readonly MatchTemplateService service;

        public CameraModel(MatchTemplateService service)
        {
            this.service = service;
        }

        public bool IsShowFoldDialog { get; set; }
        public string TemplatePath { get; set; }
        public CreateTemplateViewModel CreateTemplateViewModel { get; } = new CreateTemplateViewModel();
        public CameraShowViewModel CameraShowViewModel { get; } = new CameraShowViewModel();

        /// <summary>
        /// Snaps the selected camera and saves the first region (the whole frame without one) as
        /// the template at TemplatePath.
        /// </summary>
        public bool CreateTemplateSync()
        {
            // SelectItem must be set and carry a camera wrapper before this is called; a null
            // there throws.
            var image = service.SelectItem.Camera.SnapImage();
            if (image == null)
            {
                return false;
            }
            int width = (int)image.Width, height = (int)image.Height, left = 0, top = 0;
            if (CameraShowViewModel.Regions?.FirstOrDefault()?.Region is RectRegion rect)
            {
                // Centre and size become a top-left corner: a rectangle centred at (100, 50) with
                // width 40 and height 20 gives left 80 and top 40, and the casts truncate
                // fractional pixels.
                left = (int)(rect.CenterPoint.X - rect.Width / 2);
                top = (int)(rect.CenterPoint.Y - rect.Height / 2);
                width = (int)rect.Width;
                height = (int)rect.Height;
            }
            // One byte per pixel; the crop must lie inside the frame, or Array.Copy below throws.
            var pixels = new byte[width * height];
            for (int row = 0; row < height; row++)
            {
                // The source stride is the full image width: with a 640-pixel-wide frame and the
                // crop above, row 0 starts at 40 * 640 + 80 = 25680.
                System.Array.Copy(image.BufferData, (top + row) * (int)image.Width + left, pixels, row * width, width);
            }
            WaferRecips.SaveTemplate(TemplatePath, pixels, width, height);
            return true;
        }
    }

    public class CreateTemplateViewModel
    {
        public double AngleStart1 { get; set; }
        public double AngleExtent1 { get; set; }
        public bool IsAngleStep1Auto { get; set; }
        public string Optimization { get; set; }
        public string Metric { get; set; }
        public bool IsPyramidAuto { get; set; }
        public string Contrast { get; set; }
        public bool IsMinContrastAuto { get; set; }
    }

    public class CameraShowViewModel
    {
        public ObservableCollection<PrimShape> Regions { get; set; }
        public Dictionary<ToolType, List<PrimShape>> TypeShapes { get; } = new Dictionary<ToolType, List<PrimShape>>();
    }
}

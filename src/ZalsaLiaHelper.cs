/*
 * Wraps camera and motion-stage calibration for the vision system behind a lazily created
 * singleton, forwarding most calls to the CalibManager singleton, to the ComAlgorithm helper for
 * line angles and rotations, or, in the MWCalibManager region, to MWCalib.Manager.CalibManager.
 * Calibration objects are addressed by a camera serial string plus a slot id, and the code here
 * reads slot 0 back as SensorPix, slot 1 as CalibXY and slot 2 as CalibXYT. Several methods first
 * change calibration state held in memory by CalibManager and then read the object back and save
 * it under UIDataManager.CalibDataDir. Methods that only change memory, such as
 * CalibRelationCamera, leave the saved copy unchanged until a save method runs. Most wrappers
 * return the library's success flag unchanged, so callers must check it before using their out
 * values.
 */
using System;
using System.Collections.Generic;
using SemiconductorVisionAlgorithm.SemiParams;
using SemiconductorVisionAlgorithm.SemiCalib;
using SemiconductorVisionAlgorithm.SemiComAlgorithm;
using SemiconductorVisionAlgorithm.SemiCaliper;
using MWCalibDataStruct;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// Stateless apart from the singleton and the ComAlgorithm instance, so every calibration
    /// result lives in the manager singletons it calls, not in this object.
    /// </summary>
    public class ZalsaLiaHelper
    {
        /// <summary>
        /// Backing field for Instance; null until the first read of Instance.
        /// </summary>
        private static ZalsaLiaHelper instance;
        /// <summary>
        /// The first read constructs the helper, and that construction is what triggers the
        /// calibration-parameter load in the constructor, so Instance must be read before relying
        /// on loaded calibration data.
        /// </summary>
        public static ZalsaLiaHelper Instance
        {
            get
            {
                // A new helper is made only while the field is still null; every later read
                // returns that same object.
                if (instance == null)
                {
                    instance = new ZalsaLiaHelper();
                }
                return instance;
            }
        }
        private SensorPix sensor = new SensorPix();
        /// <summary>
        /// 通用算法
        /// </summary>
        private ComAlgorithm comAlgorithm = new ComAlgorithm();

        /// <summary>
        /// Caliper settings fixed at construction; the numeric values and the three strings are
        /// passed to CaliperParams exactly as written.
        /// </summary>
        private CaliperParams caliperParams = new CaliperParams(60, 55, 1.5, 50, 10, 20,
            0.25, "all", "all", "bicubic");

        /// <summary>
        /// Public, so code can also construct extra helpers besides Instance; each one re-runs the
        /// parameter initialisation below.
        /// </summary>
        public ZalsaLiaHelper()
        {
            // Loads the calibration parameters from the shared calibration directory before any
            // other call on this helper uses CalibManager.
            CalibManager.Instance.init_calib_params(UIDataManager.CalibDataDir);
        }
        /// <summary>
        /// 将传入的传感器数组保存到本地序列化数据中
        /// </summary>
        /// <param name="sensors">被保存的传感器数组</param>
        /// <returns></returns>
        public bool SaveSensors(List<SensorPix> sensors)
        {
            // Saves each sensor in list order into the same directory; an empty list saves
            // nothing.
            foreach (var sensor in sensors)
            {
                CalibManager.Instance.save_calib_params(UIDataManager.CalibDataDir, sensor);
            }
            // Returns true once the loop finishes, whatever the individual save calls returned, so
            // a caller cannot tell from this value which sensors were written.
            return true;
        }
        /// <summary>
        /// 将传入的传感器保存到本地序列化数据中
        /// </summary>
        /// <param name="sensor">被保存的传感器</param>
        /// <returns></returns>
        public bool SaveSensor(SensorPix sensor)
        {
            // Overload resolution picks this method for a SensorPix, and the CalibXYT overload
            // below for a motion platform, even though both share one name.
            return CalibManager.Instance.save_calib_params(UIDataManager.CalibDataDir, sensor);
        }

        /// <summary>
        /// 将传入的运动平台保存到本地序列化数据中
        /// </summary>
        /// <param name="platformCalib">被保存的运动平台</param>
        /// <returns></returns>
        public bool SaveSensor(CalibXYT platformCalib)
        {
            return CalibManager.Instance.save_calib_params(UIDataManager.CalibDataDir, platformCalib);
        }

        /// <summary>
        /// 保存运动平台 映射数据
        /// </summary>
        /// <param name="serial_number_src">对象</param>
        /// <returns></returns>
        public bool SaveMotionCali(string serial_number_src)
        {
            // Reads slot 1 for the given serial and casts it with as, so if the stored object is
            // not a CalibXY, motioncali is null and that null goes to the save call.
            CalibXY motioncali = CalibManager.Get_Calib_Object(serial_number_src, 1) as CalibXY;
            return CalibManager.Instance.save_calib_params(UIDataManager.CalibDataDir, motioncali);
        }
        /// <summary>
        /// 单点粗定位 单目无旋转偏移量
        /// </summary>
        /// <param name="cam_id"></param>
        /// <param name="imgWidth"></param>
        /// <param name="ImgHeight"></param>
        /// <param name="imgHandle"></param>
        /// <param name="point"></param>
        /// <param name="calib_id"></param>
        /// <returns></returns>
        public bool CaptureSingleCircleCenter(string cam_id, uint imgWidth, uint ImgHeight, IntPtr imgHandle, out Point point, int calib_id = 0)
        {
            bool bResult = false;
            double[] pt;
            // Camera is built with height before width, so the uint arguments are swapped in order
            // and cast to int here; calib_id selects which calibration slot the detection uses.
            bResult = CalibManager.Instance.calib_edge_circle(new Camera((int)ImgHeight, (int)imgWidth, "byte", imgHandle), cam_id, calib_id, UIDataManager.CalibDataDir, out pt);
            // The point is filled from pt even when bResult is false, so its coordinates are
            // meaningful only when the method returns true.
            point = new Point();
            point.X = pt[0];
            point.Y = pt[1];
            return bResult;
        }
        /// <summary>
        /// 获取点位中心 仅含平移
        /// </summary>
        /// <param name="Serial_number"></param>
        /// <param name="imgWidth"></param>
        /// <param name="ImgHeight"></param>
        /// <param name="imgHandle"></param>
        /// <param name="point"></param>
        /// <param name="calib_id"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public bool CaptureCircleCenter(string Serial_number, uint imgWidth, uint ImgHeight, IntPtr imgHandle, out Point point, int calib_id = 0, Rectangle1 rect = null)
        {
            bool bResult = false;
            point = new Point();
            // A null rect makes the detector search the whole image; a non-null rect selects the
            // ROI variant, which searches only inside that rectangle.
            if (rect == null)
            {
                double[] pt;
                bResult = CalibManager.Instance.calib_edge_circle(new Camera((int)ImgHeight, (int)imgWidth, "byte", imgHandle), Serial_number, calib_id, UIDataManager.CalibDataDir, out pt);
                point.X = pt[0];
                point.Y = pt[1];
            }
            else
            {
                // Same out-array handling as the full-image branch: pt[0] becomes X and pt[1]
                // becomes Y.
                double[] pt;
                bResult = CalibManager.Instance.calib_edge_circle_by_roi(new Camera((int)ImgHeight, (int)imgWidth, "byte", imgHandle), Serial_number, calib_id, rect, UIDataManager.CalibDataDir, out pt);
                point.X = pt[0];
                point.Y = pt[1];
            }
            return bResult;
        }

        /// <summary>
        /// 直接进行 运动平台的仿射变换
        /// </summary>
        /// <param name="cam_id">相机ID</param>
        /// <param name="ruler">标尺坐标</param>
        /// <param name="realpt">实际坐标</param>
        /// <param name="Rows">行</param>
        /// <param name="Columns">列</param>
        /// <param name="RowInterval">行间距离</param>
        /// <param name="ColInterval">列间距离</param>
        /// <returns></returns>
        public bool RulerToRealMaritex(string cam_id
             ,List<Point> ruler
             , List<Point> realpt, int Rows, int Columns,
             double RowInterval, double ColInterval, string filepath)
        {
            CalibXY motioncali;
            // Fits the motion-stage affine into slot 1 from paired ruler and real points laid out
            // as a Rows by Columns grid with the given spacings.
            bool bResult = CalibManager.Instance.calib_motion_affine(cam_id, 1, ruler, realpt, Rows, Columns, RowInterval, ColInterval, out motioncali);

            // The save runs whether or not the fit reported success, and it receives whatever
            // object the fit wrote to motioncali.
            bool save = CalibManager.Instance.save_calib_params(UIDataManager.CalibDataDir, motioncali);
            // Returns true only when both the fit and the save succeed; for example, a successful
            // fit with a failed save still returns false.
            return bResult && save;
        }

        /// <summary>
        /// 验证定位精度
        /// </summary>
        /// <param name="cam_id"></param>
        /// <param name="realpt1"></param>
        /// <param name="ruler"></param>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public bool CalibVerify(string cam_id
             , List<Point> realpt1, List<Point> ruler,
        string filepath
        , out double x_mean_offset
        , out double x_deviation
        , out double x_max_offset
        , out double y_mean_offset
        , out double y_deviation
        , out double y_max_offset)
        {
            // Checks accuracy against slot 1, the motion calibration. The six statistics come back
            // as mean offset, deviation and maximum offset for X and then for Y, and filepath is
            // passed last.
            return CalibManager.Instance.calib_xy_verify(cam_id, 1, realpt1, ruler, out
                x_mean_offset, out
                x_deviation, out
                x_max_offset, out
                y_mean_offset, out
                y_deviation, out
                y_max_offset, filepath);
        }

        /// <summary>
        /// 目标点的重复定位精度
        /// </summary>
        /// <param name="cam_id">相机ID</param>
        /// <param name="ruler">标尺坐标</param>
        /// <param name="pixs">像素坐标</param>
        /// <param name="pts">反转换后的像素坐标</param>
        /// <param name="mean_pts">平均点坐标</param>
        /// <param name="max_dis">最大偏差值</param>
        /// <param name="stdev">标准偏差值</param>
        /// <returns></returns>
        public bool CalibRepts(
            string cam_id,
            List<List<Point>> ruler,
            List<List<Point>> pixs,
            out List<List<Point>> pts,
            out List<Point> mean_pts,
            out List<double> max_dis,
            out List<double> stdev,
            string file_name)
        {
            // Uses slot 0, the pixel calibration. Each inner list of ruler and pixs is one
            // repeated measurement series, and the per-series results come back in mean_pts,
            // max_dis and stdev.
            return CalibManager.Instance.calib_repts(cam_id, 0, ruler, pixs, out pts, out mean_pts, out max_dis, out stdev, file_name);
        }

        /// <summary>
        /// 目标线段的重复定位精度
        /// </summary>
        /// <param name="cam_id"></param>
        /// <param name="ruler"></param>
        /// <param name="pixs"></param>
        /// <param name="pts"></param>
        /// <param name="mean_offsets"></param>
        /// <param name="max_offsets"></param>
        /// <param name="stdev"></param>
        /// <returns></returns>
        public bool CalibLines(
            string cam_id,
            List<List<Point>> ruler,
            List<List<Point>> pixs,
            out List<List<Point>> pts,
            out List<double> mean_offsets,
            out List<double> max_offsets,
            out List<double> stdev, string file_name)
        {
            // Line-based counterpart of CalibRepts on slot 0; it reports per-series mean and
            // maximum offsets instead of a mean point.
            return CalibManager.Instance.calib_lines(cam_id, 0, ruler, pixs, out pts, out mean_offsets, out max_offsets, out stdev, file_name);
        }
        /// <summary>
        /// 检测旋转中心
        /// </summary>
        /// <param name="serial_number">相机ID</param>
        /// <param name="ruler">标尺坐标</param>
        /// <param name="pixs">像素坐标</param>
        /// <param name="file_name">保存文件名</param>
        /// <param name="rPoint">旋转中心</param>
        /// <returns>是否成功</returns>
        public bool CalibPlatformRotateCentre(string serial_number,
                                                  List<Point> ruler,
                                                  List<Point> pixs,
                                                  string file_name,
                                                 out Point rPoint)
        {
            double r, c;

            // Solves the rotation centre against slot 2, the CalibXYT slot read back by
            // get_rotate_center, using the ruler positions.
            bool bResult = CalibManager.Instance.calib_rotate_plate_centre(serial_number, 2, ruler, out r, out c);
            rPoint = new Point();
            // The first library output r is stored in X and the second, c, in Y, so rPoint keeps
            // the library's row and column order.
            rPoint.X = r;
            rPoint.Y = c;


            return bResult;
        }
        /// <summary>
        /// 标定相机转换关系
        /// </summary>
        /// <param name="cameraId">相机ID</param>
        /// <param name="ruler">标尺坐标</param>
        /// <param name="pixs">像素坐标</param>
        /// <param name="file_name">保存文件名</param>
        /// <param name="rPoint">返回的矩阵参数</param>
        /// <returns></returns>
        public bool CalibRelationCamera(string cameraId,
                                              List<Point> ruler,
                                              List<Point> pixs,
                                              string file_name,
                                              out double[] rPoint)
        {
            // Fits the affine with pixel points as source and ruler points as destination, so the
            // resulting matrix maps pixel coordinates to ruler coordinates.
            bool bResult = CalibManager.Instance.calculate_sensor_affine(pixs, ruler, out rPoint);
            // The matrix is written to slot 0 even when bResult is false, and nothing is saved to
            // disk here; saveCameraRelationMatrix does the saving.
            CalibManager.Instance.set_affine_matrix(cameraId, 0, rPoint);
            return bResult;
        }
        /// <summary>
        /// 验证大小视野标定
        /// </summary>
        /// <param name="wideAngleCameraId">广角相机ID</param>
        /// <param name="roughCameraId">粗定位相机ID</param>
        /// <param name="exactCameraId">精定位相机ID</param>
        /// <param name="ruler">坐标</param>
        /// <param name="pixs">像素坐标</param>
        /// <param name="resErr">残差</param>
        public bool VerifyCalibLargeFieldCamera(string wideAngleCameraId,
            string roughCameraId, string exactCameraId,
            List<Point> ruler,
            List<Point> pixs,
            out List<double> resErr)
        {
            resErr = null;
            return false;
        }
        public bool GetRealByRuler(string roughCameraId, string exactCameraId, Point ruler, Point pixs, out Point realPoint)
        {
            // Forwards to the five-argument get_real_by_ruler with rough and exact camera ids; the
            // lower-case get_real_by_ruler wrapper further down calls the same form with an extra
            // lens flag.
            return CalibManager.Instance.get_real_by_ruler(roughCameraId, exactCameraId, ruler, pixs, out realPoint);
        }
        /// <summary>
        /// 标定相机关系
        /// </summary>
        /// <param name="src_pts">原图像坐标</param>
        /// <param name="dst_pts">目标图像坐标</param>
        /// <param name="array">矩阵</param>
        /// <returns></returns>
        public bool CalibCameraRelation(List<Point> src_pts, List<Point> dst_pts, out double[] array)
        {
            // Only computes the matrix from src_pts to dst_pts; unlike CalibRelationCamera it
            // stores nothing in any calibration slot.
            return CalibManager.Instance.calculate_sensor_affine(src_pts, dst_pts, out array);
        }
        /// <summary>
        /// 保存相机关系矩阵
        /// </summary>
        /// <param name="serial_number_src">关系矩阵的相机ID</param>
        /// <param name="file_dirctory">保存目录</param>
        public void saveCameraRelationMatrix(string serial_number_src, double[] array, string file_dirctory)
        {
            try
            {
                // A null or empty serial makes the method return quietly, without changing any
                // matrix or writing any file.
                if (string.IsNullOrEmpty(serial_number_src))
                {
                    return;
                }
                // The order matters: the matrix is set in slot 0 first, so the SensorPix read back
                // on the next line already holds it when it is saved.
                CalibManager.Instance.set_affine_matrix(serial_number_src, 0, array);
                SensorPix sensor = CalibManager.Get_Calib_Object(serial_number_src, 0) as SensorPix;

                // Saves into file_dirctory given by the caller, not the default
                // UIDataManager.CalibDataDir used by most other save paths.
                CalibManager.Instance.save_calib_params(file_dirctory, sensor);
            }
            catch (Exception e)
            {
                // The message goes to the console and throw; rethrows the same exception with its
                // original stack trace, so callers still see the failure.
                Console.WriteLine(e.Message);
                throw;
            }
        }
        /// <summary>
        /// 清除相机关系矩阵
        /// </summary>
        /// <param name="serial_number_src"></param>
        /// <returns></returns>
        public bool clearCameraRelationMatrix(string serial_number_src, string file_dirctory)
        {
            // Clears the slot 0 matrix in memory; the file is touched only if this clear reports
            // success.
            bool flag = CalibManager.Instance.clear_affine_maritex(serial_number_src, 0);
            if (flag)
            {
                SensorPix sensor = CalibManager.Get_Calib_Object(serial_number_src, 0) as SensorPix;

                // Returns the save result, so true means both the clear and the save succeeded.
                flag = CalibManager.Instance.save_calib_params(file_dirctory, sensor);
            }
            return flag;
        }

        /// <summary>
        /// 根据标尺获取实际坐标
        /// </summary>
        /// <param name="serial_number_src">当前相机</param>
        /// <param name="serial_number_dst">目标相机</param>
        /// <param name="ruler">标尺坐标</param>
        /// <param name="realpt">输出实际坐标</param>
        /// <returns></returns>
        public bool Get_real_by_ruler(string serial_number_src, string serial_number_dst, Point ruler, out Point realpt)
        {
            // Four-argument form of get_real_by_ruler: it converts a ruler point between source
            // and destination cameras with no pixel input.
            return CalibManager.Instance.get_real_by_ruler(serial_number_src, serial_number_dst, ruler, out realpt);
        }

        /// <summary>
        /// 旋转中心验证
        /// </summary>
        /// <param name="serial_number_src"></param>
        /// <param name="serial_number_dst"></param>
        /// <param name="ruler"></param>
        /// <param name="center"></param>
        /// <param name="deg"></param>
        /// <param name="rulerOut"></param>
        /// <param name="realOut"></param>
        /// <returns></returns>
        public bool Rotate_centre_verify(string serial_number_src, string serial_number_dst, Point ruler,
            Point center, double deg, out Point rulerOut, out Point realOut)
        {
            Point realpt;
            // Converts the ruler point to a real point first, because the rotation check below
            // works from that real point.
            bool flag = CalibManager.Instance.get_real_by_ruler(serial_number_src, serial_number_dst, ruler, out realpt);
            if (!flag)
            {
                // On a failed conversion both outputs are null and false is returned, without
                // running the rotation check.
                rulerOut = null;
                realOut = null;
                return flag;
            }
            // The outputs are set to null here because ref arguments must be definitely assigned
            // before the call; the library then fills them.
            rulerOut = null;
            realOut = null;
            // The library takes realOut before rulerOut, the reverse of this method's parameter
            // order.
            flag = CalibManager.Instance.ratate_centre_verify(serial_number_src, serial_number_dst, realpt, center, deg, ref realOut, ref rulerOut);


            return flag;
        }
        /// <summary>
        /// 图像中心点
        /// </summary>
        /// <param name="cameraId"></param>
        /// <param name="calibId"></param>
        /// <param name="pix">像素坐标</param>
        /// <param name="ruler">标尺坐标</param>
        /// <param name="CentrePoint">图像中心点</param>
        /// <returns></returns>
        public bool approch_image_centre(string cameraId, int calibId, Point pix, Point ruler, out Point CentrePoint)
        {
            // calibId picks the calibration slot the library uses to relate the pixel and ruler
            // points to the image centre.
            return CalibManager.Instance.approch_image_centre(cameraId, calibId, pix, ruler, out CentrePoint);
        }
        /// <summary>
        /// 清除原有的相机仿射变换矩阵
        /// </summary>
        /// <param name="serial_number_src"></param>
        /// <param name="CalibId"></param>
        /// <returns></returns>
        public bool clear_affine_maritex(string serial_number_src, int CalibId)
        {
            // Clears only in memory; clearCameraRelationMatrix is the variant that also saves the
            // cleared SensorPix.
            return CalibManager.Instance.clear_affine_maritex(serial_number_src, CalibId);
        }

        /// <summary>
        /// 运动平台获取旋转中心坐标 部分算法坐标
        /// </summary>
        /// <param name="cameraId"></param>
        /// <param name="CentrePoint"></param>
        /// <returns></returns>
        public bool get_rotate_center(string cameraId, out Point CentrePoint)
        {
            // Reads slot 2, which this code treats as the CalibXYT holding the rotation centre.
            CalibBase cpC = CalibManager.Get_Calib_Object(cameraId, 2);
            try
            {
                Point point = new Point();
                // If the slot is missing or holds another type, the as cast yields null and
                // reading X throws a NullReferenceException, which the catch below turns into a
                // false result.
                point.X = (cpC as CalibXYT).X;
                point.Y = (cpC as CalibXYT).Y;
                CentrePoint = point;
                return true;

            }
            catch (Exception)
            {
                // Failure leaves CentrePoint null, so callers must check the return value before
                // dereferencing it.
                CentrePoint = null;
                return false;
            }
        }
        /// <summary>
        /// 计算角度
        /// </summary>
        /// <param name="ph"></param>
        /// <param name="deg"></param>
        /// <returns></returns>
        public bool Calculate_LineDeg(double ph, out double deg)
        {
            // Makes the same ComAlgorithm call as CalculateLineDeg further down; the two differ
            // only in name.
            return comAlgorithm.CalculateLineDeg(ph, out deg);
        }
        /// <summary>
        /// 计算相对于图像中心的坐标
        /// </summary>
        /// <param name="srcPoint"></param>
        /// <param name="centerPoint"></param>
        /// <param name="deg"></param>
        /// <param name="dstPoint"></param>
        /// <returns></returns>
        public bool CalculateCentreRotation(Point srcPoint, Point centerPoint, double deg, ref Point dstPoint)
        {
            // dstPoint is passed by ref, so the caller must supply an assigned Point for the
            // library to fill.
            return comAlgorithm.CalculateCentreRotation(srcPoint, centerPoint, deg, ref dstPoint);
        }
        /// <summary>
        /// 计算图像梯度和偏差
        /// </summary>
        /// <param name="image"></param>
        /// <param name="serial_number"></param>
        /// <param name="calib_id"></param>
        /// <param name="focus_gradient"></param>
        /// <param name="focus_deviation"></param>
        /// <returns></returns>
        public bool get_focus_gradient_deviation(Camera[] image, string serial_number, int calib_id, out double[] focus_gradient, out double[] focus_deviation)
        {
            // Takes one Camera image per array entry, and the gradient and deviation values come
            // back in the out arrays.
            return CalibManager.Instance.get_focus_gradient_deviation(image, serial_number, calib_id, out focus_gradient, out focus_deviation);
        }
        /// <summary>
        /// 搜索视野偏移数据
        /// </summary>
        /// <param name="serial_number_src"></param>
        /// <param name="serial_number_dst"></param>
        /// <param name="low2high"></param>
        /// <param name="LowPoint"></param>
        /// <param name="highPoint"></param>
        /// <returns></returns>
        public bool Sensor2Sensor(string serial_number_src, string serial_number_dst, bool low2high, Point LowPoint, out Point highPoint)
        {
            // low2high is passed straight through and tells the library which way to convert the
            // point between the two sensors.
            return CalibManager.Instance.sensor_convert_sensor(serial_number_src, serial_number_dst, low2high, LowPoint, out highPoint);
        }

        /// <summary>
        /// 根据实际值获取标尺值
        /// </summary>
        /// <param name="serial_number_src"></param>
        /// <param name="serial_number_dst"></param>
        /// <param name="realpt"></param>
        /// <param name="ruler"></param>
        /// <returns></returns>
        public bool GetRulerByReal(
      string serial_number_src,
      string serial_number_dst,
      Point realpt,
      out Point ruler)
        {
            // Reverse of Get_real_by_ruler: it takes a real point and returns the ruler point for
            // the same camera pair.
            return CalibManager.Instance.get_ruler_by_real(serial_number_src,
                serial_number_dst,
               realpt,
               out ruler);
        }

        /// <summary>
        /// 获取实际坐标
        /// </summary>
        /// <param name="serial_number"></param>
        /// <param name="ruler"></param>
        /// <param name="pix"></param>
        /// <param name="realpt"></param>
        /// <param name="calib_id"></param>
        /// <returns></returns>
        public bool GetRealByPix(string serial_number, Point ruler, Point pix, out Point realpt, int calib_id = 0)
        {
            // Uses calibration slot calib_id, which defaults to 0, and passes false as the final
            // library flag.
            return CalibManager.Instance.get_real_by_pixel(serial_number, calib_id, ruler, pix, out realpt, false);
        }
        /// <summary>
        /// 获取标尺坐标
        /// </summary>
        /// <param name="serial_number"></param>
        /// <param name="ruler"></param>
        /// <param name="pix"></param>
        /// <param name="realpt"></param>
        /// <param name="calib_id"></param>
        /// <returns></returns>
        public bool GetRulerByPix(string serial_number, Point ruler, Point pix, out Point realpt, int calib_id = 0)
        {
            // Makes exactly the same library call as GetRealByPix with the same arguments, so both
            // return the same point in their out parameter.
            return CalibManager.Instance.get_real_by_pixel(serial_number, calib_id, ruler, pix, out realpt, false);
        }
        /// <summary>
        /// 根据相机获取匹配匹配的行列数
        /// </summary>
        /// <param name="serial_number"></param>
        /// <param name="PixelPts"></param>
        /// <param name="step"></param>
        /// <param name="rows"></param>
        /// <param name="cols"></param>
        /// <returns></returns>
        public bool CalculateRowColByPixPts(string serial_number, List<Point> PixelPts, double step, out int rows, out int cols)
        {
            // step is the grid spacing the library uses to work out how many rows and columns the
            // pixel points span.
            return CalibManager.Instance.GetPixelRowCol(serial_number, PixelPts, step, out rows, out cols);
        }
        /// <summary>
        /// 获取两个点位连线的方向角
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <param name="phi"></param>
        /// <returns></returns>
        public bool CalculateLineOrientation(Point point1, Point point2, out double phi)
        {
            // Passes each point as Y then X, so the library receives row and column order rather
            // than x and y.
            return comAlgorithm.CalculateLineOrientation(point1.Y, point1.X, point2.Y, point2.X, out phi);
        }
        /// <summary>
        /// 获取偏移角度 弧度制
        /// </summary>
        /// <param name="phi"></param>
        /// <param name="deg"></param>
        /// <returns></returns>
        public bool CalculateLineDeg(double phi, out double deg)
        {
            // Same call as Calculate_LineDeg above; phi is typically the value produced by
            // CalculateLineOrientation.
            return comAlgorithm.CalculateLineDeg(phi, out deg);
        }
        /// <summary>
        /// 获取排列顺序的真实坐标
        /// </summary>
        /// <param name="base_x"></param>
        /// <param name="base_y"></param>
        /// <param name="step"></param>
        /// <param name="rowNum"></param>
        /// <param name="colNum"></param>
        /// <param name="listRealPts"></param>
        /// <param name="xPositiveDir"></param>
        /// <param name="yPositiveDir"></param>
        public void SortRealPts(double base_x, double base_y, double step, int rowNum, int colNum, out List<Point> listRealPts, bool xPositiveDir = true, bool yPositiveDir = true)
        {
            // Generates a rowNum by colNum grid starting at base_x and base_y with spacing step;
            // the two flags, both true by default, choose the direction along each axis.
            CalibManager.Instance.SortRealPts(base_x, base_y, step, rowNum, colNum, out listRealPts, xPositiveDir, yPositiveDir);
        }
        /// <summary>
        /// 检测圆点像素 单目
        /// </summary>
        /// <param name="image"></param>
        /// <param name="serial_number"></param>
        /// <param name="calib_id"></param>
        /// <param name="pts"></param>
        /// <param name="filename"></param>
        /// <param name="cur_rows"></param>
        /// <param name="cur_cols"></param>
        /// <param name="isBigFov"></param>
        /// <returns></returns>
        public bool edge_circles_caliper(Camera image, string serial_number, int calib_id,
            Point[] pts, string filename, out double[] cur_rows, out double[] cur_cols, bool isBigFov = false)
        {
            // Both outputs start as null because the library receives them by ref and needs them
            // assigned first.
            cur_rows = null;
            cur_cols = null;
            // isBigFov selects the routine: false, the default, uses the caliper circle detector,
            // and true uses the large-field-of-view detector with the same arguments.
            if (!isBigFov)
            {
                return CalibManager.Instance.edge_circles_caliper(image, serial_number, calib_id, pts, filename, ref cur_rows, ref cur_cols);
            }
            return CalibManager.Instance.bigfov_edge_circles(image, serial_number, calib_id, pts, filename, ref cur_rows, ref cur_cols);
        }

        /// <summary>
        /// 稀疏排列特征点进行排序处理。
        /// </summary>
        /// <param name="pixelPts">原始的特征点集合</param>
        /// <param name="rowNum">点阵范围内的行数</param>
        /// <param name="colNum">点阵范围内的列数</param>
        /// <param name="sortedPixelPts">排序之后的特征点集合列表</param>
        /// <param name="isXorY">如果存在行或者列对齐状态，分段的 标准 按照X或者Y的值进行分段 true 按X  fales 按照Y</param>
        /// <returns></returns>
        public bool SortPixelPts(List<Point> pixelPts, int rowNum, int colNum, out List<Point> sortedPixelPts, bool isXorY = false)
        {
            // isXorY is passed through unchanged and picks the coordinate used to split the points
            // into rows or columns.
            return CalibManager.Instance.SortPixelPts(pixelPts, rowNum, colNum, out sortedPixelPts, isXorY);
        }
        /// <summary>
        /// 标定镜头畸变
        /// </summary>
        /// <param name="serial_number"></param>
        /// <param name="pixs"></param>
        /// <param name="reals"></param>
        /// <param name="rms"></param>
        /// <returns></returns>
        public bool calculate_lens_distort(string serial_number, Point[] pixs, Point[] reals, out double rms)
        {
            // Fits lens distortion from matching pixel and real point arrays for the given camera;
            // rms reports the fit residual.
            return CalibManager.Instance.calculate_lens_distort(serial_number, pixs, reals, out rms);
        }
        /// <summary>
        /// 实际值计算
        /// </summary>
        /// <param name="serial_number_src"></param>
        /// <param name="calib_file"></param>
        /// <param name="ruler"></param>
        /// <param name="pixel"></param>
        /// <param name="realpt"></param>
        /// <param name="lens_distor"></param>
        /// <returns></returns>
        public bool get_real_by_ruler(string serial_number_src, string calib_file, Point ruler, Point pixel, out Point realpt, bool lens_distor = false)
        {
            // lens_distor defaults to false; when true the library is asked to apply the
            // lens-distortion model during the conversion.
            return CalibManager.Instance.get_real_by_ruler(serial_number_src, calib_file, ruler, pixel, out realpt, lens_distor);
        }
        /// <summary>
        /// 镜头失真的判定
        /// </summary>
        /// <param name="serial_number"></param>
        /// <param name="savepath"></param>
        /// <param name="pixs"></param>
        /// <param name="realpts"></param>
        /// <returns></returns>
        public bool verify_lens_distort(string serial_number, string savepath, Point[] pixs, Point[] realpts)
        {

            // Checks the stored distortion model against matching pixel and real points and writes
            // the result under savepath.
            return CalibManager.Instance.verify_lens_distort(serial_number, savepath, pixs, realpts);
        }
        #region MWCalibManager
        /// <summary>
        /// Uses the MWCalib manager, a separate singleton from the CalibManager used above, with
        /// MwPoint arrays instead of Point lists.
        /// </summary>
        public bool CamAngle(string cameraId, MwPoint[] startPiexl, MwPoint[] startRuler, MwPoint[] endPiexl, MwPoint[] endRuler, out double angle, out double maxErrorAngle)
        {
            // The point count passed on is taken only from startPiexl.
            int row = startPiexl.Length;
            // The library takes the ruler arrays before the pixel arrays, the reverse of this
            // method's parameter order.
            return MWCalib.Manager.CalibManager.Instance.CamAngle(cameraId, row, startRuler, endRuler, startPiexl, endPiexl, out angle, out maxErrorAngle);
        }

        public bool CamScales(string cameraId, MwPoint[] startPiexl, MwPoint[] startRuler, MwPoint[] endPiexl, MwPoint[] endRuler, out double xScale, out double maxErrorScaleX, out double yScale, out double maxErrorScaleY)
        {
            int row = startPiexl.Length;
            // The outputs are reordered for the library: both scales come first, then both maximum
            // errors.
            return MWCalib.Manager.CalibManager.Instance.CamScales(cameraId, row, startRuler, endRuler, startPiexl, endPiexl, out xScale, out yScale, out maxErrorScaleX, out maxErrorScaleY);
        }
        public bool Calculatelens(string serial_number, MwPoint[] pixs, MwPoint[] reals, out double rms)
        {
            int row = pixs.Length;
            // Scratch array sized to pixs for the library to fill by ref; it is not returned to
            // the caller.
            MwPoint[] pxs = new MwPoint[pixs.Length];
            // rms must be assigned here because the library takes it by ref; it is then
            // overwritten with the fitted value.
            rms = 0;
            return MWCalib.Manager.CalibManager.Instance.CalibLens(serial_number, row, pixs, reals, ref pxs, ref rms);
        }

        public void SaveCalibData()
        {
            // Writes everything the MWCalib manager holds into the shared calibration directory;
            // the other CalibManager is not saved by this call.
            MWCalib.Manager.CalibManager.Instance.SaveAll(UIDataManager.CalibDataDir);
        }

        #endregion
        /// <summary>
        /// 直接进行 运动平台的仿射变换列表中用户点击了 确认建立映射关系
        /// </summary>
        /// <param name="id">相机ID</param>
        /// <param name="table_item">存放表格实际坐标和标尺坐标的集合列表</param>
        /// <param name="RowInterval">行间距离</param>
        /// <param name="ColInterval">列间距离</param>
        /// <returns></returns>
        public bool CalibMotionAffine(string id, List<List<TruthTableItem>> table_item,
            double RowInterval, double ColInterval)
        {
            CalibXY motioncali;
            // Table-driven counterpart of RulerToRealMaritex: it fits the same slot 1 motion
            // affine from paired real and ruler table entries.
            bool bResult = CalibManager.Instance.calib_motion_affine(id, 1, RowInterval, ColInterval, table_item, out motioncali);

            // As in RulerToRealMaritex, the save is attempted even if the fit failed, and success
            // requires both steps to succeed.
            bool save = CalibManager.Instance.save_calib_params(UIDataManager.CalibDataDir, motioncali);
            return bResult && save;
        }

        /// <summary>
        /// 验证映射关系
        /// </summary>
        /// <param name="cam_id">相机ID</param>
        /// <param name="ruler_point">标尺坐标</param>
        /// <param name="theo_realpt">理论坐标进行仿射变换得到实际坐标</param>
        /// <param name="actu_realpt">用户输入的实际坐标</param>
        /// <param name="file_dirctory">文件保存路径</param>
        /// <returns></returns>
        public bool MotionVerify(string cam_id,
         List<Point> ruler_point
         , List<Point> theo_realpt, List<Point> actu_realpt, string file_dirctory)
        {
            // Checks slot 1 by comparing the theoretical real points from the affine with the
            // points the user entered, and writes the results under file_dirctory.
            return CalibManager.Instance.motion_verify(cam_id, 1,ruler_point, theo_realpt, actu_realpt, file_dirctory);
        }
    }
}

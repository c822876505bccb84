/*
 * Stores calibration parameters as XML and collects them through MEF. Each ParameterBase subclass
 * reads and writes a file named after its runtime type in UIDataManager.CalibDataDir; reading
 * deserializes a fresh object and hands it to Copy, so the existing instance keeps its identity
 * and Copy alone decides which values move over. ParamList asks a CompositionContainer built on
 * the given catalog for every exported IParameter and keeps them in a list, and BaseViewModel
 * supplies the PropertyChanged raising that data items use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using ZalmeFen.Controls.SystemCalib;

namespace ZalmeFen.ManagerService
{
    /// <summary>
    /// 参数接口：每个参数类以 [Export(typeof(IParameter))] 导出
    /// </summary>
    public interface IParameter
    {
        void Copy(IParameter source);
    }

    /// <summary>
    /// 参数基类：以 XML 保存到 CalibDataDir 下的 类型名.xml
    /// </summary>
    public class ParameterBase : IParameter
    {
        /// <summary>
        /// Empty here, so Read changes nothing on a subclass that does not override it.
        /// </summary>
        public virtual void Copy(IParameter source)
        {
        }

        /// <summary>
        /// Loads the file into this object through Copy; with no file the object stays as it is.
        /// </summary>
        public void Read()
        {
            Read(Path.Combine(UIDataManager.CalibDataDir, GetType().Name + ".xml"));
        }

        public void Read(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            // Built through reflection so DeserializeFromXml is closed over the runtime subclass
            // rather than over ParameterBase.
            var read = typeof(XmlSerializerHelper).GetMethod(nameof(XmlSerializerHelper.DeserializeFromXml)).MakeGenericMethod(GetType());
            Copy((IParameter)read.Invoke(null, new object[] { path }));
        }

        public void Write()
        {
            Write(Path.Combine(UIDataManager.CalibDataDir, GetType().Name + ".xml"));
        }

        public void Write(string path)
        {
            // GetFullPath makes a bare file name yield its folder; GetDirectoryName of a bare name
            // is empty, and CreateDirectory rejects an empty path.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            XmlSerializerHelper.SerializeToXml(path, this);
        }
    }

    /// <summary>
    /// 参数列表
    /// </summary>
    public interface IParamList
    {
        T GetParameter<T>() where T : IParameter;
    }

    /// <summary>
    /// Composes the exported parameters of the catalog it is handed, one instance per type.
    /// </summary>
    public class ParamList : IParamList
    {
        private readonly List<IParameter> parameters;

        public ParamList(ComposablePartCatalog catalog)
        {
            parameters = new CompositionContainer(catalog).GetExportedValues<IParameter>().ToList();
        }

        public T GetParameter<T>() where T : IParameter
        {
            // Gives the first parameter assignable to T, or default(T) when none is exported.
            return parameters.OfType<T>().FirstOrDefault();
        }
    }

    public static class ReflectionExtension
    {
        public static void Copy<T>(T target, T source)
        {
            SystemCallHelper.Copy(target, source);
        }
    }

    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// 轴运动参数
    /// </summary>
    [Export(typeof(IParameter))]
    public class MotionMoveParameter : ParameterBase
    {
        public List<MotionMoveParameterItem> MoveParameterList { get; set; } = new List<MotionMoveParameterItem>();
    }

    public class MotionMoveParameterItem
    {
        public int AxisNum { get; set; }
    }
}

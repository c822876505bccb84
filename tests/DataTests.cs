/*
 * Checks the calibration screens' data objects without running any calibration. Values are set on
 * the objects a ParamList hands out and written. A second list built from the same type catalog
 * then reads them, so the asserts hold only if Read loads what Write stored. Copy, the empty and
 * complete checks and WideRangeMotionDataItem.ClearData are tried on freshly built objects. The
 * last test drives SystemCallHelper.WaitStop with one axis whose wait always fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Threading;
using SemiconductorVisionAlgorithm.SemiParams;
using Xunit;
using ZalmeFen.Controls.SystemCalib;
using ZalmeFen.Device;
using ZalmeFen.ManagerService;

namespace SystemCalib.Tests
{
    /// <summary>
    /// The screens' data: save, read and clear through the parameter list, copies and the rules
    /// that decide whether data is empty or complete.
    /// </summary>
    public class DataTests
    {
        /// <summary>
        /// Builds a parameter list from a MEF TypeCatalog of these twelve types. Each call gives a
        /// new list with its own objects, so a test that must prove values were persisted builds a
        /// second list rather than reusing the first.
        /// </summary>
        private static ParamList NewList() => new ParamList(new TypeCatalog(typeof(CameraParamData), typeof(CameraRelationData), typeof(DistortionCorrectionData),
            typeof(DistortionData), typeof(LargeFieldData), typeof(LargeFieldLinkerData), typeof(MotionSysData), typeof(RepetitivenessData),
            typeof(RotateCenterData), typeof(StraightnessData), typeof(WideRangeMotionSysData), typeof(MotionMoveParameter)));

        [Fact]
        public void ScreenData_WrittenAndReadBack_KeepsValuesAndIsManualCreated()
        {
            var list = NewList();
            var rotate = UIDataManager.Instance.GetUIData<RotateCenterData>(list);
            // GetUIData is expected to hand back the very instance the list holds, not a copy, so
            // the edits below land in the list's own parameter.
            Assert.Same(list.GetParameter<RotateCenterData>(), rotate);
            rotate.RotateCenterX = 1.25;
            // IsManualCreated is set so the read-back can show that the flag survives alongside
            // the numbers.
            rotate.IsManualCreated = true;
            var relation = UIDataManager.Instance.GetUIData<CameraRelationData>(list);
            relation.RelationMatrix = new[] { 1.0, 2, 3, 4, 5, 6 };
            // The item carries a nested Point, checked later as PixPoint.Y = 8, so nested values
            // must survive the round trip as well as plain fields.
            relation.Datas.Add(new CameraRelationDataItem() { Id = "cam", AxisPosX = 3.5, PixPoint = new Point(7, 8) });
            var wide = UIDataManager.Instance.GetUIData<WideRangeMotionSysData>(list);
            wide.Datas.Add(new WideRangeMotionDataItem() { Id = "cam", Rows = 4, MaxRulerX = 12 });
            var large = UIDataManager.Instance.GetUIData<LargeFieldData>(list);
            large.Datas.Add(new ZalmeFen.Controls.SystemCalib.CalibData.LargeFieldDataItem() { Id = "wide", Point3Y = 42 });
            // Write and Read are called without a path here, so the writing objects and the
            // reading objects of another list must reach the same stored data from their type
            // alone; later tests pass an explicit path instead.
            rotate.Write();
            relation.Write();
            wide.Write();
            large.Write();

            // A second list holds brand-new objects; every assert below fails unless Read brings
            // back what the four Write calls stored.
            var other = NewList();
            var rotateRead = other.GetParameter<RotateCenterData>();
            rotateRead.Read();
            Assert.Equal(1.25, rotateRead.RotateCenterX);
            Assert.True(rotateRead.IsManualCreated);
            var relationRead = other.GetParameter<CameraRelationData>();
            relationRead.Read();
            Assert.Equal(6, relationRead.RelationMatrix[5]);
            // The item is looked up by its Id "cam" rather than by index.
            Assert.Equal(3.5, relationRead.GetCameraRelationUISingleData("cam").AxisPosX);
            Assert.Equal(8, relationRead.Datas[0].PixPoint.Y);
            var wideRead = other.GetParameter<WideRangeMotionSysData>();
            wideRead.Read();
            // The wide-range item is found by Id too; MaxRulerX 12 must come back unchanged.
            Assert.Equal(12, wideRead.GetMotionSysUISingleData("cam").MaxRulerX);
            var largeRead = other.GetParameter<LargeFieldData>();
            largeRead.Read();
            Assert.Equal(42, largeRead.Datas[0].Point3Y);
        }

        [Fact]
        public void Read_WithNoFile_LeavesTheDataAsItIs_AndReadFromAGivenFileLoadsIt()
        {
            var linker = NewList().GetParameter<LargeFieldLinkerData>();
            linker.RealPosX = 2;
            // Reading a file that does not exist must neither throw nor reset fields: RealPosX,
            // set to 2 just before, is still 2 afterwards.
            linker.Read(Path.Combine(UIDataManager.CalibDataDir, "missing.xml"));
            Assert.Equal(2, linker.RealPosX);

            // A Guid-named file in a "linker" subfolder of the data directory keeps this write
            // from meeting files of other tests.
            var path = Path.Combine(UIDataManager.CalibDataDir, "linker", Guid.NewGuid().ToString("N") + ".xml");
            linker.Write(path);
            var read = NewList().GetParameter<LargeFieldLinkerData>();
            // A fresh object from another list reads the explicit file, so RealPosX 2 can only
            // come from it.
            read.Read(path);
            Assert.Equal(2, read.RealPosX);
        }

        [Fact]
        public void Copy_BringsTheValuesOver_AndANullSourceChangesNothing()
        {
            var source = new StraightnessData() { Rows = 3, Mean_offset = 0.5, IsManualCreated = true };
            var target = new StraightnessData();
            // Copy is expected to carry nullable counts, doubles and the manual flag alike.
            target.Copy(source);
            Assert.Equal(3, target.Rows);
            Assert.Equal(0.5, target.Mean_offset);
            Assert.True(target.IsManualCreated);
            // A null source is ignored: Rows keeps 3 instead of being reset, and no exception is
            // thrown.
            target.Copy(null);
            Assert.Equal(3, target.Rows);

            var parameters = new CameraParamData() { Datas = new List<CameraParamDataItem>() { new CameraParamDataItem() { Id = "a", PixelX = 5 } } };
            var copy = new CameraParamData();
            copy.Copy(parameters);
            Assert.Equal(5, copy.GetCameraParaUISingleData("a").PixelX);
            // A source of another type, RotateCenterData, is expected to leave the camera item
            // untouched, with PixelX still 5.
            copy.Copy(new RotateCenterData());
            Assert.Equal(5, copy.GetCameraParaUISingleData("a").PixelX);
        }

        [Fact]
        public void EmptyAndCompleteRules()
        {
            var rotate = new RotateCenterData();
            // A new RotateCenterData counts as empty; setting the single field AxisPoint5Y is
            // enough to make it non-empty.
            Assert.True(rotate.isDataNull());
            rotate.AxisPoint5Y = 1;
            Assert.False(rotate.isDataNull());

            var relation = new CameraRelationDataItem();
            Assert.True(relation.isDataNull());
            Assert.True(relation.isDataNotComplete());
            // Empty and complete are separate checks. Nine of the ten axis fields set here make
            // the item non-empty but still incomplete, and only AxisPosY5 as the tenth completes
            // it.
            relation.AxisPosX = relation.AxisPosY = relation.AxisPosX2 = relation.AxisPosY2 = relation.AxisPosX3 = 1;
            relation.AxisPosY3 = relation.AxisPosX4 = relation.AxisPosY4 = relation.AxisPosX5 = 1;
            Assert.False(relation.isDataNull());
            Assert.True(relation.isDataNotComplete());
            relation.AxisPosY5 = 1;
            Assert.False(relation.isDataNotComplete());

            // One linker field set makes the data non-empty yet incomplete.
            var linker = new LargeFieldLinkerData() { RealPosY5 = 1 };
            Assert.False(linker.isDataNull());
            Assert.True(linker.isDataNotComplete());

            // Seven lens values are set, Kappa as 0, and the data stays incomplete until Height is
            // given. Since it is complete afterwards, a zero Kappa counts as a value.
            var distortion = new DistortionData() { Focus = 8, Kappa = 0, Sx = 1, Sy = 1, Cx = 320, Cy = 240, Width = 640 };
            Assert.True(distortion.isDataNotComplete());
            distortion.Height = 480;
            Assert.False(distortion.isDataNotComplete());
            Assert.False(distortion.isDataNull());

            // Each type keeps its own rule. A default RepetitivenessData is not empty, but nulling
            // Times and Speed makes it empty. StraightnessData with Rows, Times and Speed all null
            // is still not empty.
            Assert.False(new RepetitivenessData().isDataNull());
            Assert.True(new RepetitivenessData() { Times = null, Speed = null }.isDataNull());
            Assert.False(new StraightnessData() { Rows = null, Times = null, Speed = null }.isDataNull());
            // Default camera and motion items start empty, while a distortion-correction item with
            // Step 1 does not.
            Assert.True(new CameraParamDataItem().isDataNull());
            Assert.False(new DistortionCorrectionDataItem() { Step = 1 }.isDataNull());
            Assert.True(new MotionSysDataItem().isDataNull());
        }

        [Fact]
        public void MotionItem_WithItsYOffsetCleared_IsSavedAndReadBack()
        {
            var item = new MotionSysDataItem() { Id = "cleared", YOffset = 0.0005 };
            // Here a YOffset value turns BtnStartEnable on and clearing it to null turns it off.
            Assert.True(item.BtnStartEnable);
            item.YOffset = null;
            Assert.False(item.BtnStartEnable);
            var motion = NewList().GetParameter<MotionSysData>();
            motion.Datas.Add(item);
            var path = Path.Combine(UIDataManager.CalibDataDir, "motion", Guid.NewGuid().ToString("N") + ".xml");
            motion.Write(path);
            var read = NewList().GetParameter<MotionSysData>();
            read.Read(path);
            // The cleared offset must come back from the file as null, not as 0.
            Assert.Null(read.GetMotionSysUISingleData("cleared").YOffset);
        }

        [Fact]
        public void WideRangeClear_ResetsTheGridButKeepsTheTaughtRange()
        {
            var item = new WideRangeMotionDataItem() { Rows = 3, CurrentCalibPointIndex = 7, IsVerify = true, MaxRulerX = 9 };
            // ClearData leaves the item empty, the point index at 0 and IsVerify false, while
            // MaxRulerX keeps 9.
            item.ClearData();
            Assert.True(item.isDataNull());
            Assert.Equal(0, item.CurrentCalibPointIndex);
            Assert.False(item.IsVerify);
            Assert.Equal(9, item.MaxRulerX);
        }

        /// <summary>
        /// An IAxis whose WaitPosition always returns false, so it never reports reaching its
        /// target; its other members return fixed values.
        /// </summary>
        private class FailingAxis : IAxis
        {
            public string Name => "F";
            public int AxisIndex => 9;
            public AxisState State { get; } = new AxisState();
            public AxisParam Param { get; } = new AxisParam();
            public void AbsoluteMove() { }
            public bool WaitPosition(int timeOut, CancellationToken token = default) => false;
            public double GetPositionImmediate() => 0;
        }

        [Fact]
        public void WaitStop_IsFalseWhenOneAxisFails_WithItsFlagInPlace()
        {
            var machine = new Machine();
            // WaitStop fills the out array with one flag per axis in argument order and is
            // expected to return true only when every wait succeeds. With the failing axis in the
            // middle, the flags read true, false, true, so the axis after the failure is still
            // waited on.
            Assert.True(SystemCallHelper.WaitStop(1000, CancellationToken.None, out var all, machine.X, machine.Y));
            Assert.Equal(new[] { true, true }, all);
            Assert.False(SystemCallHelper.WaitStop(1000, CancellationToken.None, out var flags, machine.X, new FailingAxis(), machine.Y));
            Assert.Equal(new[] { true, false, true }, flags);
        }
    }
}

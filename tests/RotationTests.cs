/*
 * Tests the rotation-centre calibration on ZalsaLiaHelper.Instance. One test fits a centre to five
 * points on a known circle, then checks that verifying a 30-degree turn lands on the matching
 * circle point. The other checks that a centre saved through SaveSensor is read back by
 * get_rotate_center. Each test uses a new GUID id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SemiconductorVisionAlgorithm.SemiCalib;
using SemiconductorVisionAlgorithm.SemiParams;
using Xunit;
using ZalmeFen.Controls.SystemCalib;

namespace SystemCalib.Tests
{
    /// <summary>
    /// Rotation centre and its verify (rotation-centre screens).
    /// </summary>
    public class RotationTests
    {
        /// <summary>
        /// Gives the point at the given angle on a circle of radius 3 centred at (5, 7). For
        /// example, 90 degrees gives (5, 10).
        /// </summary>
        private static Point OnCircle(double degrees) =>
            new Point(5 + 3 * Math.Cos(degrees * Math.PI / 180), 7 + 3 * Math.Sin(degrees * Math.PI / 180));

        [Fact]
        public void FivePointsOnACircle_GiveTheCentre_WhichVerifyRotatesAbout()
        {
            var id = Guid.NewGuid().ToString("N");
            // Angles from 10 to 70 in 15-degree steps cover only an arc, so the fit must recover
            // (5, 7) from part of the circle.
            var axisPoints = new[] { 10.0, 25, 40, 55, 70 }.Select(OnCircle).ToList();
            Assert.True(ZalsaLiaHelper.Instance.CalibPlatformRotateCentre(id, axisPoints, new List<Point>(), UIDataManager.CalibDataDir, out var centre));
            Assert.InRange(centre.X, 4.9999, 5.0001);
            Assert.InRange(centre.Y, 6.9999, 7.0001);

            // Turning the 10-degree point by 30 degrees about the fitted centre should give the
            // 40-degree point in both outputs, to within 1e-6.
            Assert.True(ZalsaLiaHelper.Instance.Rotate_centre_verify(id, id, OnCircle(10), centre, 30, out var rulerOut, out var realOut));
            var expected = OnCircle(40);
            Assert.InRange(realOut.X - expected.X, -1e-6, 1e-6);
            Assert.InRange(realOut.Y - expected.Y, -1e-6, 1e-6);
            Assert.InRange(rulerOut.X - expected.X, -1e-6, 1e-6);
            Assert.InRange(rulerOut.Y - expected.Y, -1e-6, 1e-6);
        }

        [Fact]
        public void SavedCentre_IsReadBack()
        {
            var id = Guid.NewGuid().ToString("N");
            // A new id has no centre yet, so the lookup must report false before the save.
            Assert.False(ZalsaLiaHelper.Instance.get_rotate_center(id, out _));
            // The values 1.5 and -2.5 are expected back as the centre's X and Y.
            Assert.True(ZalsaLiaHelper.Instance.SaveSensor(new CalibXYT(id, 2, 1.5, -2.5, 0)));
            Assert.True(ZalsaLiaHelper.Instance.get_rotate_center(id, out var centre));
            Assert.Equal(1.5, centre.X);
            Assert.Equal(-2.5, centre.Y);
        }
    }
}

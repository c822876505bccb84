// Stand-in for the vision and calibration library, namespace SemiconductorVisionAlgorithm.SemiCaliper
// (CaliperParams). Written for this project.
namespace SemiconductorVisionAlgorithm.SemiCaliper
{
    /// <summary>
    /// Caliper settings (seven numbers, then three mode strings). The circle search of this stand-in
    /// (connected dark blobs, see CalibManager.edge_circles_caliper) needs none of them, and the
    /// screens never read them back, so they are accepted and not kept.
    /// </summary>
    public class CaliperParams
    {
        public CaliperParams(double length1, double length2, double sigma, double threshold, double numMeasures,
            double minScore, double maxDistance, string transition, string select, string interpolation)
        {
        }
    }
}

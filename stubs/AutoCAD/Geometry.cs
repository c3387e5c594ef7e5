// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry: only the members this project calls.
namespace Autodesk.AutoCAD.Geometry
{
    // Nothing here reads a position back, so none is kept.
    public readonly struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
        }
    }
}

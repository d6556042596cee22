// Stand-in for the drawing host's Corel.Interop.VGCore types: interfaces that the model classes of
// Host.cs implement, with only the members that X7Class.cs calls through them. Not the host itself.
using System.Collections;
using M = Corel.Interop.CorelDRAW;

namespace Corel.Interop.VGCore
{
    /// <summary>
    /// This stub declares only the members the model calls and returns Corel.Interop.CorelDRAW
    /// types, whereas the host's IVGShape has many more members and returns its own VGCore types.
    /// </summary>
    public interface IVGShape
    {
        M.Curve DisplayCurve { get; }
        double PositionX { get; }
        double PositionY { get; }
        double RightX { get; }
        double TopY { get; }
        double SizeWidth { get; }
        double SizeHeight { get; }
        M.Shape Duplicate(double offsetX, double offsetY);
        M.cdrPositionOfPointOverShape IsOnShape(double x, double y, double hotArea);
        void Rotate(double angle);
        void UngroupAll();
        M.Effect CreateContour(M.cdrContourDirection direction, double offset, int steps, M.cdrFountainFillBlendType blendType, M.Color outlineColor, M.Color fillColor, M.Color fillColor2,
            int spacingAcceleration, int colorAcceleration, M.cdrContourEndCapType endCapType, M.cdrContourCornerType cornerType, double miterLimit);
    }

    public interface Shape : IVGShape { }

    public interface Layer
    {
        bool Editable { get; set; }
        bool Visible { get; set; }
        M.Items<M.Shape> Shapes { get; }
        void Activate();
        void Delete();
        void Paste();
        M.Shape CreateEllipse2(double centerX, double centerY, double radius1, double radius2, double startAngle = 90, double endAngle = 90, bool pie = false);
        M.Shape CreateEllipse(double left, double top, double right, double bottom, double startAngle = 0, double endAngle = 0, bool pie = false);
        M.Shape CreateLineSegment(double startX, double startY, double endX, double endY);
    }

    public interface Curve
    {
        M.Items<M.Segment> Segments { get; }
        bool Closed { get; }
    }

    public interface Segment
    {
        double Length { get; }
        M.Node StartNode { get; }
        M.Node EndNode { get; }
    }

    public interface Node
    {
        double PositionX { get; }
        double PositionY { get; }
    }

    public interface Effect
    {
        M.ShapeRange Separate();
    }

    public interface ShapeRange : IEnumerable
    {
        void UngroupAll();
    }
}

namespace Corel.Interop.CorelDRAW
{
    public partial class Shape : VGCore.Shape { }
    public partial class Layer : VGCore.Layer { }
    public partial class Curve : VGCore.Curve { }
    public partial class Segment : VGCore.Segment { }
    public partial class Node : VGCore.Node { }
    public partial class Effect : VGCore.Effect { }

    public partial class ShapeRange : VGCore.ShapeRange
    {
        public void Add(VGCore.Shape shape) { Add((Shape)shape); }
    }
}

// Stand-in for the drawing host's interop assembly (CrDRW3, Corel.Interop.CorelDRAW). It is not the
// host: a plain model of one page that reads and writes the drawing named by DRAWING_FILE (an SVG
// subset, see README.md) and does the host's geometry for real from the numbers it is given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

#if CRDRW3
namespace CrDRW3
#else
namespace Corel.Interop.CorelDRAW
#endif
{
    public enum cdrUnit { cdrMillimeter }
    public enum cdrShapeType { cdrCurveShape, cdrEllipseShape, cdrGroupShape, cdrTextShape }
    public enum cdrFillType { cdrNoFill, cdrUniformFill }
    public enum cdrPositionOfPointOverShape { cdrOutsideShape, cdrOnMarginOfShape, cdrInsideShape }
    public enum cdrContourDirection { cdrContourToCenter, cdrContourInside }
    public enum cdrFountainFillBlendType { cdrDirectFountainFillBlend }
    public enum cdrContourEndCapType { cdrContourButtCap, cdrContourSquareCap }
    public enum cdrContourCornerType { cdrContourCornerRound, cdrContourCornerMiteredOffsetBevel }

    public class Application
    {
        public Application()
        {
            string file = Environment.GetEnvironmentVariable("DRAWING_FILE");
            if (file != null && File.Exists(file))
                ActiveDocument = new Document(file);
        }

        public cdrUnit Unit { get; set; }
        public bool Optimization { get; set; }
        public Document ActiveDocument { get; private set; }
        public Layer ActiveLayer { get { return ActiveDocument.ActivePage.ActiveLayer; } }
        public void Refresh() { }
        public Color CreateCMYKColor(int cyan, int magenta, int yellow, int black) { return new Color(); }
    }

    public class ApplicationClass : Application { }

    public class Color { }

    public class Document
    {
        readonly string file;
        internal Shape clipboard;

        internal Document(string file)
        {
            this.file = file;
            ActivePage = new Page(this, XDocument.Load(file).Root);
        }

        public Page ActivePage { get; private set; }
        public void BeginCommandGroup(string name) { }

        /// <summary>Writes the page back to the drawing file, the active layer first.</summary>
        public void EndCommandGroup()
        {
            XNamespace ns = "http://www.w3.org/2000/svg";
            new XElement(ns + "svg", ActivePage.layers.OrderBy(l => l != ActivePage.ActiveLayer).Select(l =>
                new XElement(ns + "g", new XAttribute("id", l.Name), l.shapes.Select(s => s.Write(ns))))).Save(file);
        }
    }

    public class Page
    {
        internal readonly Document doc;
        internal readonly List<Layer> layers = new List<Layer>();

        internal Page(Document doc, XElement svg)
        {
            this.doc = doc;
            foreach (XElement g in svg.Elements().Where(e => e.Name.LocalName == "g"))
            {
                Layer layer = CreateLayer((string)g.Attribute("id"));
                foreach (XElement e in g.Elements())
                    layer.Add(Shape.Read(e));
            }
            ActiveLayer = layers.FirstOrDefault();
        }

        public int Index { get { return 1; } }
        public Layer ActiveLayer { get; internal set; }
        public Layers Layers { get { return new Layers(layers); } }
        public Layers AllLayers { get { return Layers; } }

        public Layer CreateLayer(string name)
        {
            Layer layer = new Layer(this, name);
            layers.Add(layer);
            return layer;
        }
    }

    public class Layers : IEnumerable
    {
        readonly List<Layer> list;
        internal Layers(List<Layer> list) { this.list = list; }

        public Layer Find(string name) { return list.FirstOrDefault(l => l.Name == name); }

        public Layer this[string name]
        {
            get { return Find(name) ?? throw new ArgumentException("No layer named " + name); }
        }

        public IEnumerator GetEnumerator() { return list.ToList().GetEnumerator(); }
    }

    /// <summary>A snapshot of the host's collections; the index starts at 1.</summary>
    public class Items<T> : IEnumerable
    {
        readonly List<T> list;
        internal Items(IEnumerable<T> items) { list = items.ToList(); }

        public int Count { get { return list.Count; } }
        public T First { get { return list[0]; } }
        public T Last { get { return list[list.Count - 1]; } }
        public T this[int index] { get { return list[index - 1]; } }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public partial class Layer
    {
        internal readonly Page page;
        internal readonly List<Shape> shapes = new List<Shape>();

        internal Layer(Page page, string name)
        {
            this.page = page;
            Name = name;
        }

        public string Name { get; private set; }
        public bool Editable { get; set; }
        public bool Visible { get; set; }
        public Items<Shape> Shapes { get { return new Items<Shape>(shapes); } }

        public void Activate() { page.ActiveLayer = this; }

        /// <summary>Removes the layer; when it was active, the newest remaining layer becomes active.</summary>
        public void Delete()
        {
            if (!page.layers.Remove(this))
                throw new InvalidOperationException("The layer " + Name + " is already deleted.");
            if (page.ActiveLayer == this)
                page.ActiveLayer = page.layers.LastOrDefault();
        }

        public Shape CreateEllipse2(double centerX, double centerY, double radius1, double radius2, double startAngle = 90, double endAngle = 90, bool pie = false)
        {
            return Add(new Shape { type = cdrShapeType.cdrEllipseShape, centre = new Pt(centerX, centerY), rx = radius1, ry = radius2, fill = "none" });
        }

        public Shape CreateEllipse(double left, double top, double right, double bottom, double startAngle = 0, double endAngle = 0, bool pie = false)
        {
            return CreateEllipse2((left + right) / 2, (top + bottom) / 2, Math.Abs(right - left) / 2, Math.Abs(top - bottom) / 2);
        }

        public Shape CreateLineSegment(double startX, double startY, double endX, double endY)
        {
            return Add(Shape.Curve(new List<Sub> { new Sub(false, new[] { new Pt(startX, startY), new Pt(endX, endY) }) }, "none"));
        }

        public void Paste() { Add(page.doc.clipboard.Clone()); }

        internal Shape Add(Shape shape)
        {
            shape.layer = this;
            shapes.Add(shape);
            return shape;
        }
    }

    public class Fill
    {
        internal Fill(cdrFillType type) { Type = type; }
        public cdrFillType Type { get; private set; }
    }

    public partial class Shape
    {
        const double Tolerance = 0.001;
        internal Layer layer;
        internal cdrShapeType type;
        internal List<Sub> subs;
        internal Pt centre;
        internal double rx, ry;
        internal List<Shape> children;
        internal string fill;

        internal static Shape Curve(List<Sub> subs, string fill)
        {
            return new Shape { type = cdrShapeType.cdrCurveShape, subs = subs, fill = fill };
        }

        public bool Selected { get; set; }
        public cdrShapeType Type { get { return type; } }
        public bool IsSimpleShape { get { return type != cdrShapeType.cdrGroupShape; } }
        public Fill Fill { get { return new Fill(fill == "none" ? cdrFillType.cdrNoFill : cdrFillType.cdrUniformFill); } }
        public Curve DisplayCurve { get { return new Curve(Subs()); } }

        public double PositionX { get { return Points().Min(p => p.X); } }
        public double PositionY { get { return Points().Max(p => p.Y); } }
        public double RightX { get { return Points().Max(p => p.X); } }
        public double TopY { get { return PositionY; } }
        public double SizeWidth { get { return RightX - PositionX; } }
        public double SizeHeight { get { return PositionY - Points().Min(p => p.Y); } }

        /// <summary>Even-odd over the closed subpaths; a point on the outline is not inside.</summary>
        public cdrPositionOfPointOverShape IsOnShape(double x, double y, double hotArea)
        {
            List<Sub> all = Subs();
            if (all.Any(s => s.Distance(x, y) < Tolerance))
                return cdrPositionOfPointOverShape.cdrOnMarginOfShape;
            return all.Count(s => s.closed && s.Contains(x, y)) % 2 == 1 ? cdrPositionOfPointOverShape.cdrInsideShape : cdrPositionOfPointOverShape.cdrOutsideShape;
        }

        public Shape Duplicate(double offsetX, double offsetY)
        {
            Shape copy = Clone();
            copy.Transform(p => new Pt(p.X + offsetX, p.Y + offsetY));
            return layer.Add(copy);
        }

        public void Copy() { layer.page.doc.clipboard = Clone(); }

        public void Cut()
        {
            Copy();
            layer.shapes.Remove(this);
        }

        public void ConvertToCurves() { type = cdrShapeType.cdrCurveShape; }

        /// <summary>Counter-clockwise by angle degrees about the centre of the bounding box.</summary>
        public void Rotate(double angle)
        {
            double cx = PositionX + SizeWidth / 2, cy = PositionY - SizeHeight / 2, a = angle * Math.PI / 180;
            Transform(p => new Pt(cx + (p.X - cx) * Math.Cos(a) - (p.Y - cy) * Math.Sin(a), cy + (p.X - cx) * Math.Sin(a) + (p.Y - cy) * Math.Cos(a)));
        }

        public void UngroupAll()
        {
            if (type != cdrShapeType.cdrGroupShape)
                return;
            int index = layer.shapes.IndexOf(this);
            layer.shapes.RemoveAt(index);
            List<Shape> leaves = Leaves();
            leaves.ForEach(s => s.layer = layer);
            layer.shapes.InsertRange(index, leaves);
        }

        /// <summary>
        /// Rings inset by offset, 2*offset, ... (at most steps), each closed subpath on its own, until a
        /// ring would vanish or turn inside out; they are grouped on this shape's layer.
        /// </summary>
        public Effect CreateContour(cdrContourDirection direction, double offset, int steps, cdrFountainFillBlendType blendType, Color outlineColor, Color fillColor, Color fillColor2,
            int spacingAcceleration, int colorAcceleration, cdrContourEndCapType endCapType, cdrContourCornerType cornerType, double miterLimit)
        {
            List<Shape> rings = new List<Shape>();
            for (int step = 1; step <= steps; step++)
            {
                List<Sub> ring = Subs().Where(s => s.closed).Select(s => s.Inset(step * offset)).Where(s => s != null).ToList();
                if (ring.Count == 0)
                    break;
                rings.Add(Curve(ring, "none"));
            }
            ShapeRange range = new ShapeRange();
            range.Add(this);
            range.Add(layer.Add(new Shape { type = cdrShapeType.cdrGroupShape, children = rings }));
            return new Effect(range);
        }

        internal List<Sub> Subs()
        {
            if (type == cdrShapeType.cdrGroupShape)
                return children.SelectMany(c => c.Subs()).ToList();
            if (type != cdrShapeType.cdrEllipseShape)
                return subs;
            return new List<Sub> { new Sub(true, Enumerable.Range(0, 72).Select(i => new Pt(centre.X + rx * Math.Cos(i * Math.PI / 36), centre.Y + ry * Math.Sin(i * Math.PI / 36)))) };
        }

        IEnumerable<Pt> Points() { return Subs().SelectMany(s => s.pts); }

        internal List<Shape> Leaves()
        {
            return type == cdrShapeType.cdrGroupShape ? children.SelectMany(c => c.Leaves()).ToList() : new List<Shape> { this };
        }

        internal Shape Clone()
        {
            Shape copy = (Shape)MemberwiseClone();
            if (children != null)
                copy.children = children.Select(c => c.Clone()).ToList();
            return copy;
        }

        /// <summary>Moves every point; the lists are replaced, never changed, so clones may share them.</summary>
        internal void Transform(Func<Pt, Pt> move)
        {
            if (subs != null)
                subs = subs.Select(s => new Sub(s.closed, s.pts.Select(move))).ToList();
            centre = move(centre);
            if (children != null)
                children.ForEach(c => c.Transform(move));
        }

        internal static Shape Read(XElement e)
        {
            string[] cls = ((string)e.Attribute("class") ?? "").Split(' ');
            Shape shape = new Shape { fill = (string)e.Attribute("fill"), Selected = cls.Contains("selected") };
            switch (e.Name.LocalName)
            {
                case "path":
                    shape.type = cls.Contains("text") ? cdrShapeType.cdrTextShape : cdrShapeType.cdrCurveShape;
                    shape.subs = Sub.Parse((string)e.Attribute("d"));
                    break;
                case "circle":
                    shape.type = cdrShapeType.cdrEllipseShape;
                    shape.centre = new Pt(Num(e, "cx"), Num(e, "cy"));
                    shape.rx = shape.ry = Num(e, "r");
                    break;
                default:
                    shape.type = cdrShapeType.cdrGroupShape;
                    shape.children = e.Elements().Select(Read).ToList();
                    break;
            }
            return shape;
        }

        internal XElement Write(XNamespace ns)
        {
            XElement e;
            if (type == cdrShapeType.cdrGroupShape)
                e = new XElement(ns + "g", children.Select(c => c.Write(ns)));
            else if (type == cdrShapeType.cdrEllipseShape)
                e = new XElement(ns + "circle", new XAttribute("cx", Sub.Text(centre.X)), new XAttribute("cy", Sub.Text(centre.Y)), new XAttribute("r", Sub.Text(rx)));
            else
                e = new XElement(ns + "path", new XAttribute("d", string.Join(" ", subs.Select(s => s.ToString()))));
            if (fill != null)
                e.SetAttributeValue("fill", fill);
            string classes = ((type == cdrShapeType.cdrTextShape ? "text" : "") + (Selected ? " selected" : "")).Trim();
            if (classes != "")
                e.SetAttributeValue("class", classes);
            return e;
        }

        static double Num(XElement e, string name) { return double.Parse((string)e.Attribute(name), CultureInfo.InvariantCulture); }
    }

    public partial class ShapeRange : IEnumerable
    {
        List<Shape> list = new List<Shape>();

        public void Add(Shape shape) { list.Add(shape); }
        public void RemoveAll() { list.Clear(); }

        /// <summary>Groups the members on the layer of the first one.</summary>
        public Shape Group()
        {
            Layer layer = list[0].layer;
            list.ForEach(s => s.layer.shapes.Remove(s));
            return layer.Add(new Shape { type = cdrShapeType.cdrGroupShape, children = list.ToList() });
        }

        public void UngroupAll()
        {
            list.ForEach(s => s.UngroupAll());
            list = list.SelectMany(s => s.Leaves()).ToList();
        }

        public IEnumerator GetEnumerator() { return list.ToList().GetEnumerator(); }
    }

    public partial class Effect
    {
        readonly ShapeRange range;
        internal Effect(ShapeRange range) { this.range = range; }
        public ShapeRange Separate() { return range; }
    }

    public partial class Curve
    {
        readonly List<Sub> subs;
        internal Curve(List<Sub> subs) { this.subs = subs; }

        public IEnumerable<SubPath> SubPaths { get { return subs.Select(s => new SubPath(s)).ToList(); } }
        public double Length { get { return subs.Sum(s => s.Length()); } }
        public bool Closed { get { return subs.Count > 0 && subs.All(s => s.closed); } }
        public Items<Segment> Segments { get { return new Items<Segment>(subs.SelectMany(s => s.Segments())); } }
    }

    public class SubPath
    {
        readonly Sub sub;
        internal SubPath(Sub sub) { this.sub = sub; }

        public bool Closed { get { return sub.closed; } }
        public double Length { get { return sub.Length(); } }
        public double Area { get { return sub.closed ? Math.Abs(sub.SignedArea()) : 0; } }
        public double PositionX { get { return sub.pts.Min(p => p.X); } }
        public double PositionY { get { return sub.pts.Max(p => p.Y); } }
        public double SizeWidth { get { return sub.pts.Max(p => p.X) - PositionX; } }
        public double SizeHeight { get { return PositionY - sub.pts.Min(p => p.Y); } }
        public Items<Node> Nodes { get { return new Items<Node>(sub.pts.Select(p => new Node(p))); } }
        public Items<Segment> Segments { get { return new Items<Segment>(sub.Segments()); } }

        /// <summary>The paths here are straight already.</summary>
        public Curve GetPolyline(int resolution) { return new Curve(new List<Sub> { sub }); }

        public bool IsPointInside(double x, double y) { return sub.Contains(x, y); }
    }

    public partial class Segment
    {
        internal readonly Pt start, end;

        internal Segment(Pt start, Pt end, int index)
        {
            this.start = start;
            this.end = end;
            Index = index;
        }

        public int Index { get; private set; }
        public Node StartNode { get { return new Node(start); } }
        public Node EndNode { get { return new Node(end); } }
        public double Length { get { return Math.Sqrt(Math.Pow(end.X - start.X, 2) + Math.Pow(end.Y - start.Y, 2)); } }

        /// <summary>The direction of the straight segment in degrees, -180 to 180.</summary>
        public double EndingControlPointAngle { get { return Math.Atan2(end.Y - start.Y, end.X - start.X) * 180 / Math.PI; } }
    }

    public partial class Node
    {
        readonly Pt p;
        internal Node(Pt p) { this.p = p; }
        public double PositionX { get { return p.X; } }
        public double PositionY { get { return p.Y; } }
    }

    internal struct Pt
    {
        internal readonly double X, Y;
        internal Pt(double x, double y) { X = x; Y = y; }
    }

    /// <summary>One subpath: its nodes, joined by straight segments; a closed one also joins the last to the first.</summary>
    internal class Sub
    {
        internal readonly List<Pt> pts;
        internal readonly bool closed;

        internal Sub(bool closed, IEnumerable<Pt> pts)
        {
            this.closed = closed;
            this.pts = pts.ToList();
        }

        internal IEnumerable<Segment> Segments()
        {
            int count = closed ? pts.Count : pts.Count - 1;
            return Enumerable.Range(0, count).Select(i => new Segment(pts[i], pts[(i + 1) % pts.Count], i + 1));
        }

        internal double Length() { return Segments().Sum(s => s.Length); }

        internal double SignedArea()
        {
            return Enumerable.Range(0, pts.Count).Sum(i => pts[i].X * pts[(i + 1) % pts.Count].Y - pts[(i + 1) % pts.Count].X * pts[i].Y) / 2;
        }

        internal bool Contains(double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
                if ((pts[i].Y > y) != (pts[j].Y > y) && x < pts[j].X + (y - pts[j].Y) * (pts[i].X - pts[j].X) / (pts[i].Y - pts[j].Y))
                    inside = !inside;
            return inside;
        }

        internal double Distance(double x, double y)
        {
            return Segments().Min(s =>
            {
                double dx = s.end.X - s.start.X, dy = s.end.Y - s.start.Y, squared = dx * dx + dy * dy;
                double t = squared == 0 ? 0 : Math.Max(0, Math.Min(1, ((x - s.start.X) * dx + (y - s.start.Y) * dy) / squared));
                return Math.Sqrt(Math.Pow(x - s.start.X - t * dx, 2) + Math.Pow(y - s.start.Y - t * dy, 2));
            });
        }

        /// <summary>
        /// The closed polygon with every edge moved inward by d, or null once an edge would vanish or
        /// turn round.
        /// </summary>
        internal Sub Inset(double d)
        {
            int n = pts.Count;
            double side = SignedArea() > 0 ? 1 : -1;
            Pt[] moved = new Pt[n];
            for (int i = 0; i < n; i++)
            {
                Pt a = pts[(i + n - 1) % n], b = pts[i], c = pts[(i + 1) % n];
                double ux = b.X - a.X, uy = b.Y - a.Y, vx = c.X - b.X, vy = c.Y - b.Y;
                double lu = Math.Sqrt(ux * ux + uy * uy), lv = Math.Sqrt(vx * vx + vy * vy);
                Pt p = new Pt(a.X - side * uy / lu * d, a.Y + side * ux / lu * d);
                Pt q = new Pt(b.X - side * vy / lv * d, b.Y + side * vx / lv * d);
                double cross = ux * vy - uy * vx;
                double t = Math.Abs(cross) < 1e-12 ? 1 : ((q.X - p.X) * vy - (q.Y - p.Y) * vx) / cross;
                moved[i] = new Pt(p.X + t * ux, p.Y + t * uy);
            }
            for (int i = 0; i < n; i++)
            {
                Pt a = moved[i], b = moved[(i + 1) % n], oa = pts[i], ob = pts[(i + 1) % n];
                if ((b.X - a.X) * (ob.X - oa.X) + (b.Y - a.Y) * (ob.Y - oa.Y) <= 1e-9)
                    return null;
            }
            return new Sub(true, moved);
        }

        /// <summary>Reads absolute M, L and Z commands; Z closes the subpath that its M began.</summary>
        internal static List<Sub> Parse(string d)
        {
            List<Sub> result = new List<Sub>();
            foreach (string part in d.Split(new[] { 'M' }, StringSplitOptions.RemoveEmptyEntries))
            {
                double[] n = Regex.Matches(part, @"-?[\d.]+(?:[eE][-+]?\d+)?").Cast<Match>().Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
                List<Pt> pts = Enumerable.Range(0, n.Length / 2).Select(i => new Pt(n[2 * i], n[2 * i + 1])).ToList();
                bool closed = part.Contains("Z");
                if (closed && pts.Count > 1 && pts[0].X == pts[pts.Count - 1].X && pts[0].Y == pts[pts.Count - 1].Y)
                    pts.RemoveAt(pts.Count - 1);
                result.Add(new Sub(closed, pts));
            }
            return result;
        }

        internal static string Text(double v) { return v.ToString("0.#####", CultureInfo.InvariantCulture); }

        public override string ToString()
        {
            return "M " + string.Join(" L ", pts.Select(p => Text(p.X) + " " + Text(p.Y))) + (closed ? " Z" : "");
        }
    }
}

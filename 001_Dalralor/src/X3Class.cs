/*
 * Places round stones, drawn as circles, along the outlines of shapes and inside them in a
 * CorelDRAW document, through the CrDRW3 automation interface. FoundShapes gathers the shapes to
 * work on into aktiveShapes, and SetStrassSteine works only on that list. For each shape,
 * SetStrassSteine draws the outline stones, builds guide lines for the fill on a temporary layer,
 * and passes each outline or guide line to DrawStrassPerShape. DrawStrassPerShape steps along
 * flattened curves at a given spacing and asks CheckCollision whether each point is too close to a
 * centre already stored in nodeList or lies outside the current shape. AppOptimation with mode 0
 * opens a command group and any other mode closes it, so the two calls belong around a run.
 * Progress goes out through three events, and Cancel sets a flag that the loops read after each
 * DoEvents call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CrDRW3;
using System.Windows.Forms;
using System.Collections;


namespace Dalralor
{
    /// <summary>
    /// Implements the XClass base and the ICorelDraw interface over one CorelDRAW application
    /// object, which it creates when it is constructed.
    /// </summary>
    public class X3Class : xClass.XClass, xClass.ICorelDraw
    {
        /// <summary>
        /// Automation root; the constructor sets its unit to millimetres, so every coordinate,
        /// size, diameter and spacing in this class is in mm.
        /// </summary>
        private CrDRW3.Application app;
        /// <summary>
        /// Layer that receives the fill stones: a new "Strassfüllung" layer, or the contour layer
        /// when SetStrassSteine does not create a separate one.
        /// </summary>
        private CrDRW3.Layer strassFillLayer;
        /// <summary>
        /// Temporary "FillLayerTemp" layer that holds the guide lines of one source shape;
        /// SetStrassSteine deletes and recreates it after each filled shape.
        /// </summary>
        private CrDRW3.Layer fillLayer;
        /// <summary>
        /// Layer that was active when FoundShapes last succeeded; closing AppOptimation activates
        /// it again.
        /// </summary>
        private CrDRW3.Layer aktiveLayer;
        /// <summary>
        /// Shape that CheckCollision uses for its inside test; it is the current source shape, or
        /// the curve copy when that shape is text.
        /// </summary>
        private CrDRW3.Shape aktiveShapeObject;

        /// <summary>
        /// Set only by Cancel and reset at the start of SetStrassSteine; the loops read it right
        /// after each DoEvents call and stop.
        /// </summary>
        private bool cancel = false;
        /// <summary>
        /// Passed with each progress event; false while the second and later fill lines of a shape
        /// are processed, true otherwise.
        /// </summary>
        private bool newProgress = true;
        /// <summary>
        /// Status text passed with each progress event; SetStrassSteine sets it before the contour
        /// pass and before each fill line.
        /// </summary>
        private string vorgang = "";
        /// <summary>
        /// Centre of each stone placed in the current run, stored as "x_y" text; CheckCollision
        /// parses these back. The list lasts across all shapes of one SetStrassSteine call, so
        /// contour and fill stones of every shape are checked against each other.
        /// </summary>
        private ArrayList nodeList = new ArrayList();
        /// <summary>
        /// Shapes collected by FoundShapes; SetStrassSteine processes them in this order.
        /// </summary>
        private ArrayList aktiveShapes = new ArrayList();
        private ArrayList fillShapes = new ArrayList();

        /// <summary>
        /// Total number of steps for the run; SetStrassSteine counts it before any drawing starts.
        /// </summary>
        private int globalAnzahlSteps = 0;
        /// <summary>
        /// Number of steps finished so far, raised by one per source shape and once more per filled
        /// shape.
        /// </summary>
        private int aktualGlobalStep = 0;
        /// <summary>
        /// Number of stones created in the current run across all shapes, reported with each
        /// progress event.
        /// </summary>
        private int anzSteineGlob = 0;

        public event xClass.XClass.ProgressIOEventHandler setProgress;
        public event xClass.XClass.TextIOEventHandler globAnzahlStepsChange;
        public event xClass.XClass.TextIOEventHandler globAktualStepChange;

        /// <summary>
        /// Creates the CorelDRAW application object and switches to millimetres before any other
        /// member uses it.
        /// </summary>
        public X3Class()
        {
            app = new CrDRW3.ApplicationClass();
            app.Unit = CrDRW3.cdrUnit.cdrMillimeter;
        }

        /// <summary>
        /// Places stones along one shape and returns how many it created, including those from its
        /// recursive calls. Each subpath is either a small closed form that gets one centre stone,
        /// a thin four-node form that is reduced to lines and handled recursively, or a normal path
        /// that is flattened and stepped along at the spacing. kontur true means outline mode:
        /// inside tests and fill offsets are off. fillAngelTemp, j and fillPattern shift the start
        /// of fill rows, and doubleCut places two stones, grouped, at each position.
        /// </summary>
        private int DrawStrassPerShape(CrDRW3.Shape aktiveShape, CrDRW3.Layer newLayer, double durchmesserMM, double abstandEingabe, double grenzWinkel, int gesamtShapes, bool newStep, bool check1, bool kontur, decimal fillAngelTemp, int j, int fillPattern, bool doubleCut)
        {
            int anz = 0;
            double abstand = 0;
            double abstand1 = 0, abstand2 = 0;
            double sollStrass, istStrass;
            int anzStrass = 0;

            double angle = 0;

            double newX = 0, newY = 0, segmentStrass = 0;

            bool start = true;
            bool one = true;

            double angelNew = 0;
            double fillVersatz = 0;

            Abschnitt aktAbschnitt;
            CrDRW3.Segment segment;

            ArrayList abschnltList = new ArrayList();
            ArrayList strecken = new ArrayList();
            SortedList list = new SortedList();

            CrDRW3.Shape strasssteinEinzel;
            CrDRW3.ShapeRange steineGruppe = new ShapeRange();
            CrDRW3.Shape fillShape;

            int anzahlEllipsen = Convert.ToInt32(Math.Floor(aktiveShape.DisplayCurve.Length / abstandEingabe));
            double erstePositionX, erstePositionY;

            if (fillAngelTemp != 0)
            {
                // The offset factor is the hundredth part of fillAngelTemp: a value of -30 gives
                // -0.3, that is, a shift of 0.3 of the spacing to the left.
                fillVersatz = Convert.ToDouble(fillAngelTemp / 100);
            }

            // Each subpath of the displayed curve is handled on its own, so a letter with a hole
            // is processed as its outer path and then its inner path.
            foreach (CrDRW3.SubPath subPath in aktiveShape.DisplayCurve.SubPaths)
            {
                if (anzahlEllipsen < 1)
                    anzahlEllipsen = 1;

                // Reports the start of this subpath; newStep is cleared afterwards, so only the
                // first report of the call marks a new step.
                OnSetProgress(Convert.ToInt32(Math.Floor(anz * 100d / anzahlEllipsen)), gesamtShapes, newStep, newProgress, vorgang, anzSteineGlob);
                newStep = false;

                // Lets pending window messages run, so a Cancel click can set the flag that the
                // next line reads.
                System.Windows.Forms.Application.DoEvents();
                if (cancel == true)
                    break;

                //Kontur der kleineren Shapes darstellen
                if ((!kontur) & (subPath.Closed) & (Convert.ToDouble(subPath.SizeHeight) < durchmesserMM + (2 * abstandEingabe)) & (Convert.ToDouble(subPath.SizeWidth) < durchmesserMM + (2 * abstandEingabe)))
                {
                    //Erstellen einer Ellipse in der Mitte der Form
                    erstePositionX = subPath.PositionX + subPath.SizeWidth / 2;
                    // PositionY is used as the top edge throughout this file, so the vertical
                    // centre lies half the height below it. This branch takes closed subpaths
                    // whose width and height are both below diameter plus twice the spacing: with
                    // diameter 3 and spacing 2, both must be under 7 mm.
                    erstePositionY = subPath.PositionY - subPath.SizeHeight / 2;

                    // The centre stone is placed only if it clears the stored stones and the
                    // centre really lies inside the subpath.
                    if ((!CheckCollision(erstePositionX, erstePositionY, durchmesserMM, !kontur, subPath)) & subPath.IsPointInside(erstePositionX, erstePositionY))
                    {
                        // Centre and both radii are given, and each radius is half the diameter,
                        // so the result is a circle of the entered diameter.
                        strasssteinEinzel = newLayer.CreateEllipse2(erstePositionX, erstePositionY, durchmesserMM / 2, durchmesserMM / 2, 90, 90, false);
                        // The group range is emptied first, so each group holds exactly this stone
                        // and its duplicate at the same place.
                        if (doubleCut == true)
                        {
                            steineGruppe.RemoveAll();
                            steineGruppe.Add(strasssteinEinzel);
                            steineGruppe.Add(strasssteinEinzel.Duplicate(0, 0));
                            steineGruppe.Group();
                        }
                        // Stores the centre so that later placements keep at least one diameter
                        // away from it.
                        nodeList.Add(erstePositionX.ToString() + "_" + erstePositionY.ToString());
                        anz++;
                        anzSteineGlob++;

                        OnSetProgress(Convert.ToInt32(Math.Floor(anz * 100d / anzahlEllipsen)), gesamtShapes, newStep, newProgress, vorgang, anzSteineGlob);
                    }
                }
                //Kontur der kleineren Shapes darstellen - Ende

                //Vertikale, bzw. horizontale Verlaufsfüllung
                if ((!kontur) & (subPath.Closed) & (Convert.ToDouble(subPath.Area) < Convert.ToDouble(subPath.Length) / 20) & subPath.Nodes.Count == 4)
                {
                    // This branch takes closed four-node subpaths whose area is below a twentieth
                    // of their perimeter, that is, very thin shapes. A 50 by 0.1 rectangle has
                    // area 5 and perimeter 100.2, and 5 is below 5.01, so it qualifies. Such a
                    // shape is replaced by a centre line and filled recursively.
                    bool istRechteck = false;
                    bool horizontal = false;
                    bool vertikal = false;
                    double fillX1 = 0, fillY1 = 0, fillX2 = 0, fillY2 = 0;

                    if (Math.Round(Math.Abs(subPath.Segments[1].EndingControlPointAngle), 2) == Math.Round(180 - Math.Abs(subPath.Segments[3].EndingControlPointAngle), 2))
                    {
                        vertikal = true;
                        istRechteck = true;
                    }
                    if (Math.Round(Math.Abs(subPath.Segments[2].EndingControlPointAngle), 2) == Math.Round(180 - Math.Abs(subPath.Segments[4].EndingControlPointAngle), 2))
                    {
                        horizontal = true;
                        istRechteck = true;
                    }
                    // When both pairs match, only the longer pair is kept; if both pairs have
                    // equal length, the shape is not treated as a rectangle here.
                    if ((vertikal) & (horizontal))
                    {
                        if (subPath.Segments[1].Length < subPath.Segments[2].Length)
                            vertikal = false;
                        if (subPath.Segments[2].Length < subPath.Segments[1].Length)
                            horizontal = false;
                        if (subPath.Segments[2].Length == subPath.Segments[1].Length)
                            istRechteck = false;
                    }

                    if (istRechteck == true)
                    {
                        if (vertikal & !horizontal)
                        {
                            // For the vertikal case, the line joins the midpoints of sides 2 and
                            // 4, so it runs along the middle between the long sides 1 and 3. For a
                            // 50 by 0.1 rectangle it is a 50 mm centre line.
                            fillX1 = (subPath.Segments[2].StartNode.PositionX + subPath.Segments[2].EndNode.PositionX) / 2;
                            fillY1 = (subPath.Segments[2].StartNode.PositionY + subPath.Segments[2].EndNode.PositionY) / 2;
                            fillX2 = (subPath.Segments[4].StartNode.PositionX + subPath.Segments[4].EndNode.PositionX) / 2;
                            fillY2 = (subPath.Segments[4].StartNode.PositionY + subPath.Segments[4].EndNode.PositionY) / 2;
                        }
                        if (!vertikal & horizontal)
                        {
                            fillX1 = (subPath.Segments[1].StartNode.PositionX + subPath.Segments[1].EndNode.PositionX) / 2;
                            fillY1 = (subPath.Segments[1].StartNode.PositionY + subPath.Segments[1].EndNode.PositionY) / 2;
                            fillX2 = (subPath.Segments[3].StartNode.PositionX + subPath.Segments[3].EndNode.PositionX) / 2;
                            fillY2 = (subPath.Segments[3].StartNode.PositionY + subPath.Segments[3].EndNode.PositionY) / 2;
                        }

                        // The line goes on the temporary fill layer. kontur is false only on the
                        // fill path, where SetStrassSteine has already created that layer. The
                        // recursive call places the stones and returns their count.
                        fillShape = fillLayer.CreateLineSegment(fillX1, fillY1, fillX2, fillY2);
                        anz += DrawStrassPerShape(fillShape, newLayer, durchmesserMM, abstandEingabe, grenzWinkel, gesamtShapes, newStep, check1, kontur, fillAngelTemp, j, fillPattern, doubleCut);
                    }

                    //horizontale / vertikale linie finden und Shape für Verlaufsfüllung erstellen
                    CrDRW3.Node leftNode, rightNode, topNode, bottomNode;
                    // All four extremes start at the first node and are replaced by any node
                    // further out: leftNode ends with the smallest X, rightNode with the largest
                    // X, topNode with the smallest Y and bottomNode with the largest Y.
                    leftNode = subPath.Nodes.First;
                    topNode = subPath.Nodes.First;
                    rightNode = subPath.Nodes.First;
                    bottomNode = subPath.Nodes.First;

                    foreach (CrDRW3.Node node in subPath.Nodes)
                    {
                        if (node.PositionX < leftNode.PositionX)
                            leftNode = node;
                        if (node.PositionX > rightNode.PositionX)
                            rightNode = node;
                        if (node.PositionY < topNode.PositionY)
                            topNode = node;
                        if (node.PositionY > bottomNode.PositionY)
                            bottomNode = node;
                    }

                    // A line is drawn along the larger extent: from the leftmost to the rightmost
                    // node when the subpath is wider than tall, otherwise between the nodes with
                    // the smallest and the largest Y. It is filled recursively like the line at
                    // 161.
                    if (subPath.SizeWidth > subPath.SizeHeight)
                    {
                        fillShape = fillLayer.CreateLineSegment(leftNode.PositionX, leftNode.PositionY, rightNode.PositionX, rightNode.PositionY);
                    }
                    else
                    {
                        fillShape = fillLayer.CreateLineSegment(topNode.PositionX, topNode.PositionY, bottomNode.PositionX, bottomNode.PositionY);
                    }

                    anz += DrawStrassPerShape(fillShape, newLayer, durchmesserMM, abstandEingabe, grenzWinkel, gesamtShapes, newStep, check1, kontur, fillAngelTemp, j, fillPattern, doubleCut);
                }
                //Vertikale, bzw. horizontale Verlaufsfüllung - Ende
                else
                {
                    //normale Strasssteinfüllung oder Kontur
                    CrDRW3.Curve subPathCurve = subPath.GetPolyline(10);

                    // subPathCurve is a straight-segment version of the subpath; all stepping
                    // below works on it. The segments are split into sections, and a new section
                    // starts wherever the path turns sharply.
                    abschnltList = new ArrayList();

                    aktAbschnitt = new Abschnitt();
                    abschnltList.Add(aktAbschnitt);

                    //Abschnitte bilden aus geraden Kurvenscheiben
                    one = true;
                    // angle holds the end angle of the previous segment, so angelNew is the turn
                    // from that segment to the current one. With grenzWinkel 20 and a previous
                    // angle of 10, an angle of 25 gives a turn of 15, which stays in the same
                    // section; an angle of 40 gives a turn of 30, which starts a new one.
                    angle = 0;
                    foreach (CrDRW3.Segment segment1 in subPathCurve.Segments)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (cancel == true)
                            return 0;
                        angelNew = segment1.EndingControlPointAngle - angle;
                        angle = segment1.EndingControlPointAngle;


                        // The first segment has no predecessor to compare with and always joins
                        // the first section.
                        if (one == true)
                        {
                            aktAbschnitt.AddSegment(segment1.Index, segment1.Length);
                            one = false;
                        }
                        else
                        {
                            //Winkelberechnung
                            if (System.Math.Abs(angelNew) < grenzWinkel)
                            {
                                aktAbschnitt.AddSegment(segment1.Index, segment1.Length);
                            }
                            else
                            {
                                //neuer Abschnitt
                                aktAbschnitt = new Abschnitt();
                                abschnltList.Add(aktAbschnitt);
                                aktAbschnitt.AddSegment(segment1.Index, segment1.Length);
                            }
                        }
                    }

                    //Parallele Strasssteinchen zeichnen
                    foreach (Abschnitt aktAbschnlt in abschnltList)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (cancel == true)
                            return 0;
                        start = true;
                        // Number of whole spacings that fit in the section: 22 mm at 5 mm spacing
                        // gives 4.
                        anzStrass = (int)Math.Floor(aktAbschnlt.length / abstandEingabe);
                        abstand = abstandEingabe;

                        // With check1 set and a leftover, the spacing is stretched or shrunk to
                        // whichever of length/(n-1) and length/n lies closer to the entered
                        // spacing. For a 21 mm section at 4 mm spacing, n is 5: 21/4 = 5.25 is
                        // 1.25 off and 21/5 = 4.2 is 0.2 off, so 4.2 is used.
                        if ((anzStrass * abstandEingabe < aktAbschnlt.length) & check1 & anzStrass > 0)
                        {
                            // With anzStrass at 1 this divides by zero and gives infinity, which
                            // then loses the comparison. A section shorter than one spacing
                            // (anzStrass 0) keeps the entered spacing.
                            abstand1 = aktAbschnlt.length / (anzStrass - 1);
                            abstand2 = aktAbschnlt.length / anzStrass;

                            if (Math.Abs(abstandEingabe - abstand1) < Math.Abs(abstandEingabe - abstand2))
                            {
                                abstand = abstand1;
                            }
                            else
                            {
                                abstand = abstand2;
                            }
                            // The expected count for the percentage is recomputed over the whole
                            // curve with the adjusted spacing.
                            anzahlEllipsen = Convert.ToInt32(Math.Floor(aktiveShape.DisplayCurve.Length / abstand));
                        }
                        // A spacing of zero or less would never move the point forward in the
                        // stepping loop below, so such a section is skipped.
                        if (abstand <= 0) continue;

                        foreach (int id in aktAbschnlt.segmentIDs)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            if (cancel == true)
                                return 0;
                            // Segment ids come from the flattened curve, so they index
                            // subPathCurve and not the original subpath.
                            segment = subPathCurve.Segments[id];
                            segmentStrass = segment.Length;
                            newX = segment.StartNode.PositionX;
                            newY = segment.StartNode.PositionY;

                            // sollStrass and istStrass are the y and x parts of the unit direction
                            // of the segment: from (0,0) to (3,4), with length 5, they are 0.8 and
                            // 0.6.
                            sollStrass = (segment.EndNode.PositionY - segment.StartNode.PositionY) / segment.Length;
                            istStrass = (segment.EndNode.PositionX - segment.StartNode.PositionX) / segment.Length;

                            //Versatz durch Verlaufswinkel
                            if ((!kontur) & !(subPath.Closed) & (fillVersatz != 0) & (fillPattern == 2))
                            {
                                if ((fillAngelTemp < 0 & j % 2 == 0) | (fillAngelTemp > 0 & j % 2 == 1))
                                {
                                    newX += abstand * fillVersatz;
                                }
                            }
                            // Pattern 3 shifts row j by spacing times factor times j. A positive
                            // shift that reaches the spacing minus the diameter is reduced by
                            // spacing times j: with spacing 4, factor 0.3, diameter 2 and j 2, the
                            // shift of 2.4 becomes 2.4 - 8 = -5.6.
                            if ((!kontur) & !(subPath.Closed) & (fillVersatz != 0) & (fillPattern == 3))
                            {
                                if (fillAngelTemp != 0)
                                {
                                    angle = abstand * fillVersatz * j;
                                    if (angle > 0)
                                    {
                                        if (Math.Abs(angle) >= abstand - (durchmesserMM))
                                        {
                                            angle -= abstand * j;
                                        }
                                    }
                                    newX += angle;
                                }
                            }

                            //zeichne Anfangsstrass
                            if (start == true)
                            {
                                // The collision check and the stored place use the shifted newX,
                                // where the stone is drawn.
                                if ((CheckCollision(newX, segment.StartNode.PositionY, durchmesserMM, !kontur, subPath) == false))
                                {
                                    strasssteinEinzel = newLayer.CreateEllipse2(newX, segment.StartNode.PositionY, durchmesserMM / 2, durchmesserMM / 2, 90, 90, false);
                                    if (doubleCut == true)
                                    {
                                        steineGruppe.RemoveAll();
                                        steineGruppe.Add(strasssteinEinzel);
                                        steineGruppe.Add(strasssteinEinzel.Duplicate(0, 0));
                                        steineGruppe.Group();
                                    }
                                    anz += 1;
                                    anzSteineGlob++;
                                    OnSetProgress(Convert.ToInt32(Math.Floor(anz * 100d / anzahlEllipsen)), gesamtShapes, newStep, newProgress, vorgang, anzSteineGlob);
                                    nodeList.Add(newX.ToString() + "_" + segment.StartNode.PositionY.ToString());
                                }

                                // start is true only for the first segment of each section, so
                                // each section's first point gets a stone attempt. The stepping
                                // below then begins a full spacing away.
                                abstand1 = abstand;
                                segmentStrass = segment.Length;
                                start = false;
                            }

                            //zeige Strasssteine
                            while (segmentStrass > abstand1)
                            {
                                System.Windows.Forms.Application.DoEvents();
                                if (cancel == true)
                                    return 0;
                                // abstand1 is the distance to the next stone. After the first step
                                // it is the full spacing; at a segment change it is what remained
                                // from the previous segment, so the spacing carries on across
                                // joints.
                                newX = abstand1 * istStrass + newX;
                                newY = abstand1 * sollStrass + newY;

                                //Fehlerkorrektur
                                if ((Math.Abs(newX - segment.EndNode.PositionX) < 0.0001) & (Math.Abs(newY - segment.EndNode.PositionY) < 0.0001))
                                {
                                    newX = segment.EndNode.PositionX;
                                    newY = segment.EndNode.PositionY;
                                }
                                //Fehlerkorrektur

                                if ((CheckCollision(newX, newY, durchmesserMM, !kontur, subPath) == false))
                                {
                                    strasssteinEinzel = newLayer.CreateEllipse2(newX, newY, durchmesserMM / 2, durchmesserMM / 2, 90, 90, false);
                                    if (doubleCut == true)
                                    {
                                        steineGruppe.RemoveAll();
                                        steineGruppe.Add(strasssteinEinzel);
                                        steineGruppe.Add(strasssteinEinzel.Duplicate(0, 0));
                                        steineGruppe.Group();
                                    }
                                    anz += 1;
                                    anzSteineGlob++;
                                    OnSetProgress(Convert.ToInt32(Math.Floor(anz * 100d / anzahlEllipsen)), gesamtShapes, newStep, newProgress, vorgang, anzSteineGlob);
                                    nodeList.Add(newX.ToString() + "_" + newY.ToString());                                    
                                }

                                abstand1 = abstand;

                                //neuer Abstand
                                segmentStrass = Math.Sqrt(Math.Pow(newX - segment.EndNode.PositionX, 2) + Math.Pow(newY - segment.EndNode.PositionY, 2));
                            }
                            // Carries the unused distance into the next segment. With spacing 4 on
                            // a 10 mm segment, stones fall at 0, 4 and 8, 2 mm remain, and the
                            // next stone lands 2 mm into the following segment.
                            abstand1 = abstand1 - segmentStrass;
                        }
                    }
                    //letzten Strassstein einer offenen Form zeichnen
                    if (subPathCurve.Closed == false)
                        if ((CheckCollision(subPathCurve.Segments.Last.EndNode.PositionX, subPathCurve.Segments.Last.EndNode.PositionY, durchmesserMM, !kontur, subPath) == false))
                        {
                            strasssteinEinzel = newLayer.CreateEllipse(subPathCurve.Segments.Last.EndNode.PositionX + (durchmesserMM / 2), subPathCurve.Segments.Last.EndNode.PositionY + (durchmesserMM / 2), subPathCurve.Segments.Last.EndNode.PositionX - (durchmesserMM / 2), subPathCurve.Segments.Last.EndNode.PositionY - (durchmesserMM / 2), 0, 0, false);
                            if (doubleCut == true)
                            {
                                steineGruppe.RemoveAll();
                                steineGruppe.Add(strasssteinEinzel);
                                steineGruppe.Add(strasssteinEinzel.Duplicate(0, 0));
                                steineGruppe.Group();
                            }
                            anz += 1;
                            anzSteineGlob++;
                            OnSetProgress(Convert.ToInt32(Math.Floor(anz * 100d / anzahlEllipsen)), gesamtShapes, newStep, newProgress, vorgang, anzSteineGlob);
                            nodeList.Add(subPathCurve.Segments.Last.EndNode.PositionX.ToString() + "_" + subPathCurve.Segments.Last.EndNode.PositionY.ToString());                            
                        }
                }
            }
            // The count includes every stone made on all subpaths and in the recursive line fills.
            return anz;
        }

        /// <summary>
        /// Returns true when a stone at (x, y) must not be placed. This happens when any stored
        /// centre lies within durchmesser plus 0.01 of the point. With diameter 3, centres 3.005
        /// apart give 2.995, which is a collision; 3.02 apart gives 3.01, which is not. When
        /// checkInside is set and no centre is too close, the point must also lie inside
        /// aktiveShapeObject. Every stored centre is parsed and compared on each call.
        /// </summary>
        private bool CheckCollision(double x, double y, double durchmesser, bool checkInside, CrDRW3.SubPath sp)
        {
            bool result = false;

            string[] nodeAltXY;
            double nodeX, nodeY, distanz;

            foreach (Object node in nodeList)
            {
                nodeAltXY = node.ToString().Split('_');
                nodeX = Convert.ToDouble(nodeAltXY[0]);
                nodeY = Convert.ToDouble(nodeAltXY[1]);
                distanz = Math.Sqrt(Math.Pow(x - nodeX, 2) + Math.Pow(y - nodeY, 2)) - 0.01;

                if (distanz <= durchmesser)
                    result = true;
            }

            if ((result == false) & checkInside)
            {
                if (aktiveShapeObject.IsOnShape(x, y, -1) == CrDRW3.cdrPositionOfPointOverShape.cdrInsideShape)
                    result = false;
                else
                    result = true;
            }

            return result;
        }

        /// <summary>
        /// Returns the row pitch for a fill: diameter plus spacing, rescaled to the height as
        /// described below. The callers step their guide lines by half of this value.
        /// </summary>
        private double CalculateDistance(double height, double durchmesserMM2, double abstandEingabe2)
        {
            double sollAbstand, istAbstand;
            // Rows of one pitch that fit in the height: 22 mm at pitch 5 gives 4.
            int anzahlReihen = (int)Math.Floor(height / (abstandEingabe2 + durchmesserMM2));

            double abstand = abstandEingabe2 + durchmesserMM2;
            
            // Rescaling happens only when the rows do not fill the height exactly and at least one
            // row fits; otherwise the pitch itself is returned. With exactly one row,
            // height/(rows-1) divides by zero and gives infinity, so the other candidate,
            // height/rows, wins the comparison.
            if ((anzahlReihen * (abstandEingabe2 + durchmesserMM2) < height) & anzahlReihen > 0)
            {
                sollAbstand = height / (anzahlReihen - 1);
                istAbstand = height / anzahlReihen;

                // Whichever candidate lies closer to the requested pitch wins: one that spreads
                // the rows over the full height with ends on both edges, or one that divides the
                // height evenly. Example: height 22, pitch 5, 4 rows gives 22/3 ≈ 7.33 or 22/4 =
                // 5.5, and 5.5 is chosen.
                if (Math.Abs((abstandEingabe2 + durchmesserMM2) - sollAbstand) < Math.Abs((abstandEingabe2 + durchmesserMM2) - istAbstand))
                {
                    abstand = sollAbstand;
                }
                else
                {
                    abstand = istAbstand;
                }
            }
            return abstand;
        }

        /// <summary>
        /// Raises globAnzahlStepsChange with the total step count as text, if anything is
        /// subscribed.
        /// </summary>
        protected virtual void OnglobAnzahlStepsChange() // event einzeln geprüft im Objekt
        {
            if (globAnzahlStepsChange != null)
            {
                globAnzahlStepsChange(this, new xClass.TextIOEventArgs(globalAnzahlSteps.ToString()));
            }
        }

        /// <summary>
        /// Raises globAktualStepChange with the current step number as text, if anything is
        /// subscribed.
        /// </summary>
        protected virtual void OnGlobAktualStepChange() // event einzeln geprüft im Objekt
        {
            if (globAktualStepChange != null)
            {
                globAktualStepChange(this, new xClass.TextIOEventArgs(aktualGlobalStep.ToString()));
            }
        }

        /// <summary>
        /// Raises setProgress with the percentage, step, flags, status text and stone count, if
        /// anything is subscribed.
        /// </summary>
        protected virtual void OnSetProgress(int p, int step, bool newStep, bool newProgress, string vorgang, int anzSteine) // event einzeln geprüft im Objekt
        {
            if (setProgress != null)
            {
                setProgress(this, new xClass.ProgressIOEventArgs(p, step, newStep, newProgress, vorgang, anzSteine));
            }
        }

        /// <summary>
        /// Refills aktiveShapes and returns how many shapes it holds. Mode 3 takes the selected
        /// simple shapes of the active layer, mode 2 all simple shapes of the active layer, and
        /// mode 1 the simple shapes of every layer on the active page; any other mode leaves the
        /// list empty. Any exception is swallowed, so the count covers only the shapes added before
        /// it, and aktiveLayer is then left unchanged.
        /// </summary>
        int xClass.ICorelDraw.FoundShapes(int mode)
        {
            aktiveShapes.Clear();

            try
            {
                if (mode == 3)
                {
                    foreach (CrDRW3.Shape shape1 in app.ActiveDocument.ActivePage.ActiveLayer.Shapes)
                    {
                        if (shape1.Selected == true && shape1.IsSimpleShape == true)
                        {
                            aktiveShapes.Add(shape1);
                        }
                    }
                }

                if (mode == 2)
                {
                    foreach (CrDRW3.Shape shape1 in app.ActiveDocument.ActivePage.ActiveLayer.Shapes)
                    {
                        if (shape1.IsSimpleShape == true)
                            aktiveShapes.Add(shape1);
                    }
                }
                if (mode == 1)
                {
                    foreach (CrDRW3.Layer layer1 in app.ActiveDocument.ActivePage.AllLayers)
                    {
                        foreach (CrDRW3.Shape shape1 in layer1.Shapes)
                        {
                            if (shape1.IsSimpleShape == true)
                                aktiveShapes.Add(shape1);
                        }
                    }
                }

                aktiveLayer = app.ActiveLayer;
            }
            catch (System.Exception)
            {
            }

            return aktiveShapes.Count;
        }

        /// <summary>
        /// Mode 0 refreshes the view, turns on Optimization and opens a command group, so that the
        /// whole run can be undone as one step in CorelDRAW. Any other mode reactivates the
        /// remembered layer, selects the first collected shape, closes the group and turns
        /// Optimization off. Errors in the reselect, such as an empty shape list, are ignored so
        /// that the group is still closed.
        /// </summary>
        void xClass.ICorelDraw.AppOptimation(int mode)
        {
            if (mode == 0)
            {
                app.Refresh();
                app.Optimization = true;
                app.ActiveDocument.BeginCommandGroup("Dalralor");
            }
            else
            {
                try
                {
                    aktiveLayer.Activate();
                    CrDRW3.Shape aktiveShape = (CrDRW3.Shape)aktiveShapes[0];
                    aktiveShape.Selected = true;
                }
                catch (System.Exception)
                {

                }
                app.ActiveDocument.EndCommandGroup();
                app.Optimization = false;
                app.Refresh();
            }
        }

        /// <summary>
        /// Runs one full placement over aktiveShapes. Contour stones use the first diameter,
        /// spacing and angle; fill stones use durchmesserMM2 and abstandEingabe2. check2 turns the
        /// fill on and check3 limits it to shapes that have a fill. check4 asks for a separate fill
        /// layer when contours are drawn, check5 doubles each stone, and check1 adjusts the spacing
        /// per section. fillPattern chooses the guide lines: 0 for inward contour rings, 1 for
        /// lines rotated by fillAngle, and above 1 for horizontal lines.
        /// </summary>
        void xClass.ICorelDraw.SetStrassSteine(double durchmesserMM, double abstandEingabe, double grenzWinkel, double durchmesserMM2, double abstandEingabe2,
            double grenzWinkel2, bool check1, bool check2, bool check3, bool check4, bool check5, int fillPattern, decimal fillAngle, bool konturStrass)
        {
            int anz = 0; //Anzahl SteinePerShape

            // Clears the cancel flag, the counters and the stone list, so a new run neither stops
            // at once nor collides with stones from an earlier run.
            cancel = false;
            globalAnzahlSteps = 0; aktualGlobalStep = 0; anzSteineGlob = 0;
            bool lineSegmentFillError = false;
            decimal fillAngelTemp = 0;
            CrDRW3.Effect contourEffect;
            CrDRW3.ShapeRange lines;
            CrDRW3.ShapeRange lineArray = new ShapeRange();
            nodeList = new ArrayList();

            CrDRW3.Shape temp, line;
            double abstand;
            bool gradient = false, fillod = false;
            CrDRW3.Layer textLayer = null;
            int aktuellePageIndex = app.ActiveDocument.ActivePage.Index;

            //Kontur
            CrDRW3.Layer contourLayer = null;
            string layerName = "Strasskontur"; bool check = false;
            int Index = 1;
            //Kontur suchen
            if (konturStrass)
            {
                // Find returning null makes the ToString call throw, so the first free name ends
                // the loop. With "Strasskontur" and "Strasskontur_2" present, the layer is named
                // "Strasskontur_3".
                while (check == false)
                {
                    try
                    {
                        (((object)app.ActiveDocument.ActivePage.Layers.Find(layerName))).ToString();
                        Index++;
                        layerName = "Strasskontur_" + Index.ToString();
                    }
                    catch (System.Exception)
                    {
                        check = true;
                    }
                }
                //Ebene erstellen
                try
                {
                    contourLayer = app.ActiveDocument.ActivePage.CreateLayer(layerName);
                }
                catch (System.Exception)
                {
                    MessageBox.Show("Es konnte keine Konturebene angelegt werden! \n\n Sollte bereits eine Ebene \"Strasskontur\" existieren, muss diese Ebene umbenannt oder gelöscht werden!", "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // The new contour layer is made editable so that stones can be drawn on it.
                contourLayer.Editable = true;
            }

            int anzStrassgruppe = 0;

            fillShapes.Clear();
            int i = 0;
            int y = 0;

            // Each source shape counts as one step, and each closed or text shape that will be
            // filled counts as one more. When check3 is set, only shapes with a fill count.
            if (check2)
            {
                foreach (CrDRW3.Shape shape1 in aktiveShapes)
                {
                    if (shape1.Type == CrDRW3.cdrShapeType.cdrTextShape)
                    {
                        if (check3 == true & (shape1.Fill.Type == CrDRW3.cdrFillType.cdrNoFill) == false | check3 == false)
                        {
                            globalAnzahlSteps += 1; //Texte zählen
                        }
                    }
                    else
                    {

                        if (shape1.DisplayCurve.Closed == true)
                        {
                            if (check3 == true & (shape1.Fill.Type == CrDRW3.cdrFillType.cdrNoFill) == false | check3 == false)
                            {
                                globalAnzahlSteps += 1; //zu füllende Shapes zählen
                            }
                        }
                    }
                }
            }
            // The total adds one step per collected shape to the fill steps counted above: three
            // shapes, two of them closed and to be filled, give 5.
            globalAnzahlSteps = globalAnzahlSteps + aktiveShapes.Count;
            OnglobAnzahlStepsChange();


            // A separate fill layer is created when the fill is on and either check4 is set or no
            // contour is drawn; otherwise fill stones go onto the contour layer. Its name is
            // chosen the same way as the contour name.
            if (check2 & (check4 | !konturStrass))
            {
                //Füllungebene finden und anlegen
                layerName = "Strassfüllung"; check = false;
                Index = 1;
                while (check == false)
                {
                    try
                    {
                        (((object)app.ActiveDocument.ActivePage.Layers.Find(layerName))).ToString();
                        Index++;
                        layerName = "Strassfüllung_" + Index.ToString();
                    }
                    catch (System.Exception)
                    {
                        check = true;
                    }
                }
                try
                {

                    strassFillLayer = app.ActiveDocument.ActivePage.CreateLayer(layerName);
                }
                catch (System.Exception)
                {
                    MessageBox.Show("Es konnte keine Füllungsebene angelegt werden! \n\n Sollte bereits eine Ebene \"Strasskontur\" existieren, muss diese Ebene umbenannt oder gelöscht werden!", "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                strassFillLayer.Editable = true;
            }
            else strassFillLayer = contourLayer;

            //Fehler
            try
            {
                // Removes temporary layers that may remain from an earlier run before new ones are
                // made.
                app.ActiveDocument.ActivePage.Layers["FillLayerTemp"].Delete();
                app.ActiveDocument.ActivePage.Layers["TextTempLayer"].Delete();
            }
            catch (System.Exception)
            {
            }
            //Fehler

            if (check2 == true) fillLayer = app.ActiveDocument.ActivePage.CreateLayer("FillLayerTemp");
            // aktiveShapeObject is set before any drawing, because CheckCollision reads it for the
            // inside test of this shape.
            foreach (CrDRW3.Shape aktiveShape in aktiveShapes)
            {
                aktiveShapeObject = aktiveShape;

                System.Windows.Forms.Application.DoEvents();
                if (cancel == true)
                    break;

                i++;
                aktualGlobalStep = aktualGlobalStep + 1;
                OnGlobAktualStepChange();

                if (aktiveShape.Fill.Type != CrDRW3.cdrFillType.cdrNoFill) gradient = true;

                // Text is copied onto its own temporary layer and converted to curves there, so
                // the original text stays as it is and the curve copy becomes both the path to
                // fill and the shape for the inside test. fillod marks that layer for deletion at
                // the end of the pass.
                if (aktiveShape.Type == CrDRW3.cdrShapeType.cdrTextShape)
                {
                    //Texte in Kurven umwandeln
                    aktiveShape.Copy();
                    textLayer = app.ActiveDocument.ActivePage.CreateLayer("TextTempLayer");
                    textLayer.Paste();
                    ((CrDRW3.Shape)textLayer.Shapes.First).ConvertToCurves();
                    temp = textLayer.Shapes.First;
                    aktiveShapeObject = temp;
                    fillod = true;
                }
                else
                {
                    temp = aktiveShape;
                }

                //Konturdrucken
                if (konturStrass)
                {
                    vorgang = "Aktueller Vorgang: Objekt " + i.ToString() + " -> Kontur erstellen...";
                    // Outline pass: kontur is true, so there is no inside test and no row offset,
                    // and the stones go onto the contour layer.
                    anz += DrawStrassPerShape(temp, contourLayer, durchmesserMM, abstandEingabe, grenzWinkel, 1, true, check1, true, 0, 0, 0, check5);
                }

                if (check2)
                {
                    // Only closed curves are filled, and with check3 set, only those whose source
                    // shape has a fill.
                    if (temp.DisplayCurve.Closed == true)
                    {
                        if ((check3 == true & gradient == true) | check3 == false)
                        {
                            aktualGlobalStep = aktualGlobalStep + 1;
                            OnGlobAktualStepChange();
                            //FallA
                            if (fillPattern == 0)
                            {                                
                                // Pattern 0 builds inward contour rings offset by durchmesserMM2
                                // plus half of abstandEingabe2: with 3 and 2, the offset is 4 mm.
                                // If separating the effect fails, the error is recorded for the
                                // final message and no rings are filled.
                                contourEffect = temp.CreateContour(cdrContourDirection.cdrContourToCenter, (durchmesserMM2 + (abstandEingabe2) / 2), 500, cdrFountainFillBlendType.cdrDirectFountainFillBlend, app.CreateCMYKColor(0, 0, 0, 0), app.CreateCMYKColor(0, 0, 0, 0), app.CreateCMYKColor(0, 0, 0, 0), 0, 0, (cdrContourEndCapType)2, (cdrContourCornerType)4, 15);
                                try
                                {
                                    lines = contourEffect.Separate();
                                    lines.UngroupAll();
                                }
                                catch (System.Exception)
                                {
                                    lineSegmentFillError = true;
                                    lines = new ShapeRange();
                                }
                                
                                
                                // Each separated ring other than the source shape is moved onto
                                // the temporary fill layer; a ring that cannot be moved is
                                // skipped.
                                foreach (CrDRW3.Shape l in lines)
                                {
                                    if (l != temp)
                                    {
                                        try
                                        {
                                            l.Cut();
                                            fillLayer.Paste();
                                        }
                                        catch(System.Exception)
                                        {
                                        }
                                    }
                                }
                            }
                            // Horizontal lines run across the bounding box from its top edge
                            // downward at half the pitch. With height 20 and pitch 5, lines fall
                            // at 0, 2.5, and so on down to 17.5 below the top, which makes 8
                            // lines.
                            if (fillPattern > 1)
                            {
                                //FallB

                                abstand = CalculateDistance(temp.SizeHeight, durchmesserMM2, abstandEingabe2);

                                //Linien parallel oben nach unten zeichnen
                                double limit1 = temp.PositionY - temp.SizeHeight, lineY;
                                lineY = temp.PositionY;

                                while (lineY > limit1)
                                {
                                    fillLayer.CreateLineSegment(temp.PositionX, lineY, temp.PositionX + temp.SizeWidth, lineY);
                                    lineY -= abstand / 2;
                                }
                            }
                            // For pattern 1, the lines cover a square whose side is the diagonal
                            // of the box and which is centred on it, so after rotation by
                            // -fillAngle they still span the whole shape. A 30 by 40 box gives
                            // side 50, starting 10 mm left of the box and 5 mm above it.
                            if (fillPattern == 1)
                            {
                                //Quadratische Fläche erstellen
                                lineArray.RemoveAll();

                                double sizeQuad = Math.Sqrt(Math.Pow(temp.SizeHeight, 2) + Math.Pow(temp.SizeWidth, 2));

                                abstand = CalculateDistance(sizeQuad, durchmesserMM2, abstandEingabe2);

                                //Linien parallel oben nach unten zeichnen
                                double start = temp.PositionX - ((sizeQuad - temp.SizeWidth) / 2);
                                double end = temp.PositionY + ((sizeQuad - temp.SizeHeight) / 2);
                                double limit = end - sizeQuad, lineY;

                                lineY = end;

                                while (lineY > limit)
                                {
                                    lineArray.Add(fillLayer.CreateLineSegment(start, lineY, start + sizeQuad, lineY));
                                    lineY -= abstand / 2;
                                }
                                // The lines are grouped to rotate them about one common centre,
                                // then ungrouped, so that each line is filled on its own below.
                                line = lineArray.Group();
                                line.Rotate(Convert.ToDouble(-fillAngle));
                                line.UngroupAll();
                            }

                            // Every shape on the temporary fill layer is processed. The layer is
                            // made anew after each source shape, so it holds only this shape's
                            // lines.
                            anzStrassgruppe = fillLayer.Shapes.Count;
                            if (anzStrassgruppe == 0) anzStrassgruppe = 1;
                            y = 0;

                            foreach (CrDRW3.Shape filll in fillLayer.Shapes)
                            {
                                System.Windows.Forms.Application.DoEvents();
                                if (cancel == true)
                                    break;
                                vorgang = "Aktueller Vorgang: Objekt " + i.ToString() + " -> Füllung erstellen...";
                                fillAngelTemp = 0;

                                // Pattern 2 and higher pass the negated angle, so fillAngle 30
                                // gives -30 and an offset factor of -0.3. The other patterns pass
                                // |-45 - fillAngle|, which is 75 for 30; DrawStrassPerShape
                                // applies row offsets only for patterns 2 and 3.
                                if (fillPattern > 1) fillAngelTemp = fillAngle * -1;
                                else fillAngelTemp = Math.Abs((decimal)(-45 - fillAngle));

                                // y is the 1-based row number, which the pattern 2 and 3 offsets
                                // use as j.
                                y += 1;
                                // Fill lines are open, so the fill stones get row offsets, while
                                // the inside test keeps them within the source shape.
                                anz += DrawStrassPerShape(filll, strassFillLayer, durchmesserMM2, abstandEingabe2, grenzWinkel, anzStrassgruppe, true, check1, false, fillAngelTemp, y, fillPattern, check5);
                                newProgress = false;
                            }
                            newProgress = true;
                            fillLayer.Delete(); fillLayer = app.ActiveDocument.ActivePage.CreateLayer("FillLayerTemp");
                        }
                    }
                }
                // Resets the fill marker so the next shape's check3 test starts fresh.
                gradient = false;
                if (fillod == true)
                {
                    textLayer.Delete();
                    fillod = false;
                }
            }
            // Removes the last temporary fill layer, which is recreated after every filled shape.
            if (check2) //nur wenn fill != normal
            {
                try
                {
                    fillLayer.Activate();
                }
                catch (System.Exception)
                {
                }
                try
                {
                    fillLayer.Delete();
                }
                catch (System.Exception)
                {
                }
            }
            //Kontur MouseOver
            if (konturStrass)
            {
                contourLayer.Editable = false;
                contourLayer.Visible = true;
                contourLayer.Editable = true;
            }

            //Fehler
            try
            {
                // The temporary layers are removed in separate tries, so a missing layer does not
                // stop the removal of the other.
                app.ActiveDocument.ActivePage.Layers["FillLayerTemp"].Delete();
            }
            catch (System.Exception)
            {
            }
            try
            {
                app.ActiveDocument.ActivePage.Layers["TextTempLayer"].Delete();
            }
            catch (System.Exception)
            {
            }
            //Fehler
            if (cancel == true)
            {
                // After a cancel the user decides whether to keep the stones placed so far. Yes
                // turns Optimization off, refreshes, and deletes both output layers, each in its
                // own try.
                DialogResult result2 = MessageBox.Show("Abbruch durch Benutzer! \n\n Sollen die bereits erstellten Strasssteine gelöscht werden?", "Abbruch!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result2 == DialogResult.Yes)
                {
                    app.Optimization = false;
                    app.Refresh();

                    try
                    {
                        strassFillLayer.Delete();
                    }
                    catch (System.Exception)
                    {
                    }
                    try
                    {
                        contourLayer.Delete();
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            else
            {
                // On a finished run, a final progress report goes out with step -1 and empty text.
                OnSetProgress(1, -1, false, false, "", 1);
                if (lineSegmentFillError == true) MessageBox.Show("Einige Elemente konnten nicht gefüllt werden!", "Fehler bei Füllen!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // anz sums the contour and fill stones of every shape, including those from
                // recursive line fills.
                MessageBox.Show("Es werden " + anz.ToString() + " Strasssteine benötigt!", "Fertig!", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Only sets the flag. The running loops see it after their next DoEvents call, so it takes
        /// effect when a UI event processed there calls this method.
        /// </summary>
        void xClass.ICorelDraw.Cancel()
        {
            cancel = true;
        }

        /// <summary>
        /// Returns the runtime type of the CorelDRAW application object created in the constructor.
        /// </summary>
        Type xClass.ICorelDraw.GetASMType()
        {
            return app.GetType();
        }
    }
}

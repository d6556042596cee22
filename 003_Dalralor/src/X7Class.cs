/*
 * Places circles of a set diameter along the outlines of CorelDRAW shapes and inside their fills
 * through COM interop, and counts them. FoundShapes collects the shapes and the active layer.
 * AppOptimation(0) and AppOptimation with any other value bracket the work in one undo group.
 * SetStrassSteine then walks the collected shapes. For an outline it passes the shape's own curve
 * to DrawStrassPerShape. For a fill it first draws helper lines or inner contours on a temporary
 * layer and passes each of those instead. DrawStrassPerShape splits a curve into sections at sharp
 * turns and steps along them at a fixed spacing, placing a circle wherever CheckCollision finds
 * room. All placed centres of a run go into nodeList, so circles from different shapes and lines
 * also keep apart. Cancel sets a flag that the loops read after each DoEvents call, and progress
 * goes out through three events.
 */
using Corel.Interop.CorelDRAW;
using Corel.Interop.VGCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using xClass;

namespace Dalralor
{
    public class X7Class : XClass, ICorelDraw
    {
        #region DECLARE
        /// <summary>
        /// cancel is set by Cancel and read after every DoEvents call, so a run stops at its next
        /// check. newProgress is passed to each progress event. It turns false after the first fill
        /// line of a shape and true again once that shape's lines are done.
        /// </summary>
        bool cancel = false; bool newProgress = true;
        /// <summary>
        /// Status text sent with every progress event; SetStrassSteine sets it per object and phase
        /// (contour or fill).
        /// </summary>
        string vorgang = "";
        /// <summary>
        /// Centres of all circles placed in the current run, stored as "x_y" strings.
        /// CheckCollision splits them back on '_', which a double's ToString never contains. Both
        /// steps use the current culture, so the round trip matches. SetStrassSteine replaces the
        /// list at the start of each run.
        /// </summary>
        System.Collections.ArrayList nodeList = new System.Collections.ArrayList();
        /// <summary>
        /// Shapes found by FoundShapes; SetStrassSteine iterates them and AppOptimation reselects
        /// the first one.
        /// </summary>
        System.Collections.ArrayList aktiveShapes = new System.Collections.ArrayList();
        /// <summary>
        /// The single application object all document access goes through, created in the
        /// constructor.
        /// </summary>
        Corel.Interop.CorelDRAW.Application app;
        /// <summary>
        /// Layer the fill circles are drawn on: a new layer, or the contour layer when both share
        /// one.
        /// </summary>
        Corel.Interop.VGCore.Layer strassFillLayer;
        /// <summary>
        /// Temporary "FillLayerTemp" layer holding helper lines and contours. DrawStrassPerShape
        /// also draws its extra helper segments here. It is deleted and recreated after each shape,
        /// so every shape starts with an empty helper layer.
        /// </summary>
        Corel.Interop.VGCore.Layer fillLayer;
        /// <summary>
        /// Layer that was active when the shapes were collected; AppOptimation reactivates it when
        /// closing the undo group.
        /// </summary>
        Corel.Interop.VGCore.Layer aktiveLayer;
        /// <summary>
        /// Shape whose interior CheckCollision tests fill points against. It is set per shape, and
        /// for text it is the temporary curve copy.
        /// </summary>
        Corel.Interop.VGCore.Shape aktiveShapeObject;
        System.Collections.ArrayList fillShapes = new System.Collections.ArrayList();
        /// <summary>
        /// Step totals reported through the two text events; anzSteineGlob counts circles across
        /// all shapes of one run and travels with every progress event.
        /// </summary>
        int globalAnzahlSteps = 0;
        int aktualGlobalStep = 0;
        int anzSteineGlob = 0;
        #endregion

        #region EVENTS
        public event ProgressIOEventHandler setProgress;

        public event TextIOEventHandler globAnzahlStepsChange;

        public event TextIOEventHandler globAktualStepChange;
        #endregion

        /// <summary>
        /// Starts a new application object and switches it to millimetres, so every diameter,
        /// spacing and position below is in mm.
        /// </summary>
        public X7Class()
        {
            app = new Corel.Interop.CorelDRAW.Application();
            app.Unit = cdrUnit.cdrMillimeter;
        }

        /// <summary>
        /// Walks every subpath of aktiveShape and draws circles on newLayer, returning how many it
        /// drew, including those from its own recursive calls. With kontur true it follows the
        /// outline only. With kontur false it also handles two closed cases. A closed subpath
        /// smaller than the stone gets one circle in the middle. A very thin four-node subpath is
        /// replaced by helper lines on fillLayer, which are walked recursively. fillAngelTemp, j
        /// and fillPattern only shift the start of open fill lines. doubleCut groups each circle
        /// with a copy of itself.
        /// </summary>
        private int DrawStrassPerShape(Corel.Interop.VGCore.Shape aktiveShape, Corel.Interop.VGCore.Layer newLayer, double durchmesserMM, double abstandEingabe, double grenzWinkel, int gesamtShapes, bool newStep, bool check1, bool kontur, decimal fillAngelTemp, int j, int fillPattern, bool doubleCut)
        {
            int anzSteine = 0;
            double dist1 = 0;
            double dist2 = 0;
            double nextDist = 0;
            int anzahlSteineAbschnitt = 0;
            double x = 0;
            double y = 0;
            double dx = 0;
            double dy = 0;
            double remainingDist = 0;

            //Für Fillpattern
            double xShift = 0; //Shift für den x-Wert
            double kLinie = 0;//Nur wie die Steigung einer Geraden verwendet
            Boolean erstesElement = true;

            bool newAbschnitt = true;
            double previousAngle = 0;
            double aktuellAngle = 0;
            Abschnitt abschnitt;
            Corel.Interop.VGCore.Segment Sektor;
            System.Collections.ArrayList abschnittList = new System.Collections.ArrayList();
            System.Collections.ArrayList abschnittCloneList = new System.Collections.ArrayList();
            System.Collections.SortedList sortedList = new System.Collections.SortedList();
            Corel.Interop.VGCore.Shape newShape;
            Corel.Interop.CorelDRAW.ShapeRange arrange = new Corel.Interop.CorelDRAW.ShapeRange();
            Corel.Interop.VGCore.Shape strass;
            Corel.Interop.VGCore.Node nodeLinks;
            Corel.Interop.VGCore.Node nodeRechts;
            Corel.Interop.VGCore.Node nodeUnten;
            Corel.Interop.VGCore.Node nodeOben;
            // Estimated stone count for the whole curve, used only as the progress denominator;
            // e.g. length 100 mm at 4 mm spacing gives 25, and 10 placed stones report 40 percent.
            int anzahlSteine = Convert.ToInt32(Math.Floor(aktiveShape.DisplayCurve.Length / abstandEingabe));
            // The shift factor is the angle divided by 100; an angle of 45 gives 0.45, which is
            // later multiplied by the spacing.
            if (fillAngelTemp != 0)
                xShift = (double)(fillAngelTemp / 100);
            foreach (Corel.Interop.CorelDRAW.SubPath subPath in aktiveShape.DisplayCurve.SubPaths)
            { 

                // Clamped to 1 so the progress percentage never divides by zero for curves shorter
                // than one spacing.
                if (anzahlSteine < 1)
                    anzahlSteine = 1;
                OnSetProgress(Convert.ToInt32(Math.Floor((double)anzSteine * 100 / anzahlSteine)), gesamtShapes, newStep, newProgress, vorgang, anzSteineGlob);
                newStep = false;
                // Lets the window process clicks so that Cancel can set the flag read on the next
                // line.
                System.Windows.Forms.Application.DoEvents();
                if (cancel) break;
                #region IF GESCHLOSSENE FORM KLEINER ALS STRASS -> STRASS IN DIE MITTE
                //Prüft ob das Objekt kleiner als der Strass ist und zeichnet diesen in die Mitte des Objekts
                if (!kontur&subPath.Closed && subPath.SizeHeight < durchmesserMM + 2 * abstandEingabe && subPath.SizeWidth < durchmesserMM + 2 * abstandEingabe)
                {
                    // The arithmetic treats PositionX/PositionY as the top-left corner with y
                    // growing upward. y holds the horizontal centre and x the vertical one, and
                    // they are passed on in that order. For example, with diameter 3 and spacing
                    // 2, both sides must be under 7 mm. This branch does not end the iteration, so
                    // the outline walk below still runs, and its points are checked against this
                    // circle.
                    y = subPath.PositionX + subPath.SizeWidth / 2;
                    x = subPath.PositionY - subPath.SizeHeight / 2;
                    //Überprüft ob der Punkt bereits belegt ist, sonst wird ein Kreis gezeichnet und alle Details für die Bearbeitung des Steins zurückgegeben
                    if (!CheckCollision(y, x, durchmesserMM, !kontur, subPath) && subPath.IsPointInside(y, x))
                    {
                        strass = newLayer.CreateEllipse2(y, x, durchmesserMM / 2, durchmesserMM / 2, 90, 90);
                        // The duplicate lies at offset 0,0, so each stone becomes two stacked
                        // outlines grouped together; RemoveAll first keeps any earlier pair out of
                        // the new group.
                        if (doubleCut)
                        {
                            arrange.RemoveAll();
                            arrange.Add(strass);
                            arrange.Add(strass.Duplicate(0, 0));
                            arrange.Group();
                        }
                        // Recorded so later candidates from any shape of this run keep their
                        // distance from this circle.
                        nodeList.Add(y.ToString() + "_" + x.ToString());
                        anzSteine++;
                        anzSteineGlob++;
                        OnSetProgress(Convert.ToInt32(Math.Floor((double)anzSteine * 100 / anzahlSteine)), gesamtShapes, newStep, newProgress, vorgang, anzSteineGlob);
                    }
                }
                #endregion
                #region IF GESCHLOSSENE FORM ZEICHNE AN KANTEN SCHUBLEISTE -> über Winkel
                //Prüft ob das Objekt geschlossen ist, ob der Flächeninhalt kleiner ist als der Umfang und ob er genau 4 Nodes hat
                if (!kontur&subPath.Closed && subPath.Area < subPath.Length / 20 && subPath.Nodes.Count == 4)
                {
                    //Variablen Deklarieren
                    bool isParallel = false;
                    bool isParallelRechts = false;
                    bool isParallelLinks = false;
                    double pointRechtsX = 0;
                    double pointRechtsY = 0;
                    double pointLinksX = 0;
                    double pointLinksY = 0;
                    //Bedingungen Prüfen 
                    if (Math.Round(Math.Abs(subPath.Segments[1].EndingControlPointAngle), 2) == Math.Round(180 - Math.Abs(subPath.Segments[3].EndingControlPointAngle), 2))
                    {
                        isParallelRechts = true;
                        isParallel = true;
                    }
                    if (Math.Round(Math.Abs(subPath.Segments[2].EndingControlPointAngle), 2) == Math.Round(180 - Math.Abs(subPath.Segments[4].EndingControlPointAngle), 2))
                    {
                        isParallelLinks = true;
                        isParallel = true;
                    }
                    // When both pairs match, only the pair whose side is longer keeps its flag;
                    // equal lengths clear isParallel, so no midline is drawn for a shape with
                    // equal sides.
                    if (isParallelRechts && isParallelLinks)
                    {
                        if (subPath.Segments[1].Length < subPath.Segments[2].Length)
                            isParallelRechts = false;
                        if (subPath.Segments[2].Length < subPath.Segments[1].Length)
                            isParallelLinks = false;
                        if (subPath.Segments[2].Length == subPath.Segments[1].Length) //Wenn die Seiten gleich lang sind müssen keine Parameter geändert werden
                            isParallel = false; //Links und rechts parallel
                    }

                    if (isParallel) //Wenn die Objekt seiten die gleiche Steigung haben wird ein Shape gezeichnet -> dieses füllt wieder das Objekt
                    {
                        // Joins the midpoints of the other two sides, so the line runs along the
                        // middle of the long parallel sides; it is then walked like any open
                        // curve.
                        if (isParallelRechts && !isParallelLinks)
                        {
                            pointLinksX = (subPath.Segments[2].StartNode.PositionX + subPath.Segments[2].EndNode.PositionX) / 2;
                            pointLinksY = (subPath.Segments[2].StartNode.PositionY + subPath.Segments[2].EndNode.PositionY) / 2;
                            pointRechtsX = (subPath.Segments[4].StartNode.PositionX + subPath.Segments[4].EndNode.PositionX) / 2;
                            pointRechtsY = (subPath.Segments[4].StartNode.PositionY + subPath.Segments[4].EndNode.PositionY) / 2;
                        }
                        if (!isParallelRechts && isParallelLinks)
                        {
                            pointLinksX = (subPath.Segments[1].StartNode.PositionX + subPath.Segments[1].EndNode.PositionX) / 2;
                            pointLinksY = (subPath.Segments[1].StartNode.PositionY + subPath.Segments[1].EndNode.PositionY) / 2;
                            pointRechtsX = (subPath.Segments[3].StartNode.PositionX + subPath.Segments[3].EndNode.PositionX) / 2;
                            pointRechtsY = (subPath.Segments[3].StartNode.PositionY + subPath.Segments[3].EndNode.PositionY) / 2;
                        }

                        newShape = fillLayer.CreateLineSegment(pointLinksX, pointLinksY, pointRechtsX, pointRechtsY);
                        anzSteine += DrawStrassPerShape(newShape, newLayer, durchmesserMM, abstandEingabe, grenzWinkel, gesamtShapes, newStep, check1, kontur, fillAngelTemp, j, fillPattern, doubleCut);
                    }
                    //Gut geschlossene Figur (Rechteck)
                    nodeLinks = subPath.Nodes.First;
                    nodeRechts = subPath.Nodes.First;
                    nodeOben = subPath.Nodes.First;
                    nodeUnten = subPath.Nodes.First;
                    foreach (Corel.Interop.CorelDRAW.Node node in subPath.Nodes)//Suche Extrem-Punkte
                    {
                        if (node.PositionX < nodeLinks.PositionX)
                            nodeLinks = node;
                        if (node.PositionX > nodeOben.PositionX)
                            nodeOben = node;
                        if (node.PositionY < nodeUnten.PositionY)
                            nodeUnten = node;
                        if (node.PositionY > nodeRechts.PositionY)
                            nodeRechts = node;

                    }
                    //Wenn kein Winkel zugelassen ist, werden temporäre Linien erstellt, die die Breite und die Höhe des Objekts wiedergeben -> diese wird anschließend an das 
                    //Sortieren der Abschnitte (Siehe IF-Schleife Kontur) übergeben -> zur Errechnung der Strassstein-Positionen 
                    if (subPath.SizeWidth > subPath.SizeHeight)
                    {
                        newShape = fillLayer.CreateLineSegment(nodeLinks.PositionX, nodeLinks.PositionY, nodeOben.PositionX, nodeOben.PositionY); //Berechnung auf dem Kleinbesten Objekt
                    }
                    else
                    {
                        newShape = fillLayer.CreateLineSegment(nodeUnten.PositionX, nodeUnten.PositionY, nodeRechts.PositionX, nodeRechts.PositionY);
                    }
                    anzSteine += DrawStrassPerShape(newShape, newLayer, durchmesserMM, abstandEingabe, grenzWinkel, gesamtShapes, newStep, check1, kontur, fillAngelTemp, j, fillPattern, doubleCut);
                }
                else //Kontur
                {
                    Corel.Interop.VGCore.Curve polyCurve = subPath.GetPolyline(10); //Zeichne Polylinie mit ein Auflösung von 10 -> für die Berechnung der Abschnitte und Steinpositionen

                    // Section state is rebuilt for each subpath, so sections never span two
                    // subpaths.
                    abschnittList = new System.Collections.ArrayList();
                    abschnitt = new Abschnitt();
                    abschnittList.Add(abschnitt);
                    newAbschnitt = true;
                    previousAngle = 0;
                    foreach (Corel.Interop.CorelDRAW.Segment nodeSegment in polyCurve.Segments) // Prüft alle Nodes und deren Winkel und sortiert nach den Abschnitten (Kurve/Gerade)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (cancel)
                            return 0;

                        // The turn at a segment is the change of its ending angle from the
                        // previous one. With a limit of 30 and angles 0, 10, 20, 90, the turns are
                        // 10, 10 and 70. The first three segments then share a section and the
                        // fourth starts a new one. The first segment always joins the first
                        // section regardless of its turn.
                        aktuellAngle = nodeSegment.EndingControlPointAngle - previousAngle;
                        previousAngle = nodeSegment.EndingControlPointAngle;
                        if (newAbschnitt) //Erster Node
                        {
                            abschnitt.AddSegment(nodeSegment.Index, nodeSegment.Length);
                            newAbschnitt = false;
                        }
                        else
                        {

                            if (Math.Abs(aktuellAngle) < grenzWinkel) //Aktueller Winkel zwischen Grenzwinkel
                            {
                                abschnitt.AddSegment(nodeSegment.Index, nodeSegment.Length);
                            }
                            else //Aktueller Winkel größer als Grenzwinkel
                            {
                                abschnitt = new Abschnitt();
                                abschnittList.Add(abschnitt);
                                abschnitt.AddSegment(nodeSegment.Index, nodeSegment.Length);
                            }

                        }

                    }
                    //Sortieren der Abschnitte und Punkte für die Geraden/Kurven
                    foreach (Abschnitt abschnittTemp in abschnittList)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (cancel)
                            return 0;
                        erstesElement = true;
                        // A section shorter than one spacing gives 0 here and keeps the entered
                        // spacing. An anzahlSteineAbschnitt of exactly 1 divides by zero below,
                        // and that infinite candidate loses the comparison.
                        anzahlSteineAbschnitt = (int)Math.Floor(abschnittTemp.length / abstandEingabe);
                        // Without even distribution the entered spacing is used. With check1 the
                        // section length is divided into n or n−1 gaps, whichever is closer to the
                        // entered spacing. For length 10 and spacing 3, n = 3, which gives 5 or
                        // 3.33. 3.33 is closer and is used. The progress estimate is then
                        // recomputed with the new spacing.
                        dist1 = abstandEingabe;
                        if (anzahlSteineAbschnitt * abstandEingabe < abschnittTemp.length && check1 && anzahlSteineAbschnitt > 0) //Wenn Checkbox "Gleichmäßige Verteilung" -> Experimentell
                        {
                            dist2 = (abschnittTemp.length) / (anzahlSteineAbschnitt - 1); //Größere Länge 
                            dist1 = (abschnittTemp.length) / (anzahlSteineAbschnitt); //Kleinere Länge
                            if (Math.Abs(abstandEingabe - dist2) < Math.Abs(abstandEingabe - dist1))
                            {
                                dist1 = dist2;
                            }
                            else
                            {
                                dist1 = dist1;
                            }
                            anzahlSteine = Convert.ToInt32(Math.Floor(aktiveShape.DisplayCurve.Length / dist1));
                        }
                        // A zero or negative spacing would never advance along the segment, so
                        // such sections are skipped.
                        if (dist1 <= 0)
                            continue;
                        foreach (int intSegments in abschnittTemp.segmentIDs)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            if (cancel)
                                return 0;
                            Sektor = polyCurve.Segments[intSegments];
                            // dx and dy form the unit direction of this polyline segment; stepping
                            // nextDist along it moves exactly nextDist mm.
                            remainingDist = Sektor.Length;
                            x = Sektor.StartNode.PositionX;
                            y = Sektor.StartNode.PositionY;
                            dy = (Sektor.EndNode.PositionY - Sektor.StartNode.PositionY) / Sektor.Length;
                            dx = (Sektor.EndNode.PositionX - Sektor.StartNode.PositionX) / Sektor.Length;
                            // Pattern 2 lines are horizontal and open. Every second line starts
                            // shifted right by spacing × shift factor, for example 5 × 0.45 = 2.25
                            // mm. The sign of the angle decides whether even or odd line numbers
                            // are shifted.
                            if (!kontur && !subPath.Closed && !(xShift == 0) && fillPattern == 2) //Fillpattern -> Schraffur
                            {
                                if ((fillAngelTemp < 0 && j % 2 == 0) || (fillAngelTemp > 0 && j % 2 == 1)) //Jede zweite Linie wird verschoben
                                { 
                                    x += dist1 * xShift;
                                }
                            }
                            // Pattern 3 shifts line j by spacing × factor × j. A positive shift
                            // that reaches spacing − diameter has spacing × j taken off. Example:
                            // spacing 5, factor 0.3, diameter 2, j = 2 gives 3.0 ≥ 3, so the shift
                            // becomes 3 − 10 = −7.
                            if (!kontur && !subPath.Closed && !(xShift == 0) && fillPattern == 3) //Fillpattern -> Kreuzschraffur
                            {
                                if (fillAngelTemp != 0)//Bei Winkel 0Grad findet keine Anpassung statt
                                {
                                    kLinie = (dist1 * xShift) * j; //Blatte Steigungslinie um soviele Stellen nach rechts nach so vielen Linien
                                    if (kLinie > 0) //Wenn Steigungsgerade > 0 -> Messe auch diese mit der OBJEKT-Size
                                    {
                                        if (Math.Abs(kLinie) >= dist1 - durchmesserMM) //Wenn der Strassstein den Rand übersteigt 
                                        {
                                            kLinie -= dist1 * j; //Ziehe die jetzige Linie um die x("Anzahl der vergangenen Linien" * dist1) ab 
                                        }
                                    }
                                    x += kLinie;
                                }
                            }
                            // The first stone of a section sits on its start node, moved to the
                            // shifted x, where it is also checked and recorded.
                            if (erstesElement)
                            {
                                if (!CheckCollision(x, Sektor.StartNode.PositionY, durchmesserMM, !kontur, subPath))
                                {
                                    strass = newLayer.CreateEllipse2(x, Sektor.StartNode.PositionY, durchmesserMM / 2, durchmesserMM / 2, 90, 90);
                                    if (doubleCut)
                                    {
                                        arrange.RemoveAll();
                                        arrange.Add(strass);
                                        arrange.Add(strass.Duplicate(0, 0));
                                        arrange.Group();
                                    }
                                    anzSteine++;
                                    anzSteineGlob++;
                                    OnSetProgress(Convert.ToInt32(Math.Floor((double)anzSteine * 100 / anzahlSteine)), gesamtShapes, newStep, newProgress, vorgang, anzSteineGlob);
                                    nodeList.Add(x.ToString() + "_" + Sektor.StartNode.PositionY.ToString());
                                }


                                // After the first stone the next one is a full spacing away,
                                // measured from the segment start.
                                nextDist = dist1;
                                remainingDist = Sektor.Length;
                                erstesElement = false;

                            }
                            // Stones are placed strictly before the segment end. The part of a
                            // step that did not fit carries into the next segment through
                            // nextDist.
                            while (remainingDist > nextDist)
                            {
                                System.Windows.Forms.Application.DoEvents();
                                if (cancel)
                                    return 0;
                                x = nextDist * dx + x;
                                y = nextDist * dy + y;
                                // Snaps a point that lands within 0.0001 mm of the end node onto
                                // it, so rounding drift does not leave a stone a hair off the
                                // node.
                                if (Math.Abs(x - Sektor.EndNode.PositionX) < 0.0001 && Math.Abs(y - Sektor.EndNode.PositionY) < 0.0001)//Gegen Fehler 
                                {
                                    x = Sektor.EndNode.PositionX;
                                    y = Sektor.EndNode.PositionY;
                                }

                                if (!CheckCollision(x, y, durchmesserMM, !kontur, subPath))
                                {
                                    strass = newLayer.CreateEllipse2(x, y, durchmesserMM / 2, durchmesserMM / 2, 90, 90);
                                    if (doubleCut)
                                    {
                                        arrange.RemoveAll();
                                        arrange.Add(strass);
                                        arrange.Add(strass.Duplicate(0, 0));
                                        arrange.Group();
                                    }
                                    anzSteine++;
                                    anzSteineGlob++;
                                    OnSetProgress(Convert.ToInt32(Math.Floor((double)anzSteine * 100 / anzahlSteine)), gesamtShapes, newStep, newProgress, vorgang, anzSteineGlob);
                                    nodeList.Add(x.ToString() + "_" + y.ToString());

                                }

                                nextDist = dist1;
                                // Distance left to the segment end after this step, measured from
                                // the current point.
                                remainingDist = Math.Sqrt(Math.Pow(x - Sektor.EndNode.PositionX, 2) + Math.Pow(y - Sektor.EndNode.PositionY, 2));

                            }
                            // Carries the unused part of the step into the next segment. With
                            // spacing 3 and a 7 mm segment, stones land at 3 and 6, leaving 1. The
                            // next segment's first step is then 2, keeping 3 mm along the path. A
                            // segment shorter than nextDist is skipped over and only reduces
                            // nextDist.
                            nextDist -= remainingDist;
                        }
                    }
                    // Open curves get an extra stone at the final end node, because the stepping
                    // loop stops before segment ends; the bounding box from centre ± radius gives
                    // a circle of the set diameter there.
                    if (!polyCurve.Closed)
                    {
                        if (!CheckCollision(polyCurve.Segments.Last.EndNode.PositionX, polyCurve.Segments.Last.EndNode.PositionY, durchmesserMM, !kontur, subPath))
                        {
                            strass = newLayer.CreateEllipse(polyCurve.Segments.Last.EndNode.PositionX + durchmesserMM / 2, polyCurve.Segments.Last.EndNode.PositionY + durchmesserMM / 2, polyCurve.Segments.Last.EndNode.PositionX - durchmesserMM / 2, polyCurve.Segments.Last.EndNode.PositionY - durchmesserMM / 2, 0, 0);
                            if (doubleCut)
                            {
                                arrange.RemoveAll();
                                arrange.Add(strass);
                                arrange.Add(strass.Duplicate(0, 0));
                                arrange.Group();
                            }
                            anzSteine++;
                            anzSteineGlob++;
                            OnSetProgress(Convert.ToInt32(Math.Floor((double)anzSteine * 100 / anzahlSteine)), gesamtShapes, newStep, newProgress, vorgang, anzSteineGlob);
                            nodeList.Add(polyCurve.Segments.Last.EndNode.PositionX.ToString() + "_" + polyCurve.Segments.Last.EndNode.PositionY.ToString());
                        }
                    }
                }
                #endregion
            }
            // Includes stones from recursive helper-line walks as well as this curve's own.
            return anzSteine;
        }

        /// <summary>
        /// Returns true when the point is blocked. A point is free only if its distance to every
        /// recorded centre exceeds the diameter plus 0.01 mm. With diameter 3, a centre 3.005 away
        /// gives 2.995 ≤ 3 and is blocked, while 3.02 away gives 3.01 and is free. With
        /// checkInside, a free point must also lie inside aktiveShapeObject. Points on the outline
        /// or outside count as blocked. Contour calls pass checkInside false and fill calls true.
        /// </summary>
        private bool CheckCollision(double x, double y, double durchmesser, bool checkInside, Corel.Interop.CorelDRAW.SubPath sp)
        {
            bool isShape = false;
            string[] strTemp;
            double pointX;
            double pointY;
            double length;
            foreach (object strTemp2 in nodeList)
            {
                strTemp = strTemp2.ToString().Split('_');
                pointX = Convert.ToDouble(strTemp[0]);
                pointY = Convert.ToDouble(strTemp[1]);
                length = Math.Sqrt(Math.Pow((x - pointX), 2) + Math.Pow((y - pointY), 2)) - 0.01;
                if (length <= durchmesser)
                    isShape = true;
            }
            // The inside test only runs when no overlap was found, and its result replaces
            // isShape.
            if (!isShape & checkInside)
            {

                if (aktiveShapeObject.IsOnShape(x, y, -1) == cdrPositionOfPointOverShape.cdrInsideShape)
                    isShape = false;
                else isShape = true;
            }
            return isShape;

        }

        /// <summary>
        /// Returns the row pitch that splits height into a whole number of rows, closest to the
        /// diameter plus the spacing. It returns that pitch itself when the rows fit exactly or when
        /// the height is smaller than one pitch, so that no row fits.
        /// </summary>
        private double CalculateDistance(double height, double durchmesserMM2, double abstandEingabe2)
        {
            double dist2, dist1;
            // Example: height 20, diameter 3, spacing 2 give pitch 5 and 4 rows that fit exactly,
            // so 5 is returned. Height 22 yields 22/3 ≈ 7.33 or 22/4 = 5.5, and 5.5 is nearer to
            // 5.
            int anzahlSteine = (int)Math.Floor(height / (abstandEingabe2 + durchmesserMM2));
            double dist = abstandEingabe2 + durchmesserMM2;
            if (anzahlSteine * (abstandEingabe2 + durchmesserMM2) < height && anzahlSteine > 0)
            {
                dist2 = (height) / (anzahlSteine - 1); //Größere Länge 
                dist1 = (height) / (anzahlSteine); //Kleinere Länge
                if (Math.Abs(abstandEingabe2 + durchmesserMM2 - dist2) < Math.Abs(abstandEingabe2 + durchmesserMM2 - dist1))
                {
                    dist = dist2;
                }
                else
                {
                    dist = dist1;
                }
            }
            return dist;
        }

        #region DELEGATES
        /// <summary>
        /// Raises the event only when a handler is attached, sending the current total as text.
        /// </summary>
        protected virtual void OnglobAnzahlStepsChange()
        {
            if (globAnzahlStepsChange != null)
                globAnzahlStepsChange(this, new TextIOEventArgs(globalAnzahlSteps.ToString()));
        }

        /// <summary>
        /// Same as above for the current step counter.
        /// </summary>
        protected virtual void OnGlobAktualStepChange()
        {
            if (globAktualStepChange != null)
                globAktualStepChange(this, new TextIOEventArgs(aktualGlobalStep.ToString()));
        }

        /// <summary>
        /// Passes the values through unchanged; each call sends the percentage and step count as
        /// computed by the caller.
        /// </summary>
        protected virtual void OnSetProgress(int p, int step, bool newStep, bool newProgress, string vorgang, int anzSteine)
        {
            if (setProgress != null)
                setProgress(this, new ProgressIOEventArgs(p, step, newStep, newProgress, vorgang, anzSteine));
        }
        #endregion
        #region CORELDRAW FUNCTIONS
        /// <summary>
        /// Refills aktiveShapes from the active page. Mode 3 takes selected simple shapes on the
        /// active layer. Mode 2 takes all simple shapes on the active layer, and mode 1 takes those
        /// on every layer of the page. Any other mode leaves the list empty. An exception ends
        /// collection quietly. The count gathered so far is returned, and aktiveLayer keeps its
        /// earlier value.
        /// </summary>
        int ICorelDraw.FoundShapes(int mode)
        {
            aktiveShapes.Clear();
            try
            {
                if (mode == 3) //Nur die Aktiven Objekte
                {
                    foreach (Corel.Interop.CorelDRAW.Shape temp in app.ActiveDocument.ActivePage.ActiveLayer.Shapes)
                    {
                        if (temp.Selected & temp.IsSimpleShape)
                        {
                            aktiveShapes.Add(temp);
                        }
                    }
                }
                if (mode == 2) //Sonst nur aktuelle Layer
                {
                    foreach (Corel.Interop.CorelDRAW.Shape temp in app.ActiveDocument.ActivePage.ActiveLayer.Shapes)
                    {
                        if (temp.IsSimpleShape)
                            aktiveShapes.Add(temp);
                    }
                }
                if (mode == 1) //Alle Layer der aktuellen Seite
                {

                    foreach (Corel.Interop.CorelDRAW.Layer layer in app.ActiveDocument.ActivePage.AllLayers)
                    {
                        foreach (Corel.Interop.CorelDRAW.Shape temp in layer.Shapes)
                        {
                            if (temp.IsSimpleShape)
                                aktiveShapes.Add(temp);
                        }
                    }
                }
                // Stored so AppOptimation can return to this layer after new layers have been
                // created and activated.
                aktiveLayer = app.ActiveLayer;
            }
            catch (Exception ex)
            {
            }
            return aktiveShapes.Count;
        }

        /// <summary>
        /// Mode 0 must come before SetStrassSteine and the other mode after it. All edits in
        /// between form one undo step, and screen updates stay paused meanwhile.
        /// </summary>
        void ICorelDraw.AppOptimation(int mode)
        {
            if (mode == 0)
            {
                app.Refresh();
                app.Optimization = true;
                app.ActiveDocument.BeginCommandGroup("Dalralor"); //Rückgaengig Makierung
            }
            else
            {
                try
                {
                    // Reactivates the original layer and reselects the first collected shape; with
                    // an empty list the index throws and the step is skipped, while the undo group
                    // is still closed.
                    aktiveLayer.Activate();
                    Corel.Interop.CorelDRAW.Shape temp = (Corel.Interop.CorelDRAW.Shape)aktiveShapes[0];
                    temp.Selected = true;
                }
                catch (Exception ex)
                {
                }
                app.ActiveDocument.EndCommandGroup(); //Rückgaengig Makierung
                app.Optimization = false;
                app.Refresh();
            }
        }

        /// <summary>
        /// Main run. The first diameter, spacing and angle set is used for outlines and the second
        /// diameter and spacing for fills. check2 turns the fill on and check3 limits it to shapes
        /// with a fill. check4 puts fill stones on their own layer even when outlines are drawn.
        /// check1 evens out spacing and check5 doubles each stone. Stones from every shape share
        /// one collision list, so neighbouring shapes block each other's stones.
        /// </summary>
        void ICorelDraw.SetStrassSteine(double durchmesserMM, double abstandEingabe, double grenzWinkel, double durchmesserMM2, double abstandEingabe2, double grenzWinkel2, bool check1, bool check2, bool check3, bool check4, bool check5, int fillPattern, decimal fillAngle, bool konturStrass)
        {
            int anzSteineAll = 0;
            cancel = false;
            globalAnzahlSteps = 0; aktualGlobalStep = 0; anzSteineGlob = 0;
            bool error = false;
            decimal fillAngelAll = 0;
            Corel.Interop.VGCore.Effect tmpEffect;
            Corel.Interop.VGCore.ShapeRange fillShape;
            Corel.Interop.CorelDRAW.ShapeRange arrange2 = new Corel.Interop.CorelDRAW.ShapeRange();
            // A new list per run, so collisions are only checked against stones of this run.
            nodeList = new ArrayList();

            Corel.Interop.VGCore.Shape lineGroup;
            Corel.Interop.VGCore.Shape tempShape;
            bool x1 = false;
            bool isFill = false;
            Corel.Interop.VGCore.Layer TextTempLayer = null;

            //Neue Ebene für die Kontur anelegen, alte ebene speichern!!
            int aktivePage = app.ActiveDocument.ActivePage.Index;
            Corel.Interop.VGCore.Layer strassLayer = null;
            string layerName = "Strasskontur";
            bool isLayerError = false;
            int i = 1;
            if (konturStrass)
            {
                // Looking up a name that is not in use makes this line throw, which ends the loop.
                // With "Strasskontur" and "Strasskontur_2" present, the new layer is
                // "Strasskontur_3".
                while (!isLayerError)
                {
                    try
                    {
                        app.ActiveDocument.ActivePage.Layers.Find(layerName).ToString();
                        i += 1;
                        layerName = "Strasskontur" + "_" + i.ToString();
                    }
                    catch (Exception ex)
                    {
                        isLayerError = true;
                    }
                }
                try
                {
                    strassLayer = app.ActiveDocument.ActivePage.CreateLayer(layerName);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Es konnte keine Konturebene angelegt werden! \n\n Sollte bereits eine Ebene \"Strasskontur\" existieren, muss diese Ebene umbenannt oder gelöscht werden!", "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                strassLayer.Editable = true;
            }
            int anzahlFillShapes = 0;
            fillShapes.Clear();
            int j = 0; int k = 0;
            //Set Steine
            if (check2)
            {
                //Steine Fuellung
                foreach (Corel.Interop.CorelDRAW.Shape aktiveShape in aktiveShapes)
                {
                    if (aktiveShape.Type == cdrShapeType.cdrTextShape)
                    {
                        if (check3 & (!(aktiveShape.Fill.Type == cdrFillType.cdrNoFill)) | !check3)
                        {
                            globalAnzahlSteps += 1;
                        }
                    }
                    else
                    {
                        if (aktiveShape.DisplayCurve.Closed)
                        {
                            if (check3 & (!(aktiveShape.Fill.Type == cdrFillType.cdrNoFill)) | !check3)
                            {
                                globalAnzahlSteps += 1;
                            }
                        }
                    }
                }
            }
            globalAnzahlSteps += aktiveShapes.Count;
            OnglobAnzahlStepsChange();
            //Wenn beide Checkbox markiert sind oder keine Kontur -> Neue Ebene starten
            if (check2 && (check4 || !konturStrass))
            {
                isLayerError = false;
                layerName = "Strassfüllung";
                i = 1;
                while (!isLayerError)
                {
                    try
                    {
                        app.ActiveDocument.ActivePage.Layers.Find(layerName).ToString();
                        i += 1;
                        layerName = "Strassfüllung" + "_" + i.ToString();
                    }
                    catch (Exception ex)
                    {
                        isLayerError = true;
                    }
                }
                try
                {
                    strassFillLayer = app.ActiveDocument.ActivePage.CreateLayer(layerName); //Neue Ebene für die Strass-Steine
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Es konnte keine Füllungsebene angelegt werden! \n\n Sollte bereits eine Ebene \"Strasskontur\" existieren, muss diese Ebene umbenannt oder gelöscht werden!", "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                strassFillLayer.Editable = true;
            }
            else strassFillLayer = strassLayer;
            // Removes helper layers left from an earlier run; a missing layer throws and is
            // ignored.
            try
            {
                app.ActiveDocument.ActivePage.Layers["FillLayerTemp"].Delete();
                app.ActiveDocument.ActivePage.Layers["TextTempLayer"].Delete();
            }
            catch (Exception) { }
            if (check2)
                fillLayer = app.ActiveDocument.ActivePage.CreateLayer("FillLayerTemp");

            foreach (Corel.Interop.CorelDRAW.Shape aktiveShape in aktiveShapes)
            {
                // Set before any drawing so CheckCollision tests fill points against this shape.
                aktiveShapeObject = aktiveShape;
                System.Windows.Forms.Application.DoEvents();
                if (cancel)
                    break;
                k += 1;
                aktualGlobalStep += 1;
                OnGlobAktualStepChange();
                if (aktiveShape.Fill.Type != cdrFillType.cdrNoFill)
                    isFill = true;
                if (aktiveShape.Type == cdrShapeType.cdrTextShape)
                {
                    // Text goes through the clipboard into a temporary layer and is converted to
                    // curves, so outlines and fills work on the glyph shapes. The clipboard
                    // contents are replaced in the process.
                    aktiveShape.Copy();
                    TextTempLayer = app.ActiveDocument.ActivePage.CreateLayer("TextTempLayer");
                    TextTempLayer.Paste();
                    TextTempLayer.Shapes.First.ConvertToCurves();
                    tempShape = TextTempLayer.Shapes.First;
                    aktiveShapeObject = tempShape;
                    x1 = true;
                }
                else
                {
                    tempShape = aktiveShape;
                }

                if (konturStrass)
                {
                    vorgang = "Aktueller Vorgang: Objekt " + k.ToString() + " -> Kontur erstellen...";
                    // Outline pass: kontur true skips the inside test and the small or thin
                    // special cases, and zero angle, line and pattern values mean no shifting.
                    anzSteineAll += DrawStrassPerShape(tempShape, strassLayer, durchmesserMM, abstandEingabe, grenzWinkel, 1, true, check1, true, 0, 0, 0, check5);
                }
                if (check2)
                {


                    if (tempShape.DisplayCurve.Closed)
                    {
                        if (check3 & isFill | !check3)
                        {
                            aktualGlobalStep += 1;
                            OnGlobAktualStepChange();
                            #region Fillpattern0
                            if (fillPattern == 0)
                            {
                                // Pattern 0 builds inner contours spaced diameter plus half the
                                // spacing apart, e.g. 3 + 2/2 = 4 mm. Separate and UngroupAll turn
                                // them into independent curves. If that fails, the shape gets no
                                // fill and the final message reports it.
                                tmpEffect = ((Corel.Interop.VGCore.IVGShape)tempShape).CreateContour(cdrContourDirection.cdrContourInside, durchmesserMM2 + abstandEingabe2 / 2, 500, cdrFountainFillBlendType.cdrDirectFountainFillBlend, app.CreateCMYKColor(0, 0, 0, 0), app.CreateCMYKColor(0, 0, 0, 0), app.CreateCMYKColor(0, 0, 0, 0), 0, 0, cdrContourEndCapType.cdrContourSquareCap, cdrContourCornerType.cdrContourCornerMiteredOffsetBevel, 15);
                                try
                                {
                                    fillShape = tmpEffect.Separate();
                                    fillShape.UngroupAll();
                                }
                                catch(Exception ex)
                                {
                                    error = true;
                                    fillShape = new Corel.Interop.CorelDRAW.ShapeRange();
                                }

                                // Moves every separated curve except the source shape to the
                                // helper layer through the clipboard, so only helper curves are
                                // walked below.
                                foreach (Corel.Interop.CorelDRAW.Shape temp in fillShape)
                                {
                                    if ((object)temp != (object)tempShape)
                                    {
                                        try
                                        {
                                            temp.Cut();
                                            fillLayer.Paste();
                                        }
                                        catch (Exception ex) { }
                                    }
                                }
                            }
                            #endregion
                            #region Fillpattern2/3
                            if (fillPattern > 1)
                            {

                                // Horizontal lines across the bounding box from top to bottom,
                                // half a pitch apart. A 20 mm tall shape with pitch 5 gets lines
                                // every 2.5 mm, eight in all, because the bottom edge itself fails
                                // yMax > yMin.
                                double dist = CalculateDistance(tempShape.SizeHeight, durchmesserMM2, abstandEingabe2);
                                double yMin = tempShape.PositionY - tempShape.SizeHeight;
                                double yMax = tempShape.PositionY;
                                for (; yMax > yMin; yMax -= dist / 2)
                                {
                                    fillLayer.CreateLineSegment(tempShape.PositionX, yMax, tempShape.PositionX + tempShape.SizeWidth, yMax);
                                }
                            }
                            #endregion
                            #region Fillpattern1
                            if (fillPattern == 1)
                            {
                                arrange2.RemoveAll();
                                double dist;
                                // Pattern 1 draws lines over a square whose side is the bounding
                                // box diagonal, centred on the box. A 30 × 40 box gives a 50 mm
                                // square starting 10 mm left and 5 mm above it. The lines are
                                // grouped, rotated by the negative fill angle, and ungrouped so
                                // each is walked as its own curve.
                                double hDgn = Math.Sqrt(Math.Pow(tempShape.SizeHeight, 2) + Math.Pow(tempShape.SizeWidth, 2));
                                dist = CalculateDistance(hDgn, durchmesserMM2, abstandEingabe2);
                                double xMin = tempShape.PositionX - (hDgn - tempShape.SizeWidth) / 2;
                                double yMax = tempShape.PositionY + (hDgn - tempShape.SizeHeight) / 2;
                                double yMin = yMax - hDgn;
                                for (; yMax > yMin; yMax -= dist / 2)
                                {
                                    arrange2.Add(fillLayer.CreateLineSegment(xMin, yMax, xMin + hDgn, yMax));
                                }
                                lineGroup = arrange2.Group();
                                lineGroup.Rotate((double)-fillAngle);
                                lineGroup.UngroupAll();
                            }
                            #endregion
                            // Used as the progress step count for this shape; at least 1.
                            anzahlFillShapes = fillLayer.Shapes.Count;
                            if (anzahlFillShapes == 0)
                                anzahlFillShapes = 1;
                            j = 0;
                            foreach (Corel.Interop.CorelDRAW.Shape temp in fillLayer.Shapes)
                            {
                                System.Windows.Forms.Application.DoEvents();
                                if (cancel)
                                    break;
                                vorgang = "Aktueller Vorgang: Objekt " + k.ToString() + " -> Füllung erstellen...";
                                fillAngelAll = 0;
                                // Patterns 2 and 3 use the negated angle, so −30 becomes a 0.3
                                // shift factor with the opposite sign. The others use |−45 −
                                // angle|, e.g. 75 for 30. DrawStrassPerShape applies shifts only
                                // for patterns 2 and 3.
                                if (fillPattern > 1) fillAngelAll = fillAngle * -1;
                                else fillAngelAll = Math.Abs(-45 - fillAngle);
                                // j numbers the lines from 1; its parity selects the shifted rows
                                // in pattern 2 and its size scales the pattern 3 shift.
                                j++;
                                anzSteineAll += DrawStrassPerShape(temp, strassFillLayer, durchmesserMM2, abstandEingabe2, grenzWinkel, anzahlFillShapes, true, check1, false, fillAngelAll, j, fillPattern, check5);
                                newProgress = false;
                            }
                            newProgress = true;
                            // Empties the helper layer for the next shape by deleting and
                            // recreating it.
                            fillLayer.Delete(); fillLayer = app.ActiveDocument.ActivePage.CreateLayer("FillLayerTemp");
                        }
                    }
                }
                isFill = false;
                // Removes the temporary text curve layer once this shape's outline and fill are
                // done.
                if (x1)
                {
                    TextTempLayer.Delete();
                    x1 = false;
                }

            }
            //Lösche erhaltene Ebenen
            if (check2)
            {
                try
                {
                    fillLayer.Activate();
                }
                catch (Exception ex) { }
                try
                {
                    fillLayer.Delete();
                }
                catch (Exception ex) { }
            }

            // Leaves the outline layer visible and editable at the end of the run.
            if (konturStrass)
            {
                strassLayer.Editable = false;
                strassLayer.Visible = true;
                strassLayer.Editable = true;
            }

            try
            {
                app.ActiveDocument.ActivePage.Layers["FillLayerTemp"].Delete();
            }
            catch (Exception) { }
            try
            {
                app.ActiveDocument.ActivePage.Layers["TextTempLayer"].Delete();
            }
            catch (Exception) { }
            // On cancel the user chooses whether to keep partial results. Yes resumes screen
            // updates and deletes both stone layers. Either may be unset or both may be the same
            // layer, and errors are ignored.
            if (cancel)
            {
                DialogResult result = MessageBox.Show("Abbruch durch Benutzer! \n\n Sollen die bereits erstellten Strasssteine gelöscht werden?", "Abbruch!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                {
                    app.Optimization = false;
                    app.Refresh();
                    try { strassFillLayer.Delete(); }
                    catch { }
                    try { strassLayer.Delete(); }
                    catch { }
                }
            }
            else
            {
                // Sends a last progress event with step −1, then reports any fill failures and the
                // total number of stones.
                OnSetProgress(1, -1, false, false, "", 1);
                if (error)
                    MessageBox.Show("Einige Elemente konnten nicht gefüllt werden!", "Fehler bei Füllen!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                MessageBox.Show("Es werden " + anzSteineAll.ToString() + " Strasssteine benötigt!", "Fertig!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Only sets the flag; the running loops see it after their next DoEvents call, and
        /// SetStrassSteine clears it at the start of each run.
        /// </summary>
        void ICorelDraw.Cancel()
        {
            cancel = true;
        }

        /// <summary>
        /// Gives callers the runtime type of the COM application object.
        /// </summary>
        Type ICorelDraw.GetASMType()
        {
            return app.GetType();
        }
        #endregion
    }
}

/*
 * Places round stones along the outlines and inside the areas of CorelDRAW shapes, drawing each
 * stone as a small circle on its own layer. FoundShapes collects the shapes to work on and
 * remembers the active layer. AppOptimation(0) then opens a command group, SetStrassSteine places
 * the stones, and a later AppOptimation call with any other mode closes the group. SetStrassSteine
 * lays stones on each outline and fills closed shapes by first drawing guide lines on a temporary
 * layer, then calling DrawStrassPerShape to put stones along each guide line. Every placed stone
 * centre goes into nodeList, and CheckCollision reads that list so later stones never overlap
 * earlier ones within a run. Cancel only sets a flag, which the loops read after
 * Application.DoEvents lets the UI run.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using xClass;
using Corel.Interop.CorelDRAW;
using Application = System.Windows.Forms.Application;

namespace Dalralor
{
	public class X5_2Class : xClass.XClass,ICorelDraw 
	{
		// Event-Stuff
		public event ProgressIOEventHandler setProgress;

	    // C O R E L - Sachen
		private Corel.Interop.CorelDRAW.Application app;
		/// <summary>
		/// Layer that receives the fill stones; when no separate fill layer is made it is the
		/// contour layer.
		/// </summary>
		private Corel.Interop.CorelDRAW.Layer strassFillLayer;
		/// <summary>
		/// Temporary layer "FillLayerTemp" holding guide lines; it is emptied by deleting and
		/// recreating it after each filled shape.
		/// </summary>
		private Corel.Interop.CorelDRAW.Layer fillLayer;
		/// <summary>
		/// Layer that was active when FoundShapes ran, reactivated by AppOptimation when the group
		/// closes.
		/// </summary>
		private Corel.Interop.CorelDRAW.Layer aktiveLayer;
		/// <summary>
		/// Shape used by CheckCollision for its inside test; for text it is the converted curve
		/// copy, not the text itself.
		/// </summary>
		private Corel.Interop.CorelDRAW.Shape aktiveShapeObject;

		// e i n g e g e b e n e  W e r t e
		private bool cancel=false;
		/// <summary>
		/// Passed through unchanged to every progress event; set false after the first guide line
		/// of a fill and true again when the fill ends.
		/// </summary>
		private bool newProgress=true;

		// f e s t e  W e r t e
		private string vorgang="";
		/// <summary>
		/// Centres of every stone placed in the current run, stored as "x_y" strings and parsed
		/// back by CheckCollision.
		/// </summary>
		private ArrayList nodeList=new ArrayList();
		/// <summary>
		/// Shapes chosen by FoundShapes; SetStrassSteine works through them in this order.
		/// </summary>
		private ArrayList aktiveShapes=new ArrayList();
		private ArrayList fillShapes=new ArrayList();
		/// <summary>
		/// Total step count for the run, reported as text through globAnzahlStepsChange.
		/// </summary>
		private int globalAnzahlSteps=0;
		/// <summary>
		/// Current step, raised once per shape and once more per filled shape.
		/// </summary>
		private int aktualGlobalStep=0;
		/// <summary>
		/// Stones placed in the whole run, including those from recursive calls, sent with each
		/// progress event.
		/// </summary>
		private int anzSteineGlob = 0;

		/// <summary>
		/// Creates a CorelDRAW application object through COM interop for all later calls.
		/// </summary>
		public X5_2Class()
		{
			app=new Corel.Interop.CorelDRAW.ApplicationClass();
			// All sizes, positions and spacings that follow are in millimetres.
			app.Unit=cdrUnit.cdrMillimeter;
		}

		#region private procedures
		#region private procdures for shapetype curve
		/// <summary>
		/// Puts stones along every subpath of a shape onto newLayer and returns how many it placed,
		/// recursive calls included. Each subpath is turned into a polyline and split into runs of
		/// similar direction. Stones are then stepped along each run at the given spacing, and
		/// leftover distance carries over segment boundaries. With kontur false, stones must also
		/// lie inside aktiveShapeObject, and open guide lines may be shifted sideways according to
		/// fillPattern, the fill angle and line index j.
		/// </summary>
		private int DrawStrassPerShape(Corel.Interop.CorelDRAW.Shape aktiveShape,Corel.Interop.CorelDRAW.Layer newLayer,double durchmesserMM,double abstandEingabe,double grenzWinkel,int gesamtShapes,bool newStep,
										bool check1,bool kontur,decimal fillAngelTemp,int j,int fillPattern,bool doubleCut)
		{
			int anzahlSteine=0;
			double distEin=0;
			double dist1=0;
			double dist2=0;
			double dist=0;
			int i=0;
			double dSin=0;
			double dCos=0;
			double xt=0;
			double yt=0;
			double x=0;
			double y=0;
			double r=0;
			double s=0;
			bool cont=true;
			bool first=true;
			double angleDiff=0;
			double curAngle=0;
			Abschnitt abschnitt;
			Corel.Interop.CorelDRAW.Segment segment;
			ArrayList courseList=new ArrayList();
			ArrayList arcList=new ArrayList();
			SortedList distList=new SortedList();
			Corel.Interop.CorelDRAW.Shape temp;
			Corel.Interop.CorelDRAW.Shape shTemp;
			Corel.Interop.CorelDRAW.ShapeRange steinpaar=new ShapeRange();
			// First estimate of the stone count, used only as the 100 percent mark for progress.
			int anzahlSchritte=Convert.ToInt32(Math.Floor(aktiveShape.DisplayCurve.Length/abstandEingabe));
			Corel.Interop.CorelDRAW.Shape newLine;
			Corel.Interop.CorelDRAW.Node N,N2,N3,N4;
			Corel.Interop.CorelDRAW.Curve subPath;
			bool leftStraight,leftIsHigher,rightStraight;
			double xnew,ynew,xnew2,ynew2;
			// Node in Subpath
			Corel.Interop.CorelDRAW.Node aktNode;
			Corel.Interop.CorelDRAW.Curve curve;
			Corel.Interop.CorelDRAW.Segment curSeg;
			Abschnitt actAbschnitt;
			int id;

			// Turns the fill angle into a shift fraction: an angle of 30 gives 0.3 of the spacing.
			if(fillAngelTemp!=0)
			{
				s=(double)(fillAngelTemp/100);
			}
			foreach(Corel.Interop.CorelDRAW.SubPath sp in aktiveShape.DisplayCurve.SubPaths)
			{
				// Keeps the progress divisor at least 1, so the percentage never divides by zero.
				if(anzahlSchritte<1)
					anzahlSchritte=1;
				OnSetProgress(Convert.ToInt32(Math.Floor((anzahlSteine*100d/anzahlSchritte))),gesamtShapes,newStep,newProgress,vorgang,anzSteineGlob);
				newStep=false;
				Application.DoEvents();
				if(cancel)
					break;
				// A closed piece smaller than one stone plus two spacings in both directions gets
				// one stone at its centre. Example: diameter 3 and spacing 2 take any piece under
				// 7 by 7.
				if(!kontur && sp.Closed && sp.SizeHeight<(durchmesserMM+2*abstandEingabe) && sp.SizeWidth<(durchmesserMM+2*abstandEingabe))
				{
					// Centre of the bounding box; Y is taken downward from the top edge.
					xt=sp.PositionX+sp.SizeWidth/2;
					yt=sp.PositionY-sp.SizeHeight/2;
					if(!CheckCollision(xt,yt,durchmesserMM,!kontur,sp) && sp.IsPointInside(xt,yt))
					{
						temp=newLayer.CreateEllipse2(xt,yt,durchmesserMM/2,durchmesserMM/2,90,90,false);
						// With doubleCut every stone becomes a group of two identical circles at
						// the same spot.
						if(doubleCut)
						{
							steinpaar.RemoveAll();
							steinpaar.Add(temp);
							steinpaar.Add(temp.Duplicate(0,0));
							steinpaar.Group();
						}
						// Recording the centre lets later stones in the run see this one in
						// CheckCollision.
						nodeList.Add(xt.ToString()+"_"+yt.ToString());
						anzahlSteine++;
						anzSteineGlob++;
						OnSetProgress(Convert.ToInt32(Math.Floor((anzahlSteine*100d/anzahlSchritte))),gesamtShapes,newStep,newProgress,vorgang,anzSteineGlob);
					}
				}
				// A closed four-node piece whose area is under a twentieth of its length is a thin
				// strip. It gets stones along centre lines drawn through it rather than along its
				// outline.
				if(!kontur && sp.Closed && sp.Area<(sp.Length/20) && sp.Nodes.Count==4)
				{
					// Vollsteine irgendwie
					bool ok=false;
					bool upperSide=false;
					bool lowerSide=false;
					double x1=0;
					double y1=0;
					double x2=0;
					double y2=0;
					// Segment collections here are indexed from 1. Opposite sides count as
					// matching when one control angle equals 180 minus the other, rounded to two
					// places.
					if(Math.Round(Math.Abs(sp.Segments[1].EndingControlPointAngle),2)==Math.Round(180-Math.Abs(sp.Segments[3].EndingControlPointAngle),2))
					{
						upperSide=true;
						ok=true;
					}
					if(Math.Round(Math.Abs(sp.Segments[2].EndingControlPointAngle),2)==Math.Round(180-Math.Abs(sp.Segments[4].EndingControlPointAngle),2))
					{
						lowerSide=true;
						ok=true;
					}
					// When both pairs match, only the pair with the longer first segment is kept;
					// equal lengths drop the centre-line step.
					if(upperSide && lowerSide)
					{
						if(sp.Segments[1].Length<sp.Segments[2].Length)
							upperSide=false;
						if(sp.Segments[2].Length<sp.Segments[1].Length)
							lowerSide=false;
						if(sp.Segments[2].Length==sp.Segments[1].Length)
							ok=false;
					}
					// The line joins the midpoints of the two sides not in the matched pair.
					if(ok)
					{
						if(upperSide && !lowerSide)
						{
							x1=(sp.Segments[2].StartNode.PositionX+sp.Segments[2].EndNode.PositionX)/2;
							y1=(sp.Segments[2].StartNode.PositionY+sp.Segments[2].EndNode.PositionY)/2;
							x2=(sp.Segments[4].StartNode.PositionX+sp.Segments[4].EndNode.PositionX)/2;
							y2=(sp.Segments[4].StartNode.PositionY+sp.Segments[4].EndNode.PositionY)/2;
						}
						if(!upperSide && lowerSide)
						{
							x1=(sp.Segments[1].StartNode.PositionX+sp.Segments[1].EndNode.PositionX)/2;
							y1=(sp.Segments[1].StartNode.PositionY+sp.Segments[1].EndNode.PositionY)/2;
							x2=(sp.Segments[3].StartNode.PositionX+sp.Segments[3].EndNode.PositionX)/2;
							y2=(sp.Segments[3].StartNode.PositionY+sp.Segments[3].EndNode.PositionY)/2;
						}
						// The helper line is drawn on the temporary fill layer and filled by a
						// recursive call, which adds its stones to this count.
						newLine=fillLayer.CreateLineSegment(x1,y1,x2,y2);
						anzahlSteine+=DrawStrassPerShape(newLine,newLayer,durchmesserMM,abstandEingabe,grenzWinkel,gesamtShapes,newStep,check1,kontur,fillAngelTemp,j,fillPattern,doubleCut);
					}
					N=sp.Nodes.First;
					N2=sp.Nodes.First;
					N3=sp.Nodes.First;
					N4=sp.Nodes.First;
					// Finds the leftmost, rightmost, lowest and highest nodes. A line between the
					// outermost pair along the longer side of the strip is then filled as well;
					// stones already placed block duplicates through CheckCollision.
					foreach(Corel.Interop.CorelDRAW.Node nd in sp.Nodes)
					{
						if(nd.PositionX<N.PositionX)
							N=nd;
						if(nd.PositionX>N3.PositionX)
							N3=nd;
						if(nd.PositionY<N2.PositionY)
							N2=nd;
						if(nd.PositionY>N4.PositionY)
							N4=nd;
					}
					if(sp.SizeWidth > sp.SizeHeight)
					{
						// horizontal
						newLine=fillLayer.CreateLineSegment(N.PositionX,N.PositionY,N3.PositionX,N3.PositionY);
					}
					else
					{
						// vertikal
						newLine=fillLayer.CreateLineSegment(N2.PositionX,N2.PositionY,N4.PositionX,N4.PositionY);
					}
					anzahlSteine+=DrawStrassPerShape(newLine,newLayer,durchmesserMM,abstandEingabe,grenzWinkel,gesamtShapes,newStep,check1,kontur,fillAngelTemp,j,fillPattern,doubleCut);
				}
				else
				{
					// Flattens the subpath into straight segments, so each segment can be walked
					// as a line.
					subPath=sp.GetPolyline(10);
					courseList=new ArrayList();
					abschnitt=new Abschnitt();
					courseList.Add(abschnitt);
					first=true;
					curAngle=0;
					foreach(Corel.Interop.CorelDRAW.Segment seg in subPath.Segments)
					{
						Application.DoEvents();
						if(cancel)
							return 0;
						// A new run starts when the direction changes by at least grenzWinkel.
						// Example: angles 0, 5 and 40 with a limit of 30 give runs [0,5] and [40],
						// since 40-5=35.
						angleDiff=seg.EndingControlPointAngle-curAngle;
						curAngle=seg.EndingControlPointAngle;
						if(first)
						{
							abschnitt.AddSegment(seg.Index,seg.Length);
							first=false;
						}
						else
						{
							if(Math.Abs(angleDiff)<grenzWinkel)
							{
								abschnitt.AddSegment(seg.Index,seg.Length);
							}
							else
							{
								abschnitt=new Abschnitt();
								courseList.Add(abschnitt);
								abschnitt.AddSegment(seg.Index,seg.Length);
							}
						}
					}
					foreach(Abschnitt ab in courseList)
					{
						Application.DoEvents();
						if(cancel)
							return 0;
						cont=true;
						// With check1, the spacing is stretched or shrunk so stones divide the run
						// evenly. Example: run 10 and spacing 3 give i=3; 10/2=5 and 10/3≈3.33, so
						// 3.33 is chosen as the one closer to 3. A run shorter than the spacing
						// (i=0) keeps the spacing.
						i=(int)Math.Floor(ab.length/abstandEingabe);
						distEin=abstandEingabe;
						if((i*abstandEingabe)<ab.length && check1 && i>0)
						{
							// With i=1, this divides by zero and gives infinity, which never wins
							// the comparison below, so the whole run length is used.
							dist1=ab.length/(i-1);
							dist2=ab.length/i;
							if(Math.Abs(abstandEingabe-dist1)<Math.Abs(abstandEingabe-dist2))
							{
								distEin=dist1;
							}
							else
							{
								distEin=dist2;
							}
							// The progress base follows the fitted spacing.
							anzahlSchritte=Convert.ToInt32(Math.Floor(aktiveShape.DisplayCurve.Length/distEin));
						}
						if(distEin<=0)
						{
						}
						else
						{
							// The first segment of a run gets a stone at its start, and the rest
							// are stepped along from there.
							foreach(int idx in ab.segmentIDs)
							{
								Application.DoEvents();
								if(cancel)
									return 0;
								segment=subPath.Segments[idx];
								r=segment.Length;
								// Despite the names, yt carries the X and xt the Y of the current
								// walking point.
								yt=segment.StartNode.PositionX;
								xt=segment.StartNode.PositionY;
								// Unit direction of the segment, so dist*dCos and dist*dSin move
								// dist millimetres along it.
								dSin=(segment.EndNode.PositionY-segment.StartNode.PositionY)/segment.Length;
								dCos=(segment.EndNode.PositionX-segment.StartNode.PositionX)/segment.Length;
								// Pattern 2 staggers guide lines: every other line, chosen by the
								// sign of the angle and the parity of j, starts shifted by the
								// spacing times s.
								if(!kontur && !sp.Closed && (s!=0) && (fillPattern==2))
								{
									if(((fillAngelTemp<0) && (j%2==0))||((fillAngelTemp>0) && (j%2==1)))
									{
										yt=yt+(distEin*s);
									}
								}
								// Pattern 3 shifts line j by j*s spacings and wraps back when the
								// shift leaves less than a stone's width. Example: spacing 5, s
								// 0.3, j 2, diameter 3 give 3; since 3 is at least 5-3=2, the
								// shift becomes 3-10=-7.
								if(!kontur && !sp.Closed && (s!=0) && (fillPattern==3))
								{
									if(fillAngelTemp!=0)
									{
										dist2=(distEin*s)*j;
										if(dist2>0)
										{
											if(Math.Abs(dist2)>=distEin-durchmesserMM)
											{
												dist2=dist2-(distEin*j);
											}
										}
										yt=yt+dist2;
									}
								}
								// Only the run's first segment places a start stone. Its Y comes
								// straight from the node, so a fill shift moves only X.
								if(cont)
								{
									if(!CheckCollision(yt,segment.StartNode.PositionY,durchmesserMM,!kontur,sp))
									{
										temp=newLayer.CreateEllipse2(yt,(segment.StartNode.PositionY),durchmesserMM/2,durchmesserMM/2,90,90,false);
										if(doubleCut)
										{
											steinpaar.RemoveAll();
											steinpaar.Add(temp);
											steinpaar.Add(temp.Duplicate(0,0));
											steinpaar.Group();
										}
										anzahlSteine++;
										anzSteineGlob++;
										OnSetProgress(Convert.ToInt32(Math.Floor((anzahlSteine*100d/anzahlSchritte))),gesamtShapes,newStep,newProgress,vorgang,anzSteineGlob);
										nodeList.Add((yt.ToString())+"_"+(segment.StartNode.PositionY.ToString()));
									}
									dist=distEin;
									r=segment.Length;
									cont=false;
								}
								// Steps stones along the segment while more than one step length
								// remains before its end node.
								while(r>dist)
								{
									Application.DoEvents();
									if(cancel)
										return 0;
									xnew=dist*dCos+yt;
									ynew=dist*dSin+xt;
									// A point within 0.0001 of the end node is snapped onto it, so
									// rounding cannot leave two stones there.
									if((Math.Abs(xnew-segment.EndNode.PositionX)<0.0001) && (Math.Abs(ynew-segment.EndNode.PositionY)<0.0001))
									{
										xnew=segment.EndNode.PositionX;
										ynew=segment.EndNode.PositionY;
									}
									if(!CheckCollision(xnew,ynew,durchmesserMM,!kontur,sp))
									{
										temp=newLayer.CreateEllipse2(xnew,ynew,durchmesserMM/2,durchmesserMM/2,90,90,false);
										if(doubleCut)
										{
											steinpaar.RemoveAll();
											steinpaar.Add(temp);
											steinpaar.Add(temp.Duplicate(0,0));
											steinpaar.Group();
										}
										anzahlSteine++;
										anzSteineGlob++;
										OnSetProgress(Convert.ToInt32(Math.Floor((anzahlSteine*100d/anzahlSchritte))),gesamtShapes,newStep,newProgress,vorgang,anzSteineGlob);
										nodeList.Add(xnew.ToString()+"_"+ynew.ToString());
									}
									dist=distEin;
									yt=xnew;
									xt=ynew;
									// r becomes the distance still left to the end node from the
									// newly placed point.
									r=Math.Sqrt(Math.Pow(yt-segment.EndNode.PositionX,2)+Math.Pow(xt-segment.EndNode.PositionY,2));
								}
								// The leftover carries into the next segment, keeping even spacing
								// across corners. Example: spacing 3 on a 7 long segment places
								// stones at 3 and 6; r is 1, so the next segment's first stone
								// lies 2 along it.
								dist=dist-r;
							}
							//foreach Segment_in_Path 
						}
					}
					// An open path also gets a stone on its very last node, drawn from its
					// bounding box corners.
					if(!subPath.Closed)
					{
						// InitStein NEU
						if(!CheckCollision(subPath.Segments.Last.EndNode.PositionX,subPath.Segments.Last.EndNode.PositionY,durchmesserMM,!kontur,sp))
						{
							temp=newLayer.CreateEllipse(subPath.Segments.Last.EndNode.PositionX+durchmesserMM/2,subPath.Segments.Last.EndNode.PositionY+durchmesserMM/2,subPath.Segments.Last.EndNode.PositionX-durchmesserMM/2,subPath.Segments.Last.EndNode.PositionY-durchmesserMM/2,0,0,false);
							if(doubleCut)
							{
								steinpaar.RemoveAll();
								steinpaar.Add(temp);
								steinpaar.Add(temp.Duplicate(0,0));
								steinpaar.Group();
							}
							anzahlSteine++;
							anzSteineGlob++;
							OnSetProgress(Convert.ToInt32(Math.Floor((anzahlSteine*100d/anzahlSchritte))),gesamtShapes,newStep,newProgress,vorgang,anzSteineGlob);
							nodeList.Add(subPath.Segments.Last.EndNode.PositionX.ToString()+"_"+subPath.Segments.Last.EndNode.PositionY.ToString());
						}
					}
				}
			}
			return anzahlSteine;
		}

		/// <summary>
		/// Returns true when a stone at (x,y) would overlap a stone already in nodeList. With
		/// checkInside, it also returns true when the point is not inside aktiveShapeObject.
		/// </summary>
		private bool CheckCollision(double x,double y,double durchmesser,bool checkInside,Corel.Interop.CorelDRAW.SubPath sp)
		{
			bool end=false;
			string[] nodeCoords;
			double nodeX,nodeY,diff;
			foreach(object nc in nodeList)
			{
				nodeCoords=nc.ToString().Split(new Char[]{'_'});
				nodeX=Convert.ToDouble(nodeCoords[0]);
				nodeY=Convert.ToDouble(nodeCoords[1]);
				// Centres must be more than the diameter plus 0.01 apart. Example: diameter 3,
				// stones at (0,0) and (3,0) give 2.99, which counts as a collision.
				diff=Math.Sqrt(Math.Pow(x-nodeX,2)+Math.Pow(y-nodeY,2))-0.01;
				if(diff<=durchmesser)
					end=true;
			}
			// The inside test runs only when no overlap was found, and only fill stones ask for
			// it.
			if(!end && checkInside)
			{
				if(aktiveShapeObject.IsOnShape(x,y,-1)==cdrPositionOfPointOverShape.cdrInsideShape)
					end=false;
				else
					end=true;
			}
			return end;
		}

		/// <summary>
		/// Returns the pitch to use between fill lines so that lines of pitch diameter+gap fit the
		/// height evenly. It returns diameter+gap itself when the height is an exact multiple or below
		/// one pitch, and a fitted pitch otherwise. Example: height 22, gap 2, diameter 3 give pitch 5
		/// and i=4; 20&lt;22, so it compares 22/3≈7.33 with 22/4=5.5 and returns 5.5.
		/// </summary>
		private double CalculateDistance(double height,double durchmesserMM2,double abstandEingabe2)
		{
			double distEin=0;
			int i=(int)Math.Floor(height/(abstandEingabe2+durchmesserMM2));
			distEin=abstandEingabe2+durchmesserMM2;
			double dist1,dist2;
			// For i=1, dist1 is infinite and never chosen, so the whole height becomes the pitch.
			if(i>0 && (i*(abstandEingabe2+durchmesserMM2))<height)
			{
				dist1=height/(i-1);
				dist2=height/(i);
				if(Math.Abs(abstandEingabe2+durchmesserMM2-dist1)<Math.Abs(abstandEingabe2+durchmesserMM2-dist2))
				{
					distEin=dist1;
				}
				else
				{
					distEin=dist2;
				}
			}
			return distEin;
		}


		#endregion
		#endregion
		#region public procedures
		#region triggers
		/// <summary>
		/// Report the total and the current step count of SetStrassSteine as text.
		/// </summary>
		public event TextIOEventHandler globAnzahlStepsChange;
		public event TextIOEventHandler globAktualStepChange;

		protected virtual void OnglobAnzahlStepsChange()
		{
			// Copy to a temporary variable to be thread-safe.
			TextIOEventHandler myMaxWertChanged = globAnzahlStepsChange;
			if (myMaxWertChanged != null)
				myMaxWertChanged(this, new TextIOEventArgs(globalAnzahlSteps.ToString()));
		}

		protected virtual void OnGlobAktualStepChange()
		{
			// Copy to a temporary variable to be thread-safe.
			TextIOEventHandler myAktualGlobalStepChanged = globAktualStepChange;
			if (myAktualGlobalStepChanged != null)
				myAktualGlobalStepChanged(this, new TextIOEventArgs(aktualGlobalStep.ToString()));
		}

		/// <summary>
		/// Sends the percentage, step count, flags, status text and run stone count to progress
		/// listeners.
		/// </summary>
		protected virtual void OnSetProgress(int p,int step,bool newStep,bool newProgress,string vorgang,int anzSteine) 
		{
			// Copy to a temporary variable to be thread-safe.
			ProgressIOEventHandler myProgressIO = setProgress;
			if (myProgressIO != null)
				myProgressIO(this,new ProgressIOEventArgs(p,step,newStep,newProgress,vorgang,anzSteine));
		}
		#endregion

		/// <summary>
		/// Fills aktiveShapes and returns its count. Mode 3 takes selected simple shapes on the
		/// active layer, mode 2 all simple shapes there, and mode 1 those on every layer of the
		/// page; other modes leave the list empty. Errors are swallowed, so the count may be
		/// partial.
		/// </summary>
		int ICorelDraw.FoundShapes(int mode)
		{
			aktiveShapes.Clear();
			try
			{
				Corel.Interop.CorelDRAW.Shape aktiveShape;
				if(mode==3)           // Den Selektierten Bereich abfragen
				{
					foreach(Corel.Interop.CorelDRAW.Shape shape in app.ActiveDocument.ActivePage.ActiveLayer.Shapes)     // Formen auf aktivem Layer abfragen
					{
						if(shape.Selected && shape.IsSimpleShape)
						{
							aktiveShapes.Add(shape);
						}
					}
				}
				if(mode==2)           // Die aktive Zeichenebene abfragen
				{
					foreach(Corel.Interop.CorelDRAW.Shape shape in app.ActiveDocument.ActivePage.ActiveLayer.Shapes)     // Formen auf aktivem Layer abfragen
					{
						if(shape.IsSimpleShape )
							aktiveShapes.Add(shape);
					}
				}
				if(mode==1)           // alle Ebenen der aktiven Seite abfragen
				{
					foreach(Corel.Interop.CorelDRAW.Layer layer in app.ActiveDocument.ActivePage.AllLayers)
					{
						foreach(Corel.Interop.CorelDRAW.Shape shape in layer.Shapes)     // Formen der Ebene abfragen
						{
							if(shape.IsSimpleShape)
								aktiveShapes.Add(shape);
						}
					}
				}
				// Stored so AppOptimation can restore the active layer once the work is done.
				aktiveLayer=app.ActiveLayer;
			}
			catch(Exception x)
			{
			}
			return aktiveShapes.Count;
		}

		/// <summary>
		/// Mode 0 must come first: it turns on optimization and opens a command group. Any other
		/// mode closes that group and turns optimization off, so changes made between the two calls
		/// fall into one group.
		/// </summary>
		void ICorelDraw.AppOptimation(int mode)              // C O R E L D R A W   O P T I M I Z A T I O N      E I N ---- - A U S S C H A L T E N - - - -
		{
			if(mode==0)
			{
				app.Refresh();
				app.Optimization=true;
				app.ActiveDocument.BeginCommandGroup("Dalralor");
			}
			else
			{
				try
				{
					// Restores the remembered layer and reselects the first collected shape; an
					// empty list or missing layer is ignored.
					aktiveLayer.Activate();
					Corel.Interop.CorelDRAW.Shape s=(Corel.Interop.CorelDRAW.Shape)aktiveShapes[0];
					s.Selected=true;
				}
				catch(Exception x)
				{
				}
				app.ActiveDocument.EndCommandGroup();
				app.Optimization=false;
				app.Refresh();
			}
		}

		/// <summary>
		/// Runs one whole placement. It makes uniquely named result layers, counts steps, and for
		/// each collected shape places contour stones when konturStrass is set. When check2 is set,
		/// it draws fill guide lines and places fill stones. It then removes temporary layers, and
		/// on cancel offers to delete the results. The first parameter triple applies to contours,
		/// the second to fills.
		/// </summary>
		void ICorelDraw.SetStrassSteine(double durchmesserMM,double abstandEingabe,double grenzWinkel,
										double durchmesserMM2,double abstandEingabe2,double grenzWinkel2,
										bool check1,bool check2,bool check3,bool check4,bool check5,
										int fillPattern,decimal fillAngle,bool konturStrass)
		{
			int anzahlSteine=0;
			cancel=false;
			globalAnzahlSteps=0; aktualGlobalStep=0; anzSteineGlob=0;
			bool errorOccured=false;
			decimal actFillAngle=0;
			Corel.Interop.CorelDRAW.Effect conturLine;
			Corel.Interop.CorelDRAW.ShapeRange separation;
			Corel.Interop.CorelDRAW.ShapeRange pair=new ShapeRange();
			// A fresh list per run, so stones from earlier runs never block new ones.
			nodeList=new ArrayList();
			Corel.Interop.CorelDRAW.Shape shape;
			Corel.Interop.CorelDRAW.Shape shTemp;
			Corel.Interop.CorelDRAW.Shape newLineC;
			Corel.Interop.CorelDRAW.Shape newLineF;
			bool isText=false;
			bool isOnLayer=false;
			Corel.Interop.CorelDRAW.Layer tempTextLayer=null;
			int actPageIndex=app.ActiveDocument.ActivePage.Index;
			Corel.Interop.CorelDRAW.Layer konturLayer=null;
			string newLayerName="Strasskontur";
			bool found=false;
			int addLayerNo=1;
			if(konturStrass)
			{
				//Ebene
				while(found!=true)
				{
					try
					{
						// Any exception from the lookup means the name is free. Example: with
						// "Strasskontur" and "Strasskontur_2" present the new layer becomes
						// "Strasskontur_3".
						app.ActiveDocument.ActivePage.Layers.Find(newLayerName).ToString();
						addLayerNo+=1;
						newLayerName="Strasskontur_"+addLayerNo.ToString();
					}
					catch(Exception x)
					{
						found=true;
					}
				}
				try
				{
					konturLayer=app.ActiveDocument.ActivePage.CreateLayer(newLayerName);
				}
				catch(Exception x)
				{
					MessageBox.Show("Es konnte keine Konturebene angelegt werden! \n\n Sollte bereits eine Ebene \"Strasskontur\" existieren, muss diese Ebene umbenannt oder gelöscht werden!","Fehler!",MessageBoxButtons.OK,MessageBoxIcon.Stop);
					return;
				}
				konturLayer.Editable=true;
			}
			int steineGlobal=0;
			fillShapes.Clear();				// F ü l l u n g     zurücksetzen;
			int currentObject=0;
			int fillObject=0;
			int fillMaxObjects=0;
			// Adds one step for each shape that will be filled, a text or a closed curve, and then
			// one step per shape overall.
			if(check2)
			{
				foreach(Corel.Interop.CorelDRAW.Shape sh in aktiveShapes)
				{
					if(sh.Type==cdrShapeType.cdrTextShape)
					{
						// And binds tighter than or: a shape counts when check3 is off, or when it
						// has a fill.
						if(check3 && sh.Fill.Type!=cdrFillType.cdrNoFill || !check3)
						{
							globalAnzahlSteps+=1;
						}
					}
					else
					{
						if(sh.DisplayCurve.Closed)
						{
							if(check3 && sh.Fill.Type!=cdrFillType.cdrNoFill || !check3)
							{
								globalAnzahlSteps+=1;
							}
						}
					}
				}
			}
			globalAnzahlSteps+=aktiveShapes.Count;
			OnglobAnzahlStepsChange();
			// A separate fill layer is made when fills are on and either contours are off or
			// check4 asks for it; otherwise fill stones share the contour layer.
			if(check2 && (check4 || !konturStrass))
			{
				newLayerName="Strassfüllung";
				found=false;
				addLayerNo=1;
				while(found!=true)
				{
					try
					{
						app.ActiveDocument.ActivePage.Layers.Find(newLayerName).ToString();
						addLayerNo+=1;
						newLayerName="Strassfüllung_"+addLayerNo.ToString();
					}
					catch(Exception x)
					{
						found=true;
					}
				}

				// Neue Füll-Layer anlegen
				try
				{
					strassFillLayer=app.ActiveDocument.ActivePage.CreateLayer(newLayerName);
				}
				catch(Exception x)
				{
					MessageBox.Show("Es konnte keine Füllungsebene angelegt werden! \n\n Sollte bereits eine Ebene \"Strasskontur\" existieren, muss diese Ebene umbenannt oder gelöscht werden!","Fehler!",MessageBoxButtons.OK,MessageBoxIcon.Stop);
					return;
				}
				strassFillLayer.Editable=true;
			}
			else
				strassFillLayer=konturLayer;
			
			
			try
			{
				// Clears temporary layers left by an earlier run before new ones are made.
				app.ActiveDocument.ActivePage.Layers["FillLayerTemp"].Delete();
				app.ActiveDocument.ActivePage.Layers["TextTempLayer"].Delete();
			}
			catch(Exception x)
			{
			}
			if(check2)
				fillLayer=app.ActiveDocument.ActivePage.CreateLayer("FillLayerTemp");
			foreach(Corel.Interop.CorelDRAW.Shape aktiveShape in aktiveShapes)
			{
				shape=aktiveShape;
				// The inside test in CheckCollision works against this shape.
				aktiveShapeObject=aktiveShape;
				Application.DoEvents();
				if(cancel)
					break;
				currentObject+=1;
				aktualGlobalStep+=1;
				OnGlobAktualStepChange();
				// The name here tracks whether the shape has a fill; check3 reads it and it is
				// reset after each shape.
				if(shape.Fill.Type!=cdrFillType.cdrNoFill)
					isOnLayer=true;
				// Text is copied through the clipboard onto a new temporary layer and turned into
				// curves, so its outlines can be walked.
				if(shape.Type==cdrShapeType.cdrTextShape)		// wenn Objekt ein Text ist:
				{
					shape.Copy();
					tempTextLayer=app.ActiveDocument.ActivePage.CreateLayer("TextTempLayer");
					tempTextLayer.Paste();
					tempTextLayer.Shapes.First.ConvertToCurves();
					shTemp=tempTextLayer.Shapes.First;
					aktiveShapeObject=tempTextLayer.Shapes.First;
					isText=true;
				}
				else
					shTemp=shape;
				if(konturStrass)
				{
					vorgang="Aktueller Vorgang: Objekt "+currentObject.ToString()+" -> Kontur erstellen...";
					// Contour pass: kontur is true, so stones only avoid each other and need not
					// be inside the shape.
					steineGlobal+=DrawStrassPerShape(shTemp,konturLayer,durchmesserMM,abstandEingabe,grenzWinkel,1,true,check1,true,0,0,0,check5);
				}
				// Fills only closed outlines, and with check3 only shapes that have a fill.
				if(check2 && shTemp.DisplayCurve.Closed)
				{
					if(check3 && isOnLayer || !check3)
					{
						aktualGlobalStep+=1;
						OnGlobAktualStepChange();
						if(fillPattern==0)
						{
							// Pattern 0 builds inward contour rings one stone plus half a gap
							// apart. These rings are separated and moved to the fill layer as
							// guide lines.
							conturLine=shTemp.CreateContour(cdrContourDirection.cdrContourToCenter,(durchmesserMM2+(abstandEingabe2/2)),500,cdrFountainFillBlendType.cdrDirectFountainFillBlend,app.CreateCMYKColor(0,0,0,0),app.CreateCMYKColor(0,0,0,0),app.CreateCMYKColor(0,0,0,0),0,0,cdrContourEndCapType.cdrContourButtCap,cdrContourCornerType.cdrContourCornerRound,15);
							try
							{
								separation=conturLine.Separate();
								separation.UngroupAll();
							}
							catch(Exception x)
							{
								errorOccured=true;
								separation=new ShapeRange();
							}
							foreach(Corel.Interop.CorelDRAW.Shape sep in separation)
							{
								// The source shape comes back in the separated range and must stay
								// where it is.
								if(sep!=shTemp)
								{
									try
									{
										sep.Cut();
										fillLayer.Paste();
									}
									catch(Exception x)
									{
									}
								}
							}
						}

						// Horizontale
						if(fillPattern>=2 || fillPattern==4)
						{
							// Patterns 2 and up use horizontal lines across the bounding box at
							// half the fitted pitch. Example: height 22 fits pitch 5.5, giving
							// lines every 2.75 mm, eight for a top at 0.
							double dist=CalculateDistance(shTemp.SizeHeight,durchmesserMM2,abstandEingabe2);
							double inter=shTemp.PositionY-shTemp.SizeHeight;
							double act=shTemp.PositionY;
							while(act>inter)
							{
								fillLayer.CreateLineSegment(shTemp.PositionX,act,(shTemp.PositionX+shTemp.SizeWidth),act);
								act-=(dist/2);
							}
						}

						//FÜLLBEREICH----------
						if(fillPattern==1)
						{
							pair.RemoveAll();
							// Pattern 1 covers a square whose side is the box diagonal, centred on
							// the shape. Turned about its centre, it still covers the shape at any
							// angle.
							double r=Math.Sqrt(Math.Pow(shTemp.SizeHeight,2)+Math.Pow(shTemp.SizeWidth,2));
							double dist2=CalculateDistance(r,durchmesserMM2,abstandEingabe2);
							double inter=shTemp.PositionX-((r-shTemp.SizeWidth)/2);
							double act=shTemp.PositionY+((r-shTemp.SizeHeight)/2);
							double dist=act-r;

							while(act>dist)
							{
								pair.Add(fillLayer.CreateLineSegment(inter,act,inter+r,act));
								act-=(dist2/2);
							}
							shape=pair.Group();
							// The lines are turned as one group by the negative fill angle, then
							// split again so each one is filled on its own.
							shape.Rotate((double)(fillAngle*-1));
							shape.UngroupAll();
						}
						//FÜLLBEREICH----------

						int shapeCount=fillLayer.Shapes.Count;
						// Guide line count is the progress total for this fill, kept at least 1.
						if(shapeCount==0)
							shapeCount=1;
						fillObject=0;
						foreach(Corel.Interop.CorelDRAW.Shape formF in fillLayer.Shapes)
						{
							Application.DoEvents();
							if(cancel)
								break;
							vorgang="Aktueller Vorgang: Objekt "+currentObject.ToString()+" -> Füllung erstellen...";
							actFillAngle=0;
							// Patterns above 1 use the negated fill angle for line shifts;
							// patterns 0 and 1 pass a value the shift code does not use.
							if(fillPattern>1)
								actFillAngle=-fillAngle;
							else
								actFillAngle=Math.Abs(-45-fillAngle);
							fillObject+=1;
							// Each guide line gets fill stones with its 1-based index as j, which
							// drives the pattern 2 and 3 shifts.
							steineGlobal+=DrawStrassPerShape(formF,strassFillLayer,durchmesserMM2,abstandEingabe2,grenzWinkel,shapeCount,true,check1,false,actFillAngle,fillObject,fillPattern,check5);
							newProgress=false;
						}
						newProgress=true;
						// Recreating the temporary layer leaves it empty for the next shape's
						// guide lines.
						fillLayer.Delete(); fillLayer=app.ActiveDocument.ActivePage.CreateLayer("FillLayerTemp");
					}
				}
				isOnLayer=false;

				// The converted text copy is dropped once its shape is done.
				if(isText)
				{
					tempTextLayer.Delete();
					isText=false;
				}
			}
			
			// Removes the temporary fill layer at the end; failures are ignored.
			if(check2)
			{
				try
				{
					fillLayer.Activate();
				}
				catch(Exception x)
				{
				}
				try
				{
						fillLayer.Delete();
				}
				catch(Exception x)
				{
				}
			}
			if(konturStrass)
			{
				konturLayer.Editable=false;
				konturLayer.Visible=true;
				konturLayer.Editable=true;
			}
			try
			{
				app.ActiveDocument.ActivePage.Layers["FillLayerTemp"].Delete();
			}
			catch(Exception x)
			{
			}
			try
			{
				app.ActiveDocument.ActivePage.Layers["TextTempLayer"].Delete();
			}
			catch(Exception x)
			{
			}

			// On cancel the user may discard both result layers; optimization is turned off first.
			if(cancel)
			{
				DialogResult res=MessageBox.Show("Abbruch durch Benutzer! \n\n Sollen die bereits erstellten Strasssteine gelöscht werden?","Abbruch!",MessageBoxButtons.YesNo,MessageBoxIcon.Exclamation);
				if(res==DialogResult.Yes)
				{
					app.Optimization=false;
					app.Refresh();
					try
					{
						strassFillLayer.Delete();
					}
					catch(Exception x)
					{
					}
					try
					{
						konturLayer.Delete();
					}
					catch(Exception x)
					{
					}
				}
			}
			else
			{
				// Final progress event with step -1, followed by the stone total.
				OnSetProgress(1,-1,false,false,"",1);
				if(errorOccured)
					MessageBox.Show("Einige Elemente konnten nicht gefüllt werden!","Fehler bei Füllen!",MessageBoxButtons.OK,MessageBoxIcon.Error);
				MessageBox.Show("Es werden "+steineGlobal.ToString()+" Strasssteine benötigt!","Fertig!",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Only sets the flag; the running loops see it after their next Application.DoEvents call,
		/// and SetStrassSteine clears it when it starts.
		/// </summary>
		void ICorelDraw.Cancel() 
		{
			cancel=true;
		}

		/// <summary>
		/// Returns the runtime type of the COM application object created in the constructor.
		/// </summary>
		System.Type ICorelDraw.GetASMType()
		{
			return app.GetType();
		}


		#endregion
	}
}

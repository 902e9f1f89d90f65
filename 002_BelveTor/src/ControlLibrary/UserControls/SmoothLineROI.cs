/*
 * Models a thick, smoothed polyline region of interest built from user clicks and keeps its
 * outline up to date. Each edit (Init, pushClick, removeClick, changeClick) and each change to
 * Span or SamplesPerPixel ends in ComputePerimeter. That method turns the clicks into a chain of
 * CubicArcROI pieces, a straight piece along each segment and a rounded piece at each corner, then
 * samples the first and last rows of those pieces into the lower and upper perimeter lists. Limits
 * holds the count, width, spacing and bounding-box rules that VerifyLocation and the Span setter
 * apply, so it should be set before clicks or span change. The line closes into a loop when
 * IsClosed finds its ends close together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelveTor.Model.Common;
using System.Windows.Controls;


namespace BelveTor.ControlLibrary.UserControls
{
    /// <summary>
    /// Internal to the assembly; its state lives in protected fields, and the editing methods
    /// recompute the perimeter synchronously.
    /// </summary>
    class SmoothLineROI  
        {
        /// <summary>
        /// The rules the ROI must respect: allowed click counts, span range, spacing between
        /// consecutive clicks, the loop-closing distance and the area the clicks may occupy.
        /// </summary>
        public struct DymanicLimits
        {
            public UInt32 NodeCount_Min, NodeCount_Max;
            public float Width_Min, Width_Max;
            public float PointDistance_Min, PointDistance_Max;
            public float CloseLoopDistance;
            public System.Windows.Rect BoundingBox;
        }
        /// <summary>
        /// Set by the Span setter to show which clamp, if any, applied last.
        /// </summary>
        protected bool myMinWidthReached, myMaxWidthReached;

        /// <summary>
        /// At or below the minimum count removeClick refuses, and at or above the maximum count
        /// pushClick refuses.
        /// </summary>
        public bool MinCountLimitReached { get { return (myClicks.Count <= _Limits.NodeCount_Min); } }
        public bool MaxCountLimitReached { get { return (myClicks.Count >= _Limits.NodeCount_Max); } }
        public bool MinWidthReached { get { return (myMinWidthReached); } }
        public bool MaxWidthReached { get { return (myMaxWidthReached); } }

        /// <summary>
        /// Also serves as the corner rounding distance in ComputePerimeter.
        /// </summary>
        protected int mySpan = 1;																		// Thickness of ROI
        protected float mySamplesPerPixel = 1;
        protected DymanicLimits _Limits;

        protected int myWidth, myFWWidth, myHeight;                          // used in Virtual ROI
        /// <summary>
        /// ComputePerimeter adds (FWWidth × Height) × 16 + 8 per arc.
        /// </summary>
        protected Int64 myFWArcSize;
        /// <summary>
        /// Set to height / 2 + 1; for example, 3 for a height of 5.
        /// </summary>
        protected int myPrimaryPathIndex;

        /// <summary>
        /// Box around the click points, filled in by ComputeBoundingBox.
        /// </summary>
        protected Rect myBoundingBox;
        /// <summary>
        /// The outline is sampled from the first row (lower) and last row (upper) of each arc;
        /// ComputePerimeter clears and refills both lists.
        /// </summary>
        protected List<Point> myPerimeterUpper = new List<Point>(), myPerimeterLower = new List<Point>();
        protected BelveTor.Model.Common.XYPointFloatList myClicks = new XYPointFloatList();

        public DymanicLimits Limits { set { _Limits = value; } }

        /// <summary>
        /// Clamps into Width_Min..Width_Max and flags which bound was hit. With limits 2..20, a
        /// value of 25 becomes 20 with MaxWidthReached set, and 20 itself also counts as reaching
        /// the maximum. The float limits are truncated to int, and the perimeter is rebuilt in
        /// every case.
        /// </summary>
        public int Span
        {
            get { return mySpan; }
            set
            {
                if (value >= _Limits.Width_Max)                                     // enforce constraint on width of ROI
                {
                    mySpan = (int)_Limits.Width_Max;
                    myMaxWidthReached = true;
                    myMinWidthReached = false;
                }
                else if (value <= _Limits.Width_Min)
                {
                    mySpan = (int)_Limits.Width_Min;
                    myMinWidthReached = true;
                    myMaxWidthReached = false;
                }
                else
                {
                    mySpan = value;
                    myMinWidthReached = false;
                    myMaxWidthReached = false;
                }

                ComputePerimeter();
            }
        }
        public float SamplesPerPixel
        {
            get { return mySamplesPerPixel; }
            set
            {
                mySamplesPerPixel = value;
                ComputePerimeter();
            }
        }
        /// <summary>
        /// Replacing the list does not recompute the perimeter; call ComputePerimeter afterwards.
        /// </summary>
        public XYPointFloatList Clicks
        {
            get { return myClicks; }
            set { myClicks = value; }
        }

        #region main

        /// <summary>
        /// Appends the points after any existing clicks without VerifyLocation or count checks,
        /// then rebuilds the perimeter once.
        /// </summary>
        public void Init(List<Point> argLocations)
        {
            foreach (Point element in argLocations)
            {
                XYPointFloat waypoint = new XYPointFloat(element);
                myClicks.Add(waypoint);
            }
            ComputePerimeter();
        }
        /// <summary>
        /// Inserts before argIndex. With the distance check on, a point that VerifyLocation would
        /// have to adjust, for the bounding box or for spacing to its neighbours, is rejected
        /// rather than moved, and nothing changes.
        /// </summary>
        public bool pushClick(int argIndex, Point argLocation, bool argDistanceCheck = true)
        {
            if (MaxCountLimitReached) return (false);
            XYPointFloat waypoint = new XYPointFloat(argLocation);
            if (argDistanceCheck)
            {
                if (VerifyLocation(waypoint, argIndex, true))
                    return (false);
            }
            myClicks.Insert(argIndex, waypoint);
            ComputePerimeter();
            return (true);
        }
        /// <summary>
        /// The index is checked first, then the minimum count.
        /// </summary>
        public bool removeClick(int argIndex)
        {
            if ((argIndex < 0) || (argIndex >= myClicks.Count))
                return (false);
            if (MinCountLimitReached) return (false);
            myClicks.RemoveAt(argIndex);
            ComputePerimeter();
            return (true);
        }
        /// <summary>
        /// The VerifyLocation result does not block the change; the new location is stored at
        /// argIndex.
        /// </summary>
        public bool changeClick(int argIndex, Point argNewLocation)
        {
            if ((argIndex < 0) || (argIndex >= myClicks.Count))
                return (false);
            XYPointFloat waypoint = new XYPointFloat(argNewLocation);
            VerifyLocation(waypoint, argIndex, false);
            myClicks[argIndex] = waypoint;
            ComputePerimeter();
            return (true);
        }
        #endregion

        #region Location Verification
        /// <summary>
        /// Clamps location into the limit box. It then moves the point along the line from its
        /// previous neighbour so their distance falls within PointDistance_Min..Max. It does the
        /// same against the following neighbour: the click now at index for a new point, or at
        /// index + 1 for a moved one. It returns true if any adjustment applied. For example, with
        /// the previous click at (0,0), location at (1,0) and minimum 5, the angle is 0, so the
        /// location becomes (5,0).
        /// </summary>
        public bool VerifyLocation(XYPointFloat location, int index, bool new_point)
        {
            bool changed = false;
            if (location.Y < _Limits.BoundingBox.Top)
            {
                location.Y = (float)_Limits.BoundingBox.Top;
                changed = true;
            }
            if (location.Y > _Limits.BoundingBox.Bottom)
            {
                location.Y = (float)_Limits.BoundingBox.Bottom;
                changed = true;
            }
            if (location.X < _Limits.BoundingBox.Left)
            {
                location.X = (float)_Limits.BoundingBox.Left;
                changed = true;
            }
            if (location.X > _Limits.BoundingBox.Right)
            {
                location.X = (float)_Limits.BoundingBox.Right;
                changed = true;
            }
            if (index > 0)
            {
                XYPointFloat prev = myClicks[index - 1];
                float dist = prev.distance(location);
                if (dist < _Limits.PointDistance_Min || dist > _Limits.PointDistance_Max)
                {
                    double angle = System.Math.Atan2(location.Y - prev.Y, location.X - prev.X);
                    if (dist < _Limits.PointDistance_Min)
                    {
                        location.X = (float)(prev.X + _Limits.PointDistance_Min * System.Math.Cos(angle));
                        location.Y = (float)(prev.Y + _Limits.PointDistance_Min * System.Math.Sin(angle));
                    }
                    else
                    {
                        location.X = (float)(prev.X + _Limits.PointDistance_Max * System.Math.Cos(angle));
                        location.Y = (float)(prev.Y + _Limits.PointDistance_Max * System.Math.Sin(angle));
                    }
                    changed = true;
                }
            }
            // Runs after the previous-neighbour step, so when both neighbours need an adjustment,
            // this later one decides the final position.
            if (index < myClicks.Count - 1)
            {
                XYPointFloat next;
                if (new_point)
                {
                    if(index == myClicks.Count) return changed;
                    next = myClicks[index];
                }
                else
                {
                    next = myClicks[index + 1];
                }
                float dist = next.distance(location);
                if (dist < _Limits.PointDistance_Min || dist > _Limits.PointDistance_Max)
                {
                    double angle = System.Math.Atan2((location.Y - next.Y), location.X - next.X);
                    if (dist < _Limits.PointDistance_Min)
                    {
                        location.X = (float)(next.X + _Limits.PointDistance_Min * System.Math.Cos(angle));
                        location.Y = (float)(next.Y + _Limits.PointDistance_Min * System.Math.Sin(angle));
                    }
                    else
                    {
                        location.X = (float)(next.X + _Limits.PointDistance_Max * System.Math.Cos(angle));
                        location.Y = (float)(next.Y + _Limits.PointDistance_Max * System.Math.Sin(angle));
                    }
                    changed = true;
                }
            }
            return changed;
        }
        /// <summary>
        /// Trims a proposed shift of all clicks so their bounding box stays inside the limit box.
        /// For example, with the box top at 10, limit top at 0 and offset.Y of -15, adjust.Y is -5,
        /// so the result Y becomes -10 and the top lands on 0. The bottom or right edge is checked
        /// only when the top or left fits, so a box larger than the limits is held against the top
        /// or left.
        /// </summary>
        public Vector VerifyLocation(Vector offset)
        {
            ComputeBoundingBox();                                        // find size of current perimeter, result in myBoundingBox

            Vector result = offset;
            Vector adjust = new Vector();

            adjust.Y = myBoundingBox.Top + offset.Y - _Limits.BoundingBox.Top;
            if (adjust.Y < 0)
            {
                result.Y -= (float)adjust.Y;
            }
            else
            {
                adjust.Y = myBoundingBox.Bottom + offset.Y - _Limits.BoundingBox.Bottom;
                if (adjust.Y > 0)
                {
                    result.Y -= (float)adjust.Y;
                }
            }
            adjust.X = myBoundingBox.Left + offset.X - _Limits.BoundingBox.Left;
            if (adjust.X < 0)
            {
                result.X -= (float)adjust.X;
            }
            else
            {
                adjust.X = myBoundingBox.Right + offset.X - _Limits.BoundingBox.Right;
                if (adjust.X > 0)
                {
                    result.X -= (float)adjust.X;
                }
            }
            return (result != offset ? result : offset);
        }

        #endregion

        #region Perimeter and Curvature
        /// <summary>
        /// Measures the click points only, not the span-widened outline; the starting values of
        /// ±10000 bound the coordinates this can report.
        /// </summary>
        private void ComputeBoundingBox()
        {
            float Xmin = 10000.0f, Ymin = 10000.0f, Xmax = -10000.0f, Ymax = -10000.0f;
            foreach (XYPointFloat pt in Clicks)
            {
                if (pt.X < Xmin)
                    Xmin = pt.X;
                if (pt.X > Xmax)
                    Xmax = pt.X;
                if (pt.Y < Ymin)
                    Ymin = pt.Y;
                if (pt.Y > Ymax)
                    Ymax = pt.Y;
            }

            myBoundingBox.X = (double)Xmin;
            myBoundingBox.Width = Xmax - Xmin;
            myBoundingBox.Y = Ymin;
            myBoundingBox.Height = (double)(Ymax - Ymin);
        }
        /// <summary>
        /// Rebuilds the outline from scratch. Zero clicks leave everything empty, and one click
        /// gives a 1×1 region whose outline is that point. Otherwise each click acts as a corner. A
        /// straight arc runs along the incoming segment, stopping Span short of each end, and a
        /// rounded arc joins it to a point Span along the outgoing segment, with end angles
        /// matching both segments. Segments shorter than twice Span meet at their midpoint instead.
        /// </summary>
        public void ComputePerimeter()
        {
            float rad = Span;
            myPerimeterUpper.Clear();
            myPerimeterLower.Clear();
            int nPoints = myClicks.Count;

            myWidth = myFWWidth = myHeight = 0;
            if (nPoints == 0) return;

            if (nPoints == 1)
            {
                myWidth = myFWWidth = myHeight = 1;
                Point pt = myClicks[0].Get();
                myPerimeterUpper.Add(pt);
                myPerimeterLower.Add(pt);
                return;
            }
            bool Closed = IsClosed();

                // Find all the midpoints between points placed by the user such that arcs can be
                // made separately
            List<CubicArcROI> arcsList = new List<CubicArcROI>();
            var arcCount = 0;
            XYPointFloat before, after, center;

            // Example, open line (0,0), (10,0), (10,10) with Span 2: i = 0 is skipped. i = 1 gives
            // a straight arc (0,0)–(8,0) and a corner arc (8,0)–(10,2) with angles 0 and π/2. i =
            // 2 gives a straight arc (10,2)–(10,10) and no corner, three arcs in all.
            for (int i = 0; i < nPoints; i++)
            {
                after = new XYPointFloat(0, 0);

                if (i == 0)                                                     // first point
                {
                    if (!Closed)
                        continue;
                    before = myClicks[nPoints - 1];
                    center = myClicks[i];
                    after = myClicks[i + 1];
                }
                else if (i == (nPoints - 1))                                    // last point
                {
                    if (Closed)
                    {
                        before = myClicks[i - 1];
                        center = myClicks[i];
                        after = myClicks[0];
                    }
                    else
                    {
                        before = myClicks[i - 1];
                        center = myClicks[i];
                        // Only a placeholder: the last click of an open line gets no corner arc,
                        // so after feeds nothing but length_after.
                        after.X = 0;
                        after.Y = 0;
                    }
                }
                else                                                            // everything else
                {
                    before = myClicks[i - 1];
                    center = myClicks[i];
                    after = myClicks[i + 1];
                }

                XYPointFloat start, finish, next;
                float length_before = before.distance(center);
                float length_after = center.distance(after);

                if (length_before < (2 * rad))
                {
                    start = (before + center) / 2;
                    finish = start;
                }
                else
                {
                    start = before + (center - before) * (rad / length_before);
                    finish = center - (center - before) * (rad / length_before);
                }


                // On an open line, the first straight arc starts exactly at the first click, and
                // the last one ends exactly at the last click.
                if ((i == 1) && !Closed)
                    start = before;
                if ((i == (nPoints - 1)) && (!Closed))
                    finish = center;

                int FWWidth = 0;
                // Coincident start and finish, such as two equal clicks, give no straight arc.
                if(start != finish)
                {
                    CubicArcROI arc1 = new CubicArcROI(new CubicArcSegment2D(start, finish, angleToF(start, finish), angleToF(start, finish)), Span, SamplesPerPixel);
                    arcsList.Add(arc1);
                    arcCount++;
                    // Neighbouring arcs share an end column, so each adds its width minus one; the
                    // increment after the loop restores the final column.
                    myWidth += (arc1.Width - 1);
                    FWWidth = arc1.FWWidth;
                    myFWWidth += (FWWidth - 1);
                    myFWArcSize += (FWWidth * arc1.Height) * 16 + 8;   // round to 4 Long 
                }
                if (((i < (nPoints - 1))) || Closed)
                {
                    if (length_after < (2 * rad))
                        next = (center + after) / 2;
                    else
                        next = center + (after - center) * (rad / length_after);
                    
                CubicArcROI arc2 = new CubicArcROI(new CubicArcSegment2D(finish, next, angleToF(finish, center), angleToF(center, next)), Span,  SamplesPerPixel);
                arcsList.Add(arc2);
                arcCount++;
                    myWidth += (arc2.Width - 1);
                FWWidth = arc2.FWWidth;
                myFWWidth += (FWWidth - 1);
                myFWArcSize += (FWWidth * arc2.Height) * 16 + 8;   // round to 4 Long 
            }
            }

            myWidth++;                                                          // correction for last column      
            myFWWidth++;                                                        // correction for last column 
            // Coincident clicks give no arc and are treated as a single click. Two distinct clicks
            // closer than twice the span still give a straight arc because both open-line end rules apply.
            if (arcsList.Count == 0)
            {
                myWidth = myFWWidth = myHeight = 1;
                Point pt = myClicks[0].Get();
                myPerimeterUpper.Add(pt);
                myPerimeterLower.Add(pt);
                return;
            }
            myHeight = arcsList[0].Height;                                      // all arcs have same height

                // make arrays containing Measurement Value and Perimeter
            int numArcs = arcCount;
            myPrimaryPathIndex = (myHeight / 2) + 1;
            int numPoints = 0;
            // Each arc contributes all but its last column, since that column begins the next arc;
            // the final arc keeps every column. For example, arc widths 5, 4 and 6 give 4 + 3 + 6
            // = 13 points in each list, matching myWidth of 4 + 3 + 5 + 1.
            for (int arc = 0; arc < numArcs; arc++)                                 // for each arc
            {
                CubicArcROI currentArc = arcsList[arc];
                int arcWidth = currentArc.Width - 1;
                if (arc == (numArcs - 1))                                           // since segment regions share an end, only last does not overlap
                    arcWidth++;
                int arcHeightMinus1 = myHeight - 1;
                for (int s = 0; s < arcWidth; s++)                                  // for each point on arc
                {
                    myPerimeterLower.Add(currentArc.GetPoint(0, s).Get());
                    myPerimeterUpper.Add(currentArc.GetPoint(arcHeightMinus1, s).Get());
                }
                numPoints += arcWidth;
            }
        }        
        #endregion

        #region private

        /// <summary>
        /// Direction of the segment from the first point to the second, in radians, between -π and
        /// π as Atan2 gives.
        /// </summary>
        private static float angleToF(XYPointFloat argPt1, XYPointFloat argPt2)
        {
            return ((float)System.Math.Atan2(argPt2.Y - argPt1.Y, argPt2.X - argPt1.X));
        }
        

        #endregion

        #region public
        /// <summary>
        /// Returns the live list, which the next ComputePerimeter clears and refills.
        /// </summary>
        public List<Point> getPerimUpper() { return myPerimeterUpper; }
        public List<Point> getPerimLower() { return myPerimeterLower; }
        /// <summary>
        /// Needs at least four clicks. For example, with CloseLoopDistance 5, a first click at
        /// (0,0) and a last at (3,0) make a loop, and ComputePerimeter then treats the last click
        /// as the one before the first.
        /// </summary>
        public bool IsClosed()
        {
            if (myClicks.Count < 4) return false;
            return ((myClicks[0].distance(myClicks[myClicks.Count - 1]) < _Limits.CloseLoopDistance));
        }
        /// <summary>
        /// Approximates the area as the summed length of consecutive click segments times the span;
        /// the closing segment of a loop is not counted. For example, (0,0), (3,4), (3,10) with
        /// span 2 gives (5 + 6) × 2 = 22. No clicks give 0, and one click gives 1.
        /// </summary>
        public float Area
        {
            get
            {
                if (myClicks.Count == 0)
                    return 0;
                if (myClicks.Count == 1)
                    return 1;
                float result = 0;
                for (int i = 1; i < myClicks.Count; i++)
                    result += myClicks[i].distance(myClicks[i - 1]);
                return (result * mySpan);
            }
        }

        #endregion

    }// Class
}

namespace BelveTor.ControlLibrary.UserControls {
    using System;
    using BelveTor.Model.Common;

    /// <summary>
    ///   A 2D mathematical transform consisting of translation, rotation, but no scaling or shear.
    /// </summary>
    ///
    /// <remarks>
    ///   Used for forward computation of X and Y coordinates of all the shapes of a visualisation.
    /// </remarks>
    internal class Transform {
        private float myRotation;
        private float mySinOfRotation;

        /// <summary>
        ///   Translation transform.
        /// </summary>
        public XYPointFloat Translation {
            get { return myTranslation; }

            set { myTranslation = value; }
        }

        /// <summary>
        ///   Rotation transform; radians.
        /// </summary>
        public float Rotation {
            get { return myRotation; }

            // The sine and cosine are cached here, so Rotation must be changed only through this
            // setter, never through myRotation.
            set {
                myRotation = value;
                myCosOfRotation = (float) Math.Cos(value);
                mySinOfRotation = (float) Math.Sin(value);
            }
        }

        private XYPointFloat myTranslation = new XYPointFloat();
        private XYPointFloat myRotationOrigin = new XYPointFloat();
        private float myCosOfRotation = 1;

        /// <summary>
        ///   Initializes a new transform that has an unitary rotation component and no translation component.
        /// </summary>
        public Transform() {
            myTranslation.X = 0.0f;
            myTranslation.Y = 0.0f;

            myRotationOrigin.X = 0.0f;
            myRotationOrigin.Y = 0.0f;
        }

        /// <summary>
        ///   Applies the transforms of the object to a point.
        /// </summary>
        ///
        /// <param name="arg"> The point to transform. </param>
        ///
        /// <returns>
        ///   The transformed point.
        /// </returns>
        public XYPointFloat apply(XYPointFloat arg) {
            // Translation is added before rotating, and the rotation is about myRotationOrigin.
            // That origin stays at (0,0) in the code shown.
            var result = arg;

            // apply translation
            result += myTranslation;

            // apply rotation
            if (myRotation != 0.0) {
                float originX = myRotationOrigin.X;
                float originY = myRotationOrigin.Y;
                float pointRelativeOriginX = result.X - originX;
                float pointRelativeOriginY = result.Y - originY;
                result.X = pointRelativeOriginX * myCosOfRotation - pointRelativeOriginY * mySinOfRotation + originX;
                result.Y = pointRelativeOriginY * myCosOfRotation + pointRelativeOriginX * mySinOfRotation + originY;
            }

            return result;
        }

        /// <summary>
        ///   Applies the reverse of the transform to a point.
        /// </summary>
        ///
        /// <param name="arg"> The point to transform. </param>
        ///
        /// <returns>
        ///   The transformed point. 
        /// </returns>
        public XYPointFloat applyReverse(XYPointFloat arg) {
            var result = arg;

            // apply rotation
            if (myRotation != 0.0) {
                float originX = myRotationOrigin.X;
                float originY = myRotationOrigin.Y;
                float pointRelativeOriginX = result.X - originX;
                float pointRelativeOriginY = result.Y - originY;
                // This is the inverse rotation. It uses the same cosine and the negated sine, and
                // runs before the translation is removed, in the reverse of the order used by
                // apply().
                result.X = pointRelativeOriginX * myCosOfRotation - pointRelativeOriginY * -mySinOfRotation + originX;
                result.Y = pointRelativeOriginY * myCosOfRotation + pointRelativeOriginX * -mySinOfRotation + originY;
            }

            // apply translation
            result -= myTranslation;

            return result;
        }
    }

    /// <summary>
    ///   A cubic polynomial that may be used to interpolate between two specified points.
    /// </summary>
    ///
    /// <remarks>
    ///   The polynomial passes through points (0,0), and through (X, Y) where X and Y are
    ///   arguments to init(), which must be called first. Note that you must have Y &gt;= 0.
    ///   Finally, the derivative at point 0 is slopeAtOrigin, and the derivative at the
    ///   point (X,Y) is slopeAtPoint.
    /// </remarks>
    internal struct CubicPolynomial {
        #region member variables

        private float myA;
        private float myB;
        private float myC;
        private float myD;
        #endregion

        /// <summary>
        ///   See class comments.
        /// </summary>
        ///
        /// <param name="argPoint"> . </param>
        /// <param name="argSlopeAtPoint"> . </param>
        /// <param name="argSlopeAtOrigin"> . </param>
        public void init(XYPointFloat argPoint, float argSlopeAtPoint, float argSlopeAtOrigin) {
            float x = argPoint.X;
            float x2 = x * x;
            float x3 = x2 * x;

            float y = argPoint.Y;
            float d = argSlopeAtOrigin;
            float k = argSlopeAtPoint;

            // These coefficients come from p(x) = A x^3 + B x^2 + C x + D with p(0) = 0, p'(0) =
            // d, p(x) = y and p'(x) = k. Example: x = 1, y = 0, d = 1, k = -1 gives A = 0, B = -1,
            // C = 1, so p = x - x^2. An x of zero divides by zero and leaves the coefficients
            // non-finite.
            myA = (k + d) / x2 - 2 * y / x3;
            myB = (k - d - 3 * myA * x2) / (2 * x);
            myC = d;
            myD = 0.0f;
        }

        /// <summary>
        ///   Computes the point on the polynomial at a given x-position.
        /// </summary>
        ///
        /// <param name="argX"> . </param>
        ///
        /// <returns>
        ///   The point on the polynomial at a given x-position.
        /// </returns>
        public float computeY(float argX) {
            float y = ((myA * argX + myB) * argX + myC) * argX + myD;

            return y;
        }

        /// <summary>
        ///   Computes the derivative of the polynomial at a given x-position.
        /// </summary>
        ///
        /// <param name="argX"> . </param>
        ///
        /// <returns>
        ///   The derivative at the given x-position.
        /// </returns>
        public float computeYPrime(float argX) {
            float yPrime = (3 * myA * argX + 2 * myB) * argX + myC;

            return yPrime;
        }
    }


    /// <summary>
    ///   A cubic polynomial curve that starts and ends at the specified points, and between
    ///   those points has a shape that is continuously changing and defined by a polynomial.
    /// </summary>
    internal class CubicArcSegment2D {
        #region Member variables

        private readonly CubicPolynomial myPolynomial;

        /// <summary>
        ///   The number of nodes that are precalculated in order to mitigate the high cost
        ///   of arc length calculations.
        /// </summary>
        private const int NUM_NODES = 65;

        private readonly XYPointFloat myStartPoint;
        private readonly XYPointFloat myEndPoint;
        private readonly float myStartAngle;
        private readonly float myEndAngle;
        private readonly Transform myTransform = new Transform();

        /// <summary>
        ///   See class comments.
        /// </summary>
        private readonly float[] myXNodes = new float[NUM_NODES];

        /// <summary>
        ///   See class comments.
        /// </summary>
        private readonly float[] myYNodes = new float[NUM_NODES];

        /// <summary>
        ///   Running totals of the distance between <see cref="myXNodes" /> and <see
        ///    cref="myYNodes" />.
        /// </summary>
        private readonly float[] myRunningLengths = new float[NUM_NODES];
        #endregion

        /// <summary>
        ///   Initializes a new instance of the <see cref="CubicArcSegment2D" /> class.
        /// </summary>
        public CubicArcSegment2D() { }

        /// <summary>
        ///   Initializes a new instance of the <see cref="CubicArcSegment2D" /> class.
        /// </summary>
        /// <param name="argStart"> . </param>
        /// <param name="argEnd"> . </param>
        /// <param name="argStartAngle"> Angle of the gradient at the start of the curve.
        ///    </param>
        /// <param name="argEndAngle"> Angle of the gradient at the end of the curve. </param>
        public CubicArcSegment2D(XYPointFloat argStart, XYPointFloat argEnd, float argStartAngle, float argEndAngle) {
            myStartPoint = argStart;
            myEndPoint = argEnd;
            myStartAngle = argStartAngle;
            myEndAngle = argEndAngle;

            // Translate the start point to the origin
            myTransform.Translation = myStartPoint * -1;

            // Compute the angle between the diameter and the start-point-to-end-point vector


            var diameterAngle = (float) ((Math.PI / 2.0) - (myEndAngle + ((Math.PI - myEndAngle + myStartAngle) / 2.0)));

            myTransform.Rotation = diameterAngle;

            XYPointFloat newEndPoint = myTransform.apply(myEndPoint);

            // Get the angles of the tangents at the end points + rotation angle difference
            float slopeAtOrigin = (float) Math.Tan(myStartAngle + myTransform.Rotation);
            // This is valid only because of the rotation above. It turns both tangents into equal
            // and opposite slopes in the rotated frame.
            float slopeAtEndPoint = -slopeAtOrigin;

            // Derive the cubic polynomial that'll help us find points on the curve.
            myPolynomial.init(newEndPoint, slopeAtEndPoint, slopeAtOrigin);

            // This data will be useful later when we need to perform hit tests - i.e. when
            // the start point of the next arc segment comes along and we need to figure out
            // sooner rather than later where on the curve it's going to intersect
            myXNodes[0] = 0.0f;
            myYNodes[0] = 0.0f;
            myRunningLengths[0] = 0.0f;

            // The 65 nodes give 64 equal x steps. If the rotated end point has negative x, the
            // steps are negative. The running lengths still grow, because only the square of
            // deltaX is used.
            float deltaX = newEndPoint.X / (NUM_NODES - 1);
            float deltaXSquared = deltaX * deltaX;
            float x = deltaX;

            for (var i = 1; i < NUM_NODES; ++i) {
                myXNodes[i] = x;
                myYNodes[i] = myPolynomial.computeY(x);

                // Distance travelled along line
                float deltaY = myYNodes[i] - myYNodes[i - 1];

                // Each node adds the straight chord to the previous node. Length is therefore a
                // polyline estimate that can only fall short of the true arc length.
                float lineLength = (float) Math.Sqrt(deltaXSquared + (deltaY * deltaY));
                myRunningLengths[i] = myRunningLengths[i - 1] + lineLength;

                x += deltaX;
            }
        }

        /// <summary>
        ///   Gets length.
        /// </summary>
        public float Length {
            // This reads the last cumulative node, so it is the whole sampled length from start to
            // end.
            get { return myRunningLengths[myRunningLengths.Length - 1]; }
        }

        /// <summary>
        ///   Computes a point on the curve.
        /// </summary>
        ///
        /// <param name="argT">
        ///   Distance along the curve from its start.
        /// </param>
        ///
        /// <returns>
        ///   The point on the curve at a certain t.
        /// </returns>
        public XYPointFloat evaluateAt(float argT) {
            // The x found by distance is fed to the polynomial to get y. The point is then taken
            // back into the caller's frame.
            float xx = getRotatedX(argT);

            float yy = myPolynomial.computeY(xx);

            var result = new XYPointFloat(xx, yy);

            return myTransform.applyReverse(result);
        }

        /// <summary>
        /// This is a binary search over the running lengths, which never decrease. It maps a
        /// distance along the curve to an x in the rotated frame. An exact hit returns the node's x
        /// directly. Otherwise it interpolates linearly between the two bracketing nodes.
        /// </summary>
        private float getRotatedX(float argT) {
            long guessIndex = 0;
            long limitIndex = NUM_NODES - 1;

            while ((limitIndex - guessIndex) > 1) {
                long testIndex = (limitIndex + guessIndex) / 2;
                float testValue = myRunningLengths[testIndex];
                if (argT < testValue) {
                    limitIndex = testIndex;
                }
                else if (argT > testValue) {
                    guessIndex = testIndex;
                }
                else {
                    return myXNodes[testIndex];
                }
            }

            float lengthValue1 = myRunningLengths[guessIndex];
            float lengthValue2 = myRunningLengths[limitIndex];
            float x1 = myXNodes[guessIndex];
            float x2 = myXNodes[limitIndex];
            // Example: lengths 2.0 and 3.0, argT 2.5 and node x values 1.0 and 1.5 give fraction
            // 0.5 and x 1.25. An argT below 0 or above Length extrapolates from the first or last
            // pair.
            float fraction = (argT - lengthValue1) / (lengthValue2 - lengthValue1);
            float newXDelta = fraction * (x2 - x1);
            float newX = x1 + newXDelta;

            return newX;
        }

        /// <summary>
        ///   Calculates the direction of the curve at a specified point on the curve relative
        ///   to the X-axis.
        /// </summary>
        ///
        /// <param name="argT">
        ///   Distance along the curve from its start.
        /// </param>
        ///
        /// <returns>
        ///   The specified angle between the X-axis and the tangent at the point on the curve.
        /// </returns>
        public float getGradientAngleAt(float argT) {
            // Atan2 with a run of 1 gives the tangent angle in the rotated frame, within (-pi/2,
            // pi/2). Subtracting the rotation maps it back to the caller's frame.
            float atan2 = (float) (Math.Atan2(myPolynomial.computeYPrime(getRotatedX(argT)), 1) -
                                   myTransform.Rotation);
            // When the curve runs toward negative x in the rotated frame, the tangent from the
            // slope points backwards. Adding a half turn turns it into the direction of travel.
            if (myTransform.apply(myEndPoint).X < myTransform.apply(myStartPoint).X) {
                atan2 -= (float) Math.PI;
                atan2 = reduceAngleRadians(atan2);
            }

            return atan2;
        }

        /// <summary>
        /// This shifts by at most one full turn in either direction, toward the range [-pi, pi).
        /// That is enough for a single subtraction of pi from an angle produced above.
        /// </summary>
        private static float reduceAngleRadians(float argAngle) {
            if (argAngle >= -1 * Math.PI && argAngle < Math.PI) {
                return argAngle;
            }

            var angle = argAngle;

            if (angle < -1 * Math.PI) {
                angle += (float) (2 * Math.PI);
            }

            if (angle >= Math.PI) {
                angle -= (float) (2 * Math.PI);
            }

            return angle;
        }
    }
}

namespace BelveTor.Model.Common.AnnotationType
{
    /// <summary>A point of an annotation, in image pixels.</summary>
    public class AnnotationPoint
    {
        public float x;
        public float y;
    }

    /// <summary>An edge found by a tool: where it is and the direction it faces.</summary>
    public class AnnotationEdge
    {
        public AnnotationPoint location = new AnnotationPoint();
        public float angleDegree;
    }

    /// <summary>A measured object width: its centre, width, direction and polarity.</summary>
    public class AnnotationObjectWidth
    {
        public AnnotationPoint center = new AnnotationPoint();
        public float width;
        public float angleDegree;
        public int polarity;
    }
}

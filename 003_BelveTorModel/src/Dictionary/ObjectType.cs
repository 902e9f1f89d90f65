namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// The kind of a device dictionary value. The number is what the sensor's reference lists
    /// carry: a pass/fail node is sent as 5 (Boolean). Several screens name one kind differently
    /// (Int32, Integer32Value); those names are aliases of the one member.
    /// </summary>
    public enum ObjectType
    {
        Unknown = 0,
        Integer16 = 1,
        Integer32 = 2,
        Uint16 = 3,
        Uint32 = 4,
        Boolean = 5,
        Float,
        Double,
        Degree,
        String,
        Enumeration,
        ENUM_LIST,
        BooleanEvent,
        BYTE_ARRAY,
        Array,
        Integer32List,
        FloatList,
        FLOATPOINT_LIST,
        Point,
        EdgeList,
        Line,
        Circle,
        Aggregate,
        AggregateList,
        DOUBLE_RANGE,
        FLOAT_RANGE,
        INTEGER32_RANGE,
        NodeReference,
        Histogram,
        XMLFILE,
        ROI2D,
        ROI2D_OVAL,
        ROI2D_LIST,
        BeadROI,
        PathROI,
        MeasureOperand,
        FloatStatisticsValue,
        Integer32StatisticsValue,

        Int16 = Integer16,
        Int32 = Integer32,
        Integer32Value = Integer32,
        UInt16 = Uint16,
        UInt32 = Uint32,
        FloatValue = Float,
        Int32List = Integer32List,
        PointList = FLOATPOINT_LIST,
    }
}

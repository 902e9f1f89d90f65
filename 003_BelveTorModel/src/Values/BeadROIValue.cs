using System;
using System.Globalization;
using System.Linq;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A bead region of a tool: a line through the clicked points with a width, sampled at a rate
    /// (samples per pixel). Sent as "width,sampleRate" then ';' and "x,y" for each click. The
    /// pending bead is a copy of the actual one, edited in place.
    /// </summary>
    public class BeadROIValue : DataValue<BeadROIValue.BeadROI_T>
    {
        public class SampleRate_T
        {
            public float SingleValue;
        }

        public class BeadROI_T
        {
            public int Width;
            public SampleRate_T SampleRate = new SampleRate_T();
            public XYPointFloatList Clicks = new XYPointFloatList();
        }

        public override ObjectType ObjectType
        {
            get { return ObjectType.BeadROI; }
        }

        public BeadROIValue(string textID) : base(textID)
        {
            BeadRules = new ROIBeadRules();
        }

        public ROIBeadRules BeadRules { get; set; }

        public override void SetValueFromServer(string text)
        {
            base.SetValueFromServer(text);
            PendingValue = Parse(text);
        }

        protected override string Format(BeadROI_T value)
        {
            if (value == null)
                return "";
            return string.Join(";", new[] { RecordListValue<BeadROI_T>.FormatFields(value.Width, value.SampleRate.SingleValue) }
                .Concat(value.Clicks.Select(p => RecordListValue<BeadROI_T>.FormatFields(p.X, p.Y))));
        }

        protected override BeadROI_T Parse(string text)
        {
            string[] records = text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            float[] head = RecordListValue<BeadROI_T>.ParseFields(records[0]);
            BeadROI_T bead = new BeadROI_T { Width = (int)head[0] };
            bead.SampleRate.SingleValue = head[1];
            foreach (string record in records.Skip(1))
            {
                float[] point = RecordListValue<BeadROI_T>.ParseFields(record);
                bead.Clicks.Add(new XYPointFloat(point[0], point[1]));
            }
            return bead;
        }
    }
}

using System;

namespace BelveTor.Helpers
{
    /// <summary>
    /// Maps a range of actual values onto a slider's visual range logarithmically, so that small
    /// values get as much of the slider as large ones. The actual range may start at zero or
    /// below: values are shifted to start at one before the logarithm is taken.
    /// </summary>
    public class LogScale
    {
        private readonly double _actualMin;
        private readonly double _visualMin;
        private readonly double _visualSpan;
        private readonly double _logSpan;

        public LogScale(double actualMin, double actualMax, double visualMin, double visualMax)
        {
            _actualMin = actualMin;
            _visualMin = visualMin;
            _visualSpan = visualMax - visualMin;
            _logSpan = Math.Log(actualMax - actualMin + 1);
        }

        public double ActualToVisual(double actual)
        {
            if (_logSpan == 0)
                return _visualMin;
            return _visualMin + _visualSpan * Math.Log(actual - _actualMin + 1) / _logSpan;
        }

        public double VisualToActual(double visual)
        {
            if (_visualSpan == 0)
                return _actualMin;
            return _actualMin + Math.Exp((visual - _visualMin) / _visualSpan * _logSpan) - 1;
        }
    }
}

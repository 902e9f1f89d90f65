/*
 * Wraps a byte-array parameter so a view can edit its pending bytes, push edits to the server and
 * show them as ASCII text.
 */
using System;
using System.Collections.Generic;
using BelveTor.Common.WeakEvents;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
  public class BCRResultValueViewModel : ToolParameterViewModel
  {
    private ByteArrayValue _bcrCompareString;
    private int _index;

		public BCRResultValueViewModel(DataValue bcrCompareString, DataValue bcrResultArrayValue)
			: base(bcrCompareString)
    {
			// Any DataValue other than a ByteArrayValue makes this null, and the constructor
			// throws.
			_bcrCompareString = bcrCompareString as Model.Values.ByteArrayValue;
			if (_bcrCompareString == null)
				throw new InvalidOperationException("BCRResultValueViewModel expected ByteArrayValue in contructor");
    }

    public List<Byte> ParameterValue
    {
			get { return _bcrCompareString.PendingValue; }
      set
      {
				// Compares list references, so a new list with equal bytes is still stored and
				// pushed.
				if (value == _bcrCompareString.PendingValue)
					return;

				_bcrCompareString.PendingValue = value;
				PushValueToServer("ParameterValue");
      }
    }

    public int Index
    {
      get { return _index; }
    }

    public override string Summary
    {
      // Each byte becomes one ASCII character, so bytes 65, 66 give "AB".
      get { return System.Text.Encoding.ASCII.GetString(_bcrCompareString.PendingValue.ToArray()); }
    }

  }
}

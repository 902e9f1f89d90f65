using System.ComponentModel;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A data value seen through the type of its actual value.
    /// </summary>
    public interface IDataValue<T> : INotifyPropertyChanged
    {
        T ActualValue { get; }

        DataValueState DataValueState { get; }
    }
}

namespace BelveTor.Model
{
    /// <summary>The transfer a channel is in the middle of, as the status display labels it.</summary>
    public enum ChannelSubStateType
    {
        None,
        Writing,
        TxDone,
        Busy,
        Ringing,
        Query,
        Reading,
        TxError,
        RxError,
        Nack,
    }

    /// <summary>How a channel's status field is shown: normal, or marked as a warning or an error.</summary>
    public enum FieldStateType
    {
        Normal,
        Warning,
        Error,
    }
}

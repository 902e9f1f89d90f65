namespace Utils
{
    /// <summary>
    /// An item has arrived.
    /// </summary>
    public class NewItemEventArgs<T> : ItemEventArgs<T>
    {
        public NewItemEventArgs(T item) : base(item)
        {
        }
    }
}

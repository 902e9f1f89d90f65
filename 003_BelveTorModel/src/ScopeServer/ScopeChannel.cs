namespace BelveTor.Model.ScopeServer
{
    /// <summary>
    /// One signal of the software scope: true while the code it marks is running.
    /// </summary>
    public class ScopeChannel
    {
        private volatile bool _State;

        public ScopeChannel(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool State
        {
            get { return _State; }
            set { _State = value; }
        }
    }
}

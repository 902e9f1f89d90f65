using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace BelveTor.Model.ScopeServer
{
    /// <summary>
    /// A named set of scope channels, with a count of each reason recorded by its Set... calls.
    /// Every set registers itself, so the scope server can show them all.
    /// </summary>
    public abstract class ScopeChannels
    {
        private static readonly List<ScopeChannels> _AllSets = new List<ScopeChannels>();

        private readonly List<ScopeChannel> _Channels = new List<ScopeChannel>();
        private readonly Dictionary<string, int> _ReasonCounts = new Dictionary<string, int>();

        protected ScopeChannels(string name)
        {
            Name = name;
            lock (_AllSets)
            {
                _AllSets.Add(this);
            }
        }

        public string Name { get; private set; }

        protected ScopeChannel AddChannel(string name)
        {
            ScopeChannel channel = new ScopeChannel(name);
            _Channels.Add(channel);
            return channel;
        }

        /// <summary>
        /// Counts one occurrence of the reason, named after the calling Set... method.
        /// </summary>
        protected void Record([CallerMemberName] string reason = null)
        {
            lock (_ReasonCounts)
            {
                int count;
                _ReasonCounts.TryGetValue(reason, out count);
                _ReasonCounts[reason] = count + 1;
            }
        }

        internal static void WriteAll(TextWriter writer)
        {
            lock (_AllSets)
            {
                foreach (ScopeChannels set in _AllSets)
                {
                    set.WriteTo(writer);
                }
            }
        }

        private void WriteTo(TextWriter writer)
        {
            writer.WriteLine("[" + Name + "]");
            foreach (ScopeChannel channel in _Channels)
            {
                writer.WriteLine(channel.Name + "=" + (channel.State ? 1 : 0));
            }
            lock (_ReasonCounts)
            {
                foreach (KeyValuePair<string, int> reason in _ReasonCounts)
                {
                    writer.WriteLine(reason.Key + " x" + reason.Value);
                }
            }
        }
    }
}

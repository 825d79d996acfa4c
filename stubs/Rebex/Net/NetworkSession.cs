// Stand-in for Rebex.Net.NetworkSession: what a network session shares (log writer, instance id, server and user names).
using System.Threading;

namespace Rebex.Net
{
    public abstract class NetworkSession
    {
        private static int _lastInstanceId;

        protected NetworkSession()
        {
            InstanceId = Interlocked.Increment(ref _lastInstanceId);
        }

        public ILogWriter LogWriter { get; set; }

        public int InstanceId { get; private set; }

        public string ServerName { get; protected set; }

        public int ServerPort { get; protected set; }

        public string UserName { get; protected set; }
    }
}

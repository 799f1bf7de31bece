// Stand-in for MultiTools' connectivity (Nokia.CareSuite.Connectivity): the phones attached to the host.
using System.Collections.Generic;
using Nokia.Omsi.Data;

namespace Nokia.CareSuite.Connectivity
{
    public interface IConnection
    {
    }

    public sealed class OmsiConnectionInternal : IConnection
    {
        internal OmsiConnectionInternal(string connectionId)
        {
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; }
    }

    public sealed class OmsiConnectivity
    {
        private readonly Dictionary<string, Connection> connections = new Dictionary<string, Connection>();

        /// <summary>Attaches a phone's OMSI connection under a new id.</summary>
        public OmsiConnectionInternal Attach(Connection oclConnection)
        {
            OmsiConnectionInternal connection = new OmsiConnectionInternal("OMSI" + (connections.Count + 1));
            connections.Add(connection.ConnectionId, oclConnection);
            return connection;
        }

        public Connection GetOclConnection(string connectionId)
        {
            return connections[connectionId];
        }
    }
}

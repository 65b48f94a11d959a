/*
 * Reports a lost connection with both endpoints as text and an exception. As a struct it is copied
 * whenever it is assigned or passed.
 */
namespace DordeRo.Domain.Data
{
    public struct MsgConnectionLost
    {
        public string RemoteEndpoint { get; set; }
        public string LocalEndpoint { get; set; }
        public System.Exception Error { get; set; }
    }
}

using System.Net.Sockets;

namespace SelneLin
{
    // входящий сокет клиента
    public class ConnectSocket
    {
        public Socket SocketConnect;
        public byte[] Buffer = new byte[8192];
        // принятые, еще не разобранные данные
        public string stringReceved = "";
        public ConnectionInfo ConnectMT4;
    }
}

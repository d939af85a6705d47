using System.Net.Sockets;
using System.Text;

namespace SelneLin
{
    // входящий сокет клиента
    public class ConnectSocket
    {
        public Socket SocketConnect;
        /// <summary>
        /// One read takes at most 8192 bytes. Longer messages are built up in stringReceved.
        /// </summary>
        public byte[] Buffer = new byte[8192];
        // принятые, еще не разобранные данные
        public string stringReceved = "";
        // байты UTF-8, символ может прийти в двух чтениях
        public Decoder Decoder = Encoding.UTF8.GetDecoder();
        public ConnectionInfo ConnectMT4;
    }
}

/*
 * Runs a TCP server that accepts client sockets and reads text messages from them. Each message is
 * a list of fields separated by "@@" and ended by "%%". The first field is a numeric code that
 * picks the action. Code 100 creates a ConnectionInfo and starts its asynchronous trading-server
 * login. Code 300 attaches a second socket to an existing connection as its tick channel. Code 101
 * turns the fields into a trade request. Codes 154 and 900 answer a tick and close the connection.
 * Accepted sockets and connections are shared with ConnectionInfo through CommonMig.ListSocket and
 * CommonMig.ListConnectSocket. Start must be called once after construction.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;
using System.Windows.Forms;
using TradingAPI.MT4Server;
using System.Globalization;



namespace SelneLin
{
    public class AsynchronousIoServer
    {

        /// <summary>
        /// Created by SetupServerSocket. If socket creation fails it stays null, and if Bind fails
        /// it stays unbound.
        /// </summary>
        private Socket ServerSocket;
        int _port = 33000;
        int type_connect = 0;

        public FormMainConnect main_form;

        /// <summary>
        /// Only stores the settings; no socket is opened until Start is called.
        /// </summary>
        public AsynchronousIoServer(int varport, int var_type_connect)
        {
            _port = varport;
            type_connect = var_type_connect;

        }

        /// <summary>
        /// Binds to IPAddress.Any on _port so that every local interface is served. A failure is
        /// only logged, so the caller sees no exception from here.
        /// </summary>
        private void SetupServerSocket()
        {
            // слушаем на всех интерфейсах
            IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            
            IPAddress iPHostAddress = IPAddress.Any;

            IPEndPoint endPoint = new IPEndPoint(iPHostAddress, _port);


            // Создаем поток сервера, назначаем порт и настройки по умалчанию.
            try
            {
                // The address family comes from IPAddress.Any, which is IPv4, so only IPv4 clients
                // can connect.
                ServerSocket = new Socket(endPoint.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                ServerSocket.Bind(endPoint);

                // Прослушивает входящие подключения.
                // Указанное число - количество входящих подключений ожидается.
                ServerSocket.Listen(int.MaxValue);
            }
            catch (Exception ee)
            {
                CommonMig.AddLogString("Error open Bind socket (6) " + ee.Message);
                return;
            }
        }

        /// <summary>
        /// Posts ten BeginAccept calls at once, and each AcceptCallback posts a new one, so up to
        /// ten accepts stay pending. If SetupServerSocket failed, BeginAccept throws on the null or
        /// unbound socket, and the catch below only logs it.
        /// </summary>
        public void Start()
        {
            // Настройка сокета сервера
            try
            {
                // Настройка сокета сервера
                SetupServerSocket();

                // Начинаем прослушивание подключений
                for (int i = 0; i < 10; i++)
                    ServerSocket.BeginAccept(new AsyncCallback(AcceptCallback), ServerSocket);
            }
            catch (Exception ef)
            {
                CommonMig.AddLogString("Error open BeginAccept socket (7) " + ef.Message);
                return;
            }

        }

        //=============================================================================================

        private void AcceptCallback(IAsyncResult result)
        {

            // Created before the try so that both catch blocks can pass it to CloseSocket. If
            // EndAccept throws, SocketConnect is still unset and CloseSocket only removes the
            // entry from the list.
            ConnectSocket conn = new ConnectSocket();
            try
            {
                // По отдачи AsyncState параметр, мы получаем серверный сокет 
                Socket listener = (Socket)result.AsyncState;

                // снова ожидаем подключения (до EndAccept, чтобы сбой приема его не отменил)

                ServerSocket.BeginAccept(
                    new AsyncCallback(AcceptCallback),
                                       result.AsyncState);

                // завершили прием
                conn.SocketConnect = listener.EndAccept(result);

                // Добавляем подключенный сокет  к коллекции чтобы группу  управлять ими позже
                lock (CommonMig.ListSocket)
                {
                    // The list is locked because accept callbacks run on pool threads at the same
                    // time.
                    CommonMig.ListSocket.Add(conn);
                }

                // начали извлечения данных
                conn.SocketConnect.BeginReceive(conn.Buffer, 0, conn.Buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallback), conn);

                CommonMig.AddLogString( "Connect socket ");

            }
            catch (SocketException e1)
            {
                // Closes just this accepted socket; the listener and the other pending accepts
                // keep working.
                CloseSocket(conn);

                CommonMig.AddLogString("Socket exception Receive (2) " + e1.SocketErrorCode);
            }
            catch (Exception e1)
            {
                CloseSocket(conn);

                CommonMig.AddLogString("Exception:(3)  " + e1);
            }
        }

        /// <summary>
        /// Handles one completed read for one socket. It appends the decoded text to that socket's
        /// buffer and peels off every complete "%%"-ended message, dispatching each by its code.
        /// The finally block then posts the next read, but only once the socket is bound to a
        /// ConnectionInfo that is not closing.
        /// </summary>
        private void ReceiveCallback(IAsyncResult result)
        {
            // The ConnectSocket is the state passed to BeginReceive, and its ConnectMT4 is set by
            // code 100 or 300. While the socket is unbound it is null.
            ConnectSocket CallBackConnect = (ConnectSocket)result.AsyncState;
            // выводим данные

            ConnectionInfo connection = CallBackConnect.ConnectMT4;
            // Locks the same object that connectMT4Quote_OnQuote locks for the tick socket, so
            // tick sends and receive handling on that socket do not overlap.
            lock (CallBackConnect)
            {

                try
                {

                    // с сокета получить нечего 
                    if (CallBackConnect == null)
                    {
                        return;
                    }

                    int bytesRead = 0;
                    try
                    {
                        // A failed EndReceive leaves bytesRead at 0, so it is handled the same way
                        // as the client closing the socket.
                        bytesRead = CallBackConnect.SocketConnect.EndReceive(result);
                    }
                    catch (Exception ed)
                    {
                        CommonMig.AddLogString("connection.SocketConnect.EndReceive (3) " + ed.Message);
                    }

                    // The return still runs the finally block. CloseConnection sets keyClose to 1,
                    // so no new read is posted. An unbound socket gets no new read and stays in
                    // CommonMig.ListSocket.
                    if (bytesRead == 0)
                    {
                        // клиент закрыл сокет
                        if (connection != null)
                            connection.CloseConnection();
                        return;
                    }

                    char[] chars = new char[bytesRead];
                    // Decodes only the bytesRead bytes of this read into chars, using the socket's
                    // own Decoder.
                    int charsRead = CallBackConnect.Decoder.GetChars(CallBackConnect.Buffer, 0, bytesRead, chars, 0);
                    // Text builds up across callbacks. Complete messages are cut off below, and
                    // any partial tail waits for the next read.
                    CallBackConnect.stringReceved += new string(chars, 0, charsRead);

                    // первое сообщение сокета пришло не целиком: соединения еще нет, ждем остаток здесь
                    if ((connection == null) && !CallBackConnect.stringReceved.Contains("%%"))
                    {
                        // This re-post is needed here because the finally block re-posts only when
                        // connection is not null.
                        CallBackConnect.SocketConnect.BeginReceive(CallBackConnect.Buffer, 0, CallBackConnect.Buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallback), CallBackConnect);
                        return;
                    }

                    // запрос на соединение содержит пароль, его не пишем в лог
                    if ((CallBackConnect.stringReceved != "154%%") && (!CallBackConnect.stringReceved.StartsWith("100@@")))
                    {
                        CommonMig.AddLogString(CallBackConnect.stringReceved.Replace("@@", " "));
                    }

                    // вытащить список команд каждого целого сообщения
                    while (CallBackConnect.stringReceved.Contains("%%"))
                    {
                    List<string> ListData = new List<string>();
                    // The length includes the two "%%" characters. For "154%%" the index is 3 and
                    // lenMessage is 5.
                    int lenMessage = CallBackConnect.stringReceved.IndexOf("%%") + 2;

                    int pos;
                    // Walks the first message field by field. For "100@@a%%" (lenMessage 8) it
                    // collects "100", jumps over "@@", collects "a", and stops before "%%", giving
                    // ListData ["100", "a"].
                    for (pos = 0; pos < lenMessage; pos++)
                    {
                        if ((CallBackConnect.stringReceved[pos] == '%') && (CallBackConnect.stringReceved[pos + 1] == '%'))
                        {
                            break;
                        }

                        string atr = "";

                        // Copies characters until the pair starting at pos is "@@" or "%%". The
                        // pos + 2 < lenMessage bound stops it on the last character before the
                        // closing "%%".
                        while ((pos + 2 < lenMessage) && ((CallBackConnect.stringReceved[pos + 1] != '@') || (CallBackConnect.stringReceved[pos] != '@')) 
                            &&
                            ((CallBackConnect.stringReceved[pos + 1] != '%') || (CallBackConnect.stringReceved[pos] != '%')))
                        {
                            atr += CallBackConnect.stringReceved[pos];
                            pos++;
                        }
                        ListData.Add(atr);

                        // Together with the loop's own pos++, this steps past the two separator
                        // characters.
                        pos = pos + 1;
                    }

                    // все ок
                    CallBackConnect.stringReceved = CallBackConnect.stringReceved.Remove(0, lenMessage);
                    // A bare "%%" yields no fields and is skipped.
                    if (ListData.Count == 0)
                    {
                        continue;
                    }

                    // Select kod operation
                    switch (Convert.ToInt32(ListData[0]))
                    {

                            // сокет для тиков
                        case 300:
                            // ListData[1] must equal the IdentUnique that a code 100 message set
                            // earlier. Setting the local connection lets the finally block post
                            // the next read. If nothing matches, the socket is left with no
                            // pending read.
                            connection = CommonMig.ListConnectSocket.Find((x) => x.IdentUnique == Convert.ToInt32(ListData[1]));
                            if (connection != null)
                            {
                                connection.ConnectTick = CallBackConnect;
                                CallBackConnect.ConnectMT4 = connection;

                            }
                            break;

                        // запрос на соецинение связи
                        case 100:

                            // The connection is registered before its fields are parsed. If a
                            // Convert call below throws, the connection stays in the list, and
                            // because connection is now set, the finally block keeps reading.
                            connection = new ConnectionInfo();
                            connection.ConnectOrder = CallBackConnect;
                            CallBackConnect.ConnectMT4 = connection;

                            lock (CommonMig.ListConnectSocket)
                            {
                                CommonMig.ListConnectSocket.Add(connection);
                            }

                            // ListData[1] is split into host and port by CommonMig. ListData[2]
                            // and ListData[3] go to the QuoteClient, and ListData[3] must parse as
                            // an unsigned number.
                            string ip = CommonMig.GetIPServer(ListData[1]);
                            int port = CommonMig.GetPortServer(ListData[1]);

                            connection.connectMT4Quote = new QuoteClient(Convert.ToUInt32(ListData[3]), ListData[2], ip, port);


                            connection.user = ListData[3];
                            // This is the value a later code 300 message has to carry to attach
                            // its tick socket.
                            connection.IdentUnique = Convert.ToInt32(ListData[4]);
                            connection.keyClose = 0;

                            // подписываемся на события подключений и отключения
                            try
                            {
                                connection.connectMT4Quote.OnConnect += connection.OnConnectQuote;
                                connection.connectMT4Quote.OnDisconnect += connection.OnDisConnectQuote;
                                // ConnectAsync returns at once. The login result arrives in
                                // ConnectionInfo.OnConnectQuote, which replies with codes 94 to 98
                                // on success or 99 on failure.
                                connection.connectMT4Quote.ConnectAsync();
                            }
                            catch (Exception e3)
                            {
                                connection.AddLogStringConnect("connectMT4Quote.Connect (4) " + e3.Message);
                            }


                            break;

                        // закрыть все соединения
                        case 900:

                            // Closes only the connection bound to this socket: both of its client
                            // sockets and both trading clients.
                            if (connection != null)
                                connection.CloseConnection();
                            break;

                        // клиент ответил на тик
                        case 154:
                            // Answers on the order socket with "154@@%%".
                            if (connection != null)
                                connection.SetSendAnse("", 154);
                            break;

                        // запрос на исполнение ордера
                        case 101:
                            // An order request on a socket that was never bound by code 100 or 300
                            // is ignored.
                            if (connection == null)
                            {
                                break;
                            }

                                SendOrder tmp_order = new SendOrder();

                                // Field layout: [1] action, [2] ticket, [3] symbol, [5] type, [6]
                                // to [9] lots, open price, stop loss and take profit, [10]
                                // comment, [11] magic number, [12] close price, [13] slippage. [4]
                                // is not read. Numbers use invariant culture, so the decimal mark
                                // is '.'.
                                tmp_order.orderMig.Ticket = Convert.ToInt32(ListData[2]);
                                tmp_order.orderMig.Symbol = ListData[3];
                                tmp_order.orderMig.Type = (Op)Convert.ToInt32(ListData[5]);
                                tmp_order.orderMig.Lots = Convert.ToDouble(ListData[6], CultureInfo.InvariantCulture);
                                tmp_order.orderMig.OpenPrice = Convert.ToDouble(ListData[7], CultureInfo.InvariantCulture);
                                tmp_order.orderMig.StopLoss = Convert.ToDouble(ListData[8], CultureInfo.InvariantCulture);
                                tmp_order.orderMig.TakeProfit = Convert.ToDouble(ListData[9], CultureInfo.InvariantCulture);
                                tmp_order.orderMig.Comment = ListData[10];

                                tmp_order.orderMig.MagicNumber = Convert.ToInt32(ListData[11]);
                                tmp_order.orderMig.ClosePrice = Convert.ToDouble(ListData[12], CultureInfo.InvariantCulture);
                                tmp_order.slippage = Convert.ToInt32(ListData[13]);

                                tmp_order.Action = (UpdateAction)Convert.ToInt32(ListData[1]);

                                // Проверять на что символ есть в наличии
                                if (connection.connectMT4Quote.GetQuote(tmp_order.orderMig.Symbol) == null)
                                {
                                    string meserr = "Symbol not found " + tmp_order.orderMig.Symbol;
                                    connection.AddLogStringConnect(meserr);
                                    tmp_order.orderMig.Comment = meserr;
                                    connection.SetSendAnse(connection.GetTextOrder(tmp_order), 196);
                                    break;
                                }

                                connection.AddLogStringConnect(" new_order " + tmp_order.ToString());                                

                                // Queued with a send time so that ControlOrder can expire it 5
                                // seconds later, unless Quote_OnOrderUpdate removes it first on a
                                // matching update.
                                connection.ListSendOrder.Add(tmp_order);
                                tmp_order.TimeMove = DateTime.Now;

                                try
                                {
                                    switch (tmp_order.Action)
                                    {
                                        case UpdateAction.PositionOpen:
                                        case UpdateAction.PendingOpen:
                                            // A zero open price means a market order: slippage is
                                            // raised to 1000, and GetPriceOpen puts in the current
                                            // Ask for Buy or Bid for Sell.
                                            if (tmp_order.orderMig.OpenPrice == 0)
                                            {
                                                tmp_order.slippage = 1000;
                                            }
                                            
                                            tmp_order.orderMig.OpenPrice = connection.GetPriceOpen(tmp_order);

                                            connection.connectMT4Order.OrderSendAsync(tmp_order.orderMig.Symbol, tmp_order.orderMig.Type, tmp_order.orderMig.Lots, tmp_order.orderMig.OpenPrice, tmp_order.slippage,
                                            tmp_order.orderMig.StopLoss, tmp_order.orderMig.TakeProfit, tmp_order.orderMig.Comment, tmp_order.orderMig.MagicNumber, DateTime.MinValue);
                                            break;
                                        case UpdateAction.PendingClose: // удаление ордера
                                            {
                                                connection.connectMT4Order.OrderDeleteAsync(tmp_order.orderMig.Ticket, tmp_order.orderMig.Type, tmp_order.orderMig.Symbol, tmp_order.orderMig.Lots, tmp_order.orderMig.OpenPrice);
                                                break;
                                            }
                                        // Same rule for closing with a zero price. GetPriceClose
                                        // fills in the price only when the symbol is in
                                        // ListSymbol, otherwise it keeps 0.
                                        case UpdateAction.PositionClose:
                                            if (tmp_order.orderMig.ClosePrice == 0)
                                            {
                                                tmp_order.slippage = 1000;
                                            }
                                            
                                            tmp_order.orderMig.ClosePrice = connection.GetPriceClose(tmp_order);
                                            
                                            connection.connectMT4Order.OrderCloseAsync(tmp_order.orderMig.Symbol, tmp_order.orderMig.Ticket, tmp_order.orderMig.Lots, tmp_order.orderMig.ClosePrice, tmp_order.slippage);

                                             break;
                                        // Modify requests go out with the client's prices as they
                                        // are, with no price lookup.
                                        case UpdateAction.PositionModify:
                                        case UpdateAction.PendingModify:
                                            connection.connectMT4Order.OrderModifyAsync(tmp_order.orderMig.Type, tmp_order.orderMig.Ticket, tmp_order.orderMig.OpenPrice, tmp_order.orderMig.StopLoss, tmp_order.orderMig.TakeProfit, DateTime.MinValue);
                                            break;
                                    }
                                }
                                catch (SocketException esd)
                                {
                                    connection.AddLogStringConnect("Order send exception: " + esd.SocketErrorCode);
                                    connection.SetSendAnse("Order send exception: " + esd.SocketErrorCode, 50);
                                }
                                break;
                    }
                    }
                }
                catch (Exception e5)
                {
                    // неверное сообщение или сбой отправки ордера: пишем в лог, сервер продолжает работу
                    CommonMig.AddLogString("Exception ReceiveCallback (5) " + e5.Message);
                }
                finally
                {
                    // опять ожидаем данные
                    if (connection != null)
                        if (connection.keyClose == 0)
                            try
                            {
                                // Posts the next read only while the connection is open, so after
                                // CloseConnection no more data is read from this socket.
                                CallBackConnect.SocketConnect.BeginReceive(CallBackConnect.Buffer, 0, CallBackConnect.Buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallback), CallBackConnect);
                            }
                            catch (Exception erbt)
                            {
                                connection.AddLogStringConnect("BeginReceive error (1)  " + erbt.ToString());
                                // If the next read cannot be posted, the whole connection is
                                // closed, including its other socket.
                                connection.CloseConnection();
                            }
                }
            }

        }

        //=============================================================================================

        public void CloseSocket(ConnectSocket var_Socket)
        {
            // In this file it is called only from AcceptCallback's failure handlers. The list
            // removal here is not locked.
            CommonMig.AddLogString("CloseSocket ");

            if (var_Socket.SocketConnect != null)
                var_Socket.SocketConnect.Close();
            CommonMig.ListSocket.Remove(var_Socket);
        }

        //=============================================================================================
    }
}

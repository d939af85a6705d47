/*
 * Keeps the per-client state for one session: the order socket that sent code 100, the optional
 * tick socket from code 300, the quote and order clients, the requests that are waiting for an
 * answer, and a cache of symbols. After login, OnConnectQuote fills the symbol cache, subscribes
 * to quotes and order updates, and sends the client its account, symbols and orders. After that,
 * connectMT4Quote_OnQuote streams ticks and account changes to the tick socket.
 * Quote_OnOrderUpdate forwards each order update and clears the matching request, and ControlOrder
 * expires requests that got no answer. The keyClose flag set by CloseConnection stops reconnects,
 * tick forwarding and further reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using TradingAPI.MT4Server;
using System.Globalization;
using System.Windows.Forms;



namespace SelneLin
{
    /// <summary>
    /// One instance per client session. It is created by AsynchronousIoServer for code 100 and
    /// found again by IdentUnique for code 300.
    /// </summary>
    public class ConnectionInfo
    {
        /// <summary>
        /// Every SetSendAnse reply is written to this socket, so it must be set before any reply is
        /// sent.
        /// </summary>
        public ConnectSocket ConnectOrder;
        /// <summary>
        /// Ticks and USERINFO frames go here. This stays null until a code 300 message arrives, and
        /// until then ticks are dropped.
        /// </summary>
        public ConnectSocket ConnectTick;


        /// <summary>
        /// Created by the server before the login starts.
        /// </summary>
        public QuoteClient connectMT4Quote;
        /// <summary>
        /// Stays null until OnConnectQuote succeeds, and is created again on every successful
        /// connect.
        /// </summary>
        public OrderClient connectMT4Order;

        /// <summary>
        /// Only counted up, once per tick forwarded for a cached symbol.
        /// </summary>
        public int Count_tick;

        // ордера, ожидающие ответа сервера
        public List<SendOrder> ListSendOrder;
        // символы сервера
        public List<SymbolMT4> ListSymbol;

        public int IdentUnique = 0;
        public string user = "";

        // счетчики для сообщений USERINFO
        public double CompareAccountFreeMargin = -1;
        /// <summary>
        /// The -1 start values force the first USERINFO to be sent. For example, with equity 0 the
        /// difference is 1, which is greater than 0.01.
        /// </summary>
        public double CompareAccountEquity = -1;

        // флаг что надо закрыть соединение
        public int keyClose = 0;

        /// <summary>
        /// The lists start with room for 1024 entries. Count_tick starts at 0 for a new session.
        /// </summary>
        public ConnectionInfo()
        {
            ListSendOrder = new List<SendOrder>(1024);
            ListSymbol = new List<SymbolMT4>(1024);
            Count_tick = 0;
        }

        // закрыть соединение
        public void CloseConnection()
        {
           
            // Tears down the session; CloseConnection can be reached from a read failure, a closed
            // socket or code 900.
            CommonMig.AddLogString("CloseConnection ");

            // Set first so that a disconnect event raised while the clients shut down does not
            // start the reconnect in OnDisConnectQuote, and so the server posts no more reads.
            keyClose = 1;

            // закрываем соединение с торговым сервером
            if (connectMT4Order != null)
            {
                connectMT4Order.Disconnect();
            }
            // закрываем соединение с торговым сервером
            if (connectMT4Quote != null)
            {
                connectMT4Quote.Disconnect();
            }

            // закрываем входщий сокет
            if (ConnectOrder != null)
            {
                ConnectOrder.SocketConnect.Close();
                CommonMig.ListSocket.Remove(ConnectOrder);
            }
            // закрываем входщий сокет
            if (ConnectTick != null)
            {
                ConnectTick.SocketConnect.Close();
                CommonMig.ListSocket.Remove(ConnectTick);
            }

            // удалем из списка коннекторов
            lock (CommonMig.ListConnectSocket)
            {
                // Removing the connection means code 300 messages can no longer find it.
                CommonMig.ListConnectSocket.Remove(this);
            }
        }


        // проверка ордеров на таймаут
        public void ControlOrder()
        {
            // Goes through the list from the end so that removing an item does not shift the
            // entries not yet checked.
            int max;
            SendOrder item;
            string textend;

            max = ListSendOrder.Count - 1;
            for (int i = max; i >= 0; i--)
            {
                item = ListSendOrder[i];
                // время отправки не присвоено, пропускаем
                if (item.TimeMove == DateTime.MinValue)
                {
                    // Entries with no send time never expire.
                    continue;
                }

                // Время закрытия таймаута - 5 секунд
                if (DateTime.Now > item.TimeMove.AddSeconds(5))
                {
                    AddLogStringConnect("tmp_order.SaveError  " + item.ToString());
                    // A non-empty result is sent back as a 196 reply with the text in the order
                    // comment. With an empty result the request is dropped without a reply.
                    textend = item.SaveError("", this);
                    if (textend != "")
                    {
                        item.orderMig.Comment = textend;
                        AddLogStringConnect("Error  " + textend);
                        // ответ в сокет
                        SetSendAnse(GetTextOrder(item), 196);
                    }
                    ListSendOrder.Remove(item);
                }
            }
        }

        /// <summary>
        /// Fills in a market close price for a zero ClosePrice: Bid for a Buy and Ask for a Sell,
        /// because a position closes on the opposite side. The symbol must be in ListSymbol, and
        /// other types keep 0.
        /// </summary>
        public double GetPriceClose(SendOrder var_order)
        {
            if (var_order.orderMig.ClosePrice == 0)
            {
                SymbolMT4 tmp_symbol = ListSymbol.Find((x) => x.Symbol == var_order.orderMig.Symbol);

                if (tmp_symbol != null)
                {
                    if (var_order.orderMig.Type == Op.Buy)
                    {
                        return connectMT4Quote.GetQuote(var_order.orderMig.Symbol).Bid;

                    }
                    if (var_order.orderMig.Type == Op.Sell)
                    {
                        return connectMT4Quote.GetQuote(var_order.orderMig.Symbol).Ask;
                    }
                }
            }

            return var_order.orderMig.ClosePrice;

        }

        /// <summary>
        /// Fills in a market open price for a zero OpenPrice: Ask for a Buy and Bid for a Sell.
        /// Unlike the close version it does not check ListSymbol, and pending types keep 0.
        /// </summary>
        public double GetPriceOpen(SendOrder var_order)
        {
            if (var_order.orderMig.OpenPrice == 0)
            {

                if (var_order.orderMig.Type == Op.Buy)
                {
                    return connectMT4Quote.GetQuote(var_order.orderMig.Symbol).Ask;

                }
                if (var_order.orderMig.Type == Op.Sell)
                {
                    return connectMT4Quote.GetQuote(var_order.orderMig.Symbol).Bid;
                }
            }

            return var_order.orderMig.OpenPrice;

        }

        public void SetSendAnse(string txt, int kod)
        {
            // Builds a reply frame such as "196@@text%%". The code is first so the client can tell
            // replies apart, and the result of the send is ignored.
            SendString(Convert.ToString(kod) + "@@" + txt + "%%", ConnectOrder.SocketConnect);
        }

        public void AddLogStringConnect(string txt)
        {
            // Pads the user to 12 characters so that log lines from different sessions line up.
            CommonMig.AddLogString(user.PadRight(12) + txt);
        }

        /// <summary>
        /// Waits 1 second and logs in again unless the session is closing. A successful reconnect
        /// runs OnConnectQuote again.
        /// </summary>
        public void OnDisConnectQuote(object sender, DisconnectEventArgs args)
        {

            AddLogStringConnect("OnDisConnectQuote");

            // если соединение не разорвано
            if (keyClose == 0)
            {
                Thread.Sleep(1000);
                connectMT4Quote.ConnectAsync();
            }

        }

        // send string
        public bool SendString(string sendStr, Socket SendSocket)
        {
            byte[] bytes;

            if (SendSocket == null)
            {
                // Returns false with no log for a missing or disconnected socket.
                return false;
            }

            if (!SendSocket.Connected)
            {
                return false;
            }

            try
            {
                // Sends to one socket are serialized, because replies and ticks come from
                // different event threads and frames must not mix.
                Monitor.Enter(SendSocket);


                int count_send;
                count_send = 0;

                // отправляем байты UTF-8, счет отправленного - в байтах
                bytes = Encoding.UTF8.GetBytes(sendStr);
                int pos_send = 0;

                int count_step;

                count_step = 0;

                try
                {
                    do
                    {
                        count_step++;

                        // отправляем в сокет
                        try
                        {
                            count_send = 0;
                            // Waits up to 1000 microseconds (1 ms) for the socket to become
                            // writable. If it does not, nothing is sent on this step.
                            if (SendSocket.Poll(1000, SelectMode.SelectWrite))
                            {
                                count_send = SendSocket.Send(bytes, pos_send, bytes.Length - pos_send, SocketFlags.None);
                            }
                        }
                        catch (Exception ed) // When a call has timed-out - или ошибка связи
                        {
                            count_send = 0;

                            AddLogStringConnect("SendSocket (1)  " + ed.ToString());
                            return false;
                        }

                        // After a partial or empty send it pauses 1 ms before trying again, so a
                        // stalled socket is tried at most about 1001 times.
                        if (count_send < bytes.Length - pos_send)
                        {
                            Thread.Sleep(1);
                        }

                        pos_send += count_send;

                    } while ((pos_send < bytes.Length) && (SendSocket != null) && (SendSocket.Connected) && (count_step <= 1000));


                    // Hitting the step limit is reported as a failure and logged.
                    if (count_step > 1000)
                    {
                        AddLogStringConnect("count_send > 1000");
                        return false;
                    }
                    return true;
                }
                catch (Exception ec)
                {
                    string mes = "Send error (7) " + ec.Message;
                    AddLogStringConnect(mes);
                    return false;
                }
            }
            finally
            {
                Monitor.Exit(SendSocket);
            }
        }

        // отправка тиков и информации об аккаунте клиенту
        public void connectMT4Quote_OnQuote(object sender, QuoteEventArgs args)
        {
            // Ticks are dropped after close or before a tick socket is attached and connected.
            if (keyClose == 1)
            {
                return;
            }

            if (ConnectTick == null)
            {
                return;
            }

            if (ConnectTick.SocketConnect == null)
            {
                return;
            }


            if (!ConnectTick.SocketConnect.Connected)
            {
                return;
            }

            QuoteClient qc = (QuoteClient)sender;



            // Locks the same ConnectSocket that ReceiveCallback locks, so a tick frame is not
            // written while that socket's message is being handled.
            lock (ConnectTick)
            {
                SymbolMT4 tmp_symbol;

                // если надо отправить информацию об аккаунте
                if ((Math.Abs(qc.AccountEquity - CompareAccountEquity) > 0.01)
                   ||
                   (Math.Abs(qc.AccountFreeMargin - CompareAccountFreeMargin) > 0.01)
                   )
                {
                    string ss = "USERINFO@@" + Convert.ToString(qc.AccountEquity, CultureInfo.InvariantCulture) + "@@" + Convert.ToString(qc.AccountFreeMargin, CultureInfo.InvariantCulture) + "%%";

                    SendString(ss, ConnectTick.SocketConnect);
           
                    // Checked again because CloseConnection can run from another thread while the
                    // send is blocked.
                    if (keyClose == 1)
                    {
                        return;
                    }

                    CompareAccountEquity = qc.AccountEquity;
                    CompareAccountFreeMargin = qc.AccountFreeMargin;
                
                }

                // ищем символ
                tmp_symbol = ListSymbol.Find((x) => x.Symbol == args.Symbol);

                if (tmp_symbol != null)
                {
                    tmp_symbol.Ask = args.Ask;
                    tmp_symbol.Bid = args.Bid;

                    // кол тиков
                    Count_tick++;

                    // отправляем тик
                    string s = args.Symbol + "@@" + Convert.ToString(args.Bid, CultureInfo.InvariantCulture) + "@@" + Convert.ToString(args.Ask, CultureInfo.InvariantCulture) + "%%";
                    SendString(s, ConnectTick.SocketConnect);

                    if (keyClose == 1)
                    {
                        return;
                    }
                }
            }
        }

        // информация ордера
        public string GetTextOrderSmall(Order order)
        {
            // Builds 15 fields in a fixed order, each followed by "@@". Open and close times
            // become Unix timestamps through CommonMig, and numbers use invariant culture.
            string aaa = "";
            aaa += Convert.ToString(order.Ticket) + "@@";
            aaa += order.Symbol + "@@";
            aaa += Convert.ToString((int)order.Type) + "@@";
            aaa += Convert.ToString(order.Lots, CultureInfo.InvariantCulture) + "@@";
            aaa += Convert.ToString(CommonMig.ConvertToUnixTimestamp(order.OpenTime)) + "@@";
            aaa += Convert.ToString(order.OpenPrice, CultureInfo.InvariantCulture) + "@@";
            aaa += Convert.ToString(order.StopLoss, CultureInfo.InvariantCulture) + "@@";
            aaa += Convert.ToString(order.TakeProfit, CultureInfo.InvariantCulture) + "@@";
            aaa += Convert.ToString(order.MagicNumber) + "@@";

            aaa += Convert.ToString(CommonMig.ConvertToUnixTimestamp(order.CloseTime)) + "@@";
            aaa += Convert.ToString(order.ClosePrice, CultureInfo.InvariantCulture) + "@@";
            aaa += order.Comment + "@@";
            aaa += Convert.ToString(order.Profit, CultureInfo.InvariantCulture) + "@@";
            aaa += Convert.ToString(order.Swap, CultureInfo.InvariantCulture) + "@@";
            aaa += Convert.ToString(order.Commission, CultureInfo.InvariantCulture) + "@@";

            return aaa;
        }

        public string GetTextOrder(object sender, OrderUpdateEventArgs update)
        {
            string aaa = "";

            QuoteClient qc = (QuoteClient)sender;
            aaa += Convert.ToString(qc.User) + "@@";
            // Maps the action to a code from 0 to 8. Any other action adds no field, which shifts
            // every field that follows it.
            switch (update.Action)
            {
                case UpdateAction.PositionOpen:
                    aaa += Convert.ToString(0) + "@@";
                    break;
                case UpdateAction.PositionClose:
                    aaa += Convert.ToString(1) + "@@";
                    break;
                case UpdateAction.PositionModify:
                    aaa += Convert.ToString(2) + "@@";
                    break;
                case UpdateAction.PendingOpen:
                    aaa += Convert.ToString(3) + "@@";
                    break;
                case UpdateAction.PendingClose:
                    aaa += Convert.ToString(4) + "@@";
                    break;
                case UpdateAction.PendingModify:
                    aaa += Convert.ToString(5) + "@@";
                    break;
                case UpdateAction.PendingFill:
                    aaa += Convert.ToString(6) + "@@";
                    break;
                case UpdateAction.Balance:
                    aaa += Convert.ToString(7) + "@@";
                    break;
                case UpdateAction.Credit:
                    aaa += Convert.ToString(8) + "@@";
                    break;
            }

            aaa += GetTextOrderSmall(update.Order);

            // Ends with balance, free margin and margin. The last field has no "@@" because
            // SetSendAnse adds "%%".
            aaa += Convert.ToString(qc.AccountBalance, CultureInfo.InvariantCulture) + "@@";
            aaa += Convert.ToString(qc.AccountFreeMargin, CultureInfo.InvariantCulture) + "@@";
            aaa += Convert.ToString(qc.AccountMargin, CultureInfo.InvariantCulture);

            return aaa;
        }

        public string GetTextOrder(SendOrder Order)
        {
            // Formats a client's request as if it were an update, using the action the client
            // asked for and the session's quote client.
            return GetTextOrder(connectMT4Quote, new OrderUpdateEventArgs { Order = Order.orderMig, Action = Order.Action });
        }


        /// <summary>
        /// Every update is forwarded as a 200 reply, and then at most one matching queued request
        /// is removed, so ControlOrder will not expire it.
        /// </summary>
        public void Quote_OnOrderUpdate(object sender, OrderUpdateEventArgs update)
        {

            AddLogStringConnect("ListSendClass.Add   " + update.Action.ToString() + " " + update.Order.ToString());

            SetSendAnse(GetTextOrder(sender, update), 200);

            switch (update.Action)
            {
                case UpdateAction.PositionOpen:
                case UpdateAction.PendingOpen:
                    // New orders are matched by symbol, lots and type with ticket 0, because the
                    // client sends no ticket for an open. Only the first of several identical
                    // requests is removed, and the doubles must be exactly equal.
                    SendOrder o = ListSendOrder.Find((x) =>
                        (x.orderMig.Symbol == update.Order.Symbol) &&
                        (x.orderMig.Lots == update.Order.Lots) &&
                        (x.orderMig.Ticket == 0) &&
                        (x.orderMig.Type == update.Order.Type));
                    if (o != null)
                    {
                        ListSendOrder.Remove(o);
                    }
                    break;

                case UpdateAction.PositionModify:
                    // Modifies are matched by ticket and action, and by exactly equal stop loss
                    // and take profit.
                    SendOrder o1 = ListSendOrder.Find((x) =>
                        (x.orderMig.Ticket == update.Order.Ticket) &&
                        (x.Action == update.Action) &&
                        (x.orderMig.StopLoss == update.Order.StopLoss) &&
                        (x.orderMig.TakeProfit == update.Order.TakeProfit));
                    if (o1 != null)
                    {
                        ListSendOrder.Remove(o1);
                    }
                    break;

                case UpdateAction.PositionClose:
                case UpdateAction.PendingClose:
                case UpdateAction.PendingModify:
                case UpdateAction.PendingFill:
                    // Uses the same match as for modifies. A fill or a close whose reported stops
                    // differ from the request leaves the request queued until it times out.
                    SendOrder o2 = ListSendOrder.Find((x) =>
                        (x.orderMig.Ticket == update.Order.Ticket) &&
                        (x.Action == update.Action) &&
                        (x.orderMig.StopLoss == update.Order.StopLoss) &&
                        (x.orderMig.TakeProfit == update.Order.TakeProfit));
                    if (o2 != null)
                    {
                        ListSendOrder.Remove(o2);
                    }
                    break;
            }

        }

        /// <summary>
        /// Login handler. On success it sends the client, in this order, account info (94), one
        /// line per symbol (97), open orders (95), closed orders (96) and finally 98. A failure
        /// produces 99.
        /// </summary>
        public void OnConnectQuote(object sender, ConnectEventArgs args)
        {

            int i;
            AddLogStringConnect("OnConnectQuote Start ");

            if (connectMT4Quote == null)
            {
                return;
            }


            // A failed login is reported as 99 with the exception text when there is one.
            if (!connectMT4Quote.Connected)
            {
                string mes = "";
                if ((args != null) && (args.Exception != null))
                {
                    mes = args.Exception.Message;
                }
                else
                {
                    mes = "Connect error ";
                }

                AddLogStringConnect(mes);

                SetSendAnse(mes, 99);

                return;
            }

            if (connectMT4Quote.Symbols == null)
            {
                AddLogStringConnect("connectMT4Quote.Symbols == null 1 ");
                return;
            }

            // подписываемся на все символы
            try
            {
                // Fills the symbol cache and subscribes to each symbol. An exception here returns
                // with no reply to the client.
                for (i = 0; i < connectMT4Quote.Symbols.Length; i++)
                {
                    if (connectMT4Quote.Symbols == null)
                    {
                        AddLogStringConnect("connectMT4Quote.Symbols == null 2 ");
                        return;
                    }


                    ListSymbol.Add(new SymbolMT4(
                            connectMT4Quote.Symbols[i]
                        ));

                    connectMT4Quote.Subscribe(connectMT4Quote.Symbols[i]);
                }
            }
            catch
            {
                return;
            }

            // order
            connectMT4Order = new OrderClient(connectMT4Quote);

            // подписываемся на ордера
            try
            {
                // The order client is connected, and the event handlers are attached, before any
                // snapshot is sent, so updates during the snapshot are not lost.
                connectMT4Order.Connect();

                // при повторном входе не подписываться дважды
                connectMT4Quote.OnOrderUpdate -= Quote_OnOrderUpdate;
                connectMT4Quote.OnQuote -= connectMT4Quote_OnQuote;
                connectMT4Quote.OnOrderUpdate += Quote_OnOrderUpdate;
                connectMT4Quote.OnQuote += connectMT4Quote_OnQuote;

                // пересылаем инфу об аккаунте
                string s = "";

                // Account frame: balance, equity, free margin, leverage, margin, name, profit,
                // currency, margin call level and stop-out level.
                s += Convert.ToString(connectMT4Quote.AccountBalance, CultureInfo.InvariantCulture) + "@@";
                s += Convert.ToString(connectMT4Quote.AccountEquity, CultureInfo.InvariantCulture) + "@@";
                s += Convert.ToString(connectMT4Quote.AccountFreeMargin, CultureInfo.InvariantCulture) + "@@";
                s += Convert.ToString(connectMT4Quote.AccountLeverage, CultureInfo.InvariantCulture) + "@@";
                s += Convert.ToString(connectMT4Quote.AccountMargin, CultureInfo.InvariantCulture) + "@@";
                s += connectMT4Quote.AccountName + "@@";
                s += Convert.ToString(connectMT4Quote.AccountProfit, CultureInfo.InvariantCulture) + "@@";

                s += connectMT4Quote.Account.currency + "@@";
                s += Convert.ToString(connectMT4Quote.Account.margin_call, CultureInfo.InvariantCulture) + "@@";
                s += Convert.ToString(connectMT4Quote.Account.margin_stopout, CultureInfo.InvariantCulture) + "@@";

                SetSendAnse(s, 94);


                string s2 = "";

                SymbolInfo si;
                for (i = 0; i < connectMT4Quote.Symbols.Length; i++)
                {
                    s2 = "";

                    si = connectMT4Quote.GetSymbolInfo(connectMT4Quote.Symbols[i]);

                    // получить lot max and lot min
                    int lot_min, lot_max, lot_step, spread_diff;
                    lot_min = 0;
                    lot_max = 0;
                    lot_step = 0;
                    spread_diff = 0;

                    // The symbol's type indexes the group parameters. If it is out of range, the
                    // lot limits and spread difference are sent as 0.
                    if (si.Ex.type >= 0 && si.Ex.type < connectMT4Quote.GroupParameters.Length)
                    {
                        lot_min = connectMT4Quote.GroupParameters[si.Ex.type].lot_min;
                        lot_max = connectMT4Quote.GroupParameters[si.Ex.type].lot_max;
                        lot_step = connectMT4Quote.GroupParameters[si.Ex.type].lot_step;
                        spread_diff = connectMT4Quote.GroupParameters[si.Ex.type].spread_diff;
                    }

                    SymbolMT4 tmp_symbol = ListSymbol.Find((x) => x.Symbol == connectMT4Quote.Symbols[i]);
                    if (tmp_symbol != null)
                    {
                        // Stores half the spread difference as a price. For example, 20 × 0.00001
                        // / 2 = 0.0001.
                        tmp_symbol.SpredDiff = spread_diff * si.Ex.point / 2;
                    }


                    // Symbol frame: name, contract size, digits, stops level, spread, profit mode,
                    // execution, lot min, lot max, lot step and spread difference.
                    s2 += connectMT4Quote.Symbols[i] + "@@";

                    s2 += Convert.ToString(si.ContractSize, CultureInfo.InvariantCulture) + "@@";
                    s2 += Convert.ToString(si.Digits, CultureInfo.InvariantCulture) + "@@";
                    s2 += Convert.ToString(si.StopsLevel, CultureInfo.InvariantCulture) + "@@";
                    s2 += Convert.ToString(si.Spread, CultureInfo.InvariantCulture) + "@@";
                    s2 += Convert.ToString(si.ProfitMode) + "@@";
                    s2 += Convert.ToString(si.Execution) + "@@";

                    // lot
                    s2 += Convert.ToString(lot_min) + "@@";
                    s2 += Convert.ToString(lot_max) + "@@";
                    s2 += Convert.ToString(lot_step) + "@@";
                    s2 += Convert.ToString(spread_diff) + "@@";

                    SetSendAnse(s2, 97);
                }

                // открытые ордера
                Order[] orders = connectMT4Quote.GetOpenedOrders();

                for (i = 0; i < orders.Length; i++)
                {
                    // Each open order goes out as its own 95 frame.
                    SetSendAnse(GetTextOrderSmall(orders[i]), 95);
                }


                // закрытые ордера
                for (i = 0; i < connectMT4Quote.ClosedOrders.Length; i++)
                {
                    // Each closed order goes out as its own 96 frame.
                    SetSendAnse(GetTextOrderSmall(connectMT4Quote.ClosedOrders[i]), 96);
                }



                string mes = "connect true";
                AddLogStringConnect(mes);

                // 98 is the last frame of the snapshot and marks a completed login.
                SetSendAnse(mes, 98);
            }
            catch (Exception en)
            {
                string mes = "Connect error (5) " + en.Message;
                AddLogStringConnect(mes);

                // A failure after the symbol subscription is reported as 99. Frames that were
                // already sent are not taken back.
                SetSendAnse(mes, 99);

                return;
            }

        }

    }
}

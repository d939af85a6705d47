// Stand-in for the TradingAPI.MT4Server client library (not to be had here): trade requests of a
// QuoteClient's session to the stand-in trading server. Each returns at once; a request that the
// server accepts comes back as the QuoteClient's OnOrderUpdate, a refused one gets no update.
using System;
using System.Threading;

namespace TradingAPI.MT4Server
{
    public class OrderClient
    {
        QuoteClient quoteClient;
        bool connected;
        static int lastRequest;

        public OrderClient(QuoteClient quoteClient)
        {
            this.quoteClient = quoteClient;
        }

        public void Connect()
        {
            // Only sets a flag, where the real OrderClient opens its own trade connection to the
            // server; while the flag is false, each request still gets a number but is dropped
            // without any update.
            connected = true;
        }

        public void Disconnect()
        {
            connected = false;
        }

        int Request(Func<ServerAccount, OrderUpdateEventArgs> request)
        {
            if (connected)
            {
                TradeServer.Trade(quoteClient, request);
            }
            return Interlocked.Increment(ref lastRequest);
        }

        public int OrderSendAsync(string symbol, Op type, double lots, double price, int slippage, double stoploss, double takeprofit, string comment, int magic, DateTime expiration)
        {
            return Request(account =>
            {
                bool market = type <= Op.Sell;
                if (lots <= 0 || !TradeServer.Symbols.ContainsKey(symbol) || (market && !TradeServer.InSlippage(symbol, type, true, price, slippage)))
                {
                    return null;
                }
                Order order = new Order { Ticket = TradeServer.NewTicket(), Symbol = symbol, Type = type, Lots = lots, OpenPrice = market ? TradeServer.Price(symbol, type, true) : price,
                    StopLoss = stoploss, TakeProfit = takeprofit, Comment = comment, MagicNumber = magic, OpenTime = DateTime.UtcNow };
                account.Opened.Add(order);
                return new OrderUpdateEventArgs { Order = TradeServer.Snapshot(order), Action = market ? UpdateAction.PositionOpen : UpdateAction.PendingOpen };
            });
        }

        public int OrderCloseAsync(string symbol, int ticket, double lots, double price, int slippage)
        {
            return Request(account =>
            {
                Order order = account.Opened.Find(x => x.Ticket == ticket && x.Type <= Op.Sell);
                if (order == null || lots <= 0 || !TradeServer.InSlippage(order.Symbol, order.Type, false, price, slippage))
                {
                    return null;
                }
                order.ClosePrice = TradeServer.Price(order.Symbol, order.Type, false);
                order.Profit = TradeServer.Profit(order);
                account.Balance += order.Profit;
                return TradeServer.Close(account, order, UpdateAction.PositionClose);
            });
        }

        public int OrderDeleteAsync(int ticket, Op type, string symbol, double lots, double price)
        {
            return Request(account =>
            {
                Order order = account.Opened.Find(x => x.Ticket == ticket && x.Type > Op.Sell);
                return order == null ? null : TradeServer.Close(account, order, UpdateAction.PendingClose);
            });
        }

        public int OrderModifyAsync(Op type, int ticket, double price, double stoploss, double takeprofit, DateTime expiration)
        {
            return Request(account =>
            {
                Order order = account.Opened.Find(x => x.Ticket == ticket);
                if (order == null)
                {
                    return null;
                }
                if (order.Type > Op.Sell)
                {
                    order.OpenPrice = price;
                }
                order.StopLoss = stoploss;
                order.TakeProfit = takeprofit;
                return new OrderUpdateEventArgs { Order = TradeServer.Snapshot(order), Action = order.Type > Op.Sell ? UpdateAction.PendingModify : UpdateAction.PositionModify };
            });
        }
    }
}

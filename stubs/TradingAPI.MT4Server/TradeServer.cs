// Stand-in for the MT4 trading server (not to be had here): a plain in-process server with the
// accounts and symbols of MT4Server.txt, whose orders are kept in memory while the program runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace TradingAPI.MT4Server
{
    internal class ServerAccount
    {
        public string Password;
        public string Name;
        public string Currency;
        public double Balance;
        public int Leverage;
        public List<Order> Opened = new List<Order>();
        public List<Order> Closed = new List<Order>();
    }

    internal class ServerSymbol
    {
        public SymbolInfo Info = new SymbolInfo();
        public double Bid;
        public double Ask { get { return Math.Round(Bid + Info.Spread * Info.Ex.point, Info.Digits); } }
    }

    internal static class TradeServer
    {
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1);
        public static readonly object Lock = new object();
        public static Dictionary<uint, ServerAccount> Accounts = new Dictionary<uint, ServerAccount>();
        public static Dictionary<string, ServerSymbol> Symbols = new Dictionary<string, ServerSymbol>();
        // сессии, вошедшие в счет
        public static List<QuoteClient> Clients = new List<QuoteClient>();
        static int lastTicket = 100000;
        static Random random = new Random();

        static TradeServer()
        {
            foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MT4Server.txt")))
            {
                string[] f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length > 0 && f[0] == "account")
                {
                    Accounts[uint.Parse(f[1])] = new ServerAccount { Password = f[2], Name = f[3], Balance = Number(f[4]), Leverage = int.Parse(f[5]), Currency = f[6] };
                }
                if (f.Length > 0 && f[0] == "symbol")
                {
                    ServerSymbol s = new ServerSymbol { Bid = Number(f[4]) };
                    s.Info.Digits = int.Parse(f[2]);
                    s.Info.ContractSize = Number(f[3]);
                    s.Info.Spread = int.Parse(f[5]);
                    s.Info.Ex.point = Math.Pow(10, -s.Info.Digits);
                    Symbols[f[1]] = s;
                }
            }
            new Thread(MovePrices) { IsBackground = true }.Start();
        }

        static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        // цены двигаются на несколько пунктов несколько раз в секунду, тики - подписанным сессиям
        static void MovePrices()
        {
            while (true)
            {
                Thread.Sleep(250);
                List<Action> ticks = new List<Action>();
                lock (Lock)
                {
                    foreach (KeyValuePair<string, ServerSymbol> s in Symbols)
                    {
                        // Bid takes a random step of one to three points up or down, where a real
                        // MT4 server takes its prices from its quote feed.
                        s.Value.Bid = Math.Round(s.Value.Bid + random.Next(1, 4) * (random.Next(2) * 2 - 1) * s.Value.Info.Ex.point, s.Value.Info.Digits);
                        QuoteEventArgs quote = GetQuote(s.Key);
                        foreach (QuoteClient client in Clients.Where(x => x.Subscribed.Contains(s.Key)))
                        {
                            ticks.Add(() => client.RaiseQuote(quote));
                        }
                    }
                }
                ticks.ForEach(x => x());
            }
        }

        public static QuoteEventArgs GetQuote(string symbol)
        {
            ServerSymbol s;
            if (!Symbols.TryGetValue(symbol, out s))
            {
                return null;
            }
            return new QuoteEventArgs { Symbol = symbol, Bid = s.Bid, Ask = s.Ask };
        }

        // рыночная цена: покупка открывается по Ask и закрывается по Bid, продажа наоборот
        public static double Price(string symbol, Op type, bool open)
        {
            return (type == Op.Buy) == open ? Symbols[symbol].Ask : Symbols[symbol].Bid;
        }

        public static bool InSlippage(string symbol, Op type, bool open, double price, int slippage)
        {
            return Math.Abs(price - Price(symbol, type, open)) <= (slippage + 0.5) * Symbols[symbol].Info.Ex.point;
        }

        public static double Profit(Order order)
        {
            if (order.Type > Op.Sell)
            {
                return 0;
            }
            double profit = (Price(order.Symbol, order.Type, false) - order.OpenPrice) * order.Lots * Symbols[order.Symbol].Info.ContractSize;
            return Math.Round(order.Type == Op.Buy ? profit : -profit, 2);
        }

        public static double Margin(Order order, int leverage)
        {
            return order.Type > Op.Sell ? 0 : order.Lots * Symbols[order.Symbol].Info.ContractSize * order.OpenPrice / leverage;
        }

        // копия ордера для клиента, у открытого - с текущей прибылью
        public static Order Snapshot(Order order)
        {
            Order copy = order.Copy();
            if (order.CloseTime == Epoch)
            {
                copy.Profit = Profit(order);
            }
            return copy;
        }

        public static int NewTicket()
        {
            return ++lastTicket;
        }

        public static OrderUpdateEventArgs Close(ServerAccount account, Order order, UpdateAction action)
        {
            order.CloseTime = DateTime.UtcNow;
            account.Opened.Remove(order);
            account.Closed.Add(order);
            return new OrderUpdateEventArgs { Order = order.Copy(), Action = action };
        }

        // запрос исполняется в другом потоке; принятый рассылается сессиям счета, отказ - без ответа
        public static void Trade(QuoteClient client, Func<ServerAccount, OrderUpdateEventArgs> request)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                OrderUpdateEventArgs update = null;
                QuoteClient[] sessions;
                lock (Lock)
                {
                    if (client.Connected)
                    {
                        update = request(Accounts[client.User]);
                    }
                    sessions = Clients.Where(x => x.User == client.User).ToArray();
                }
                if (update != null)
                {
                    foreach (QuoteClient session in sessions)
                    {
                        session.RaiseOrderUpdate(update);
                    }
                }
            });
        }
    }
}

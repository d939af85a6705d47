// Stand-in for the TradingAPI.MT4Server client library (not to be had here): the session of one
// account on the stand-in trading server (TradeServer), with only the members that SelneLin calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TradingAPI.MT4Server
{
    public class QuoteClient
    {
        string password;
        ServerAccount account;
        internal HashSet<string> Subscribed = new HashSet<string>();

        public uint User;
        public bool Connected;
        public AccountInfo Account;
        // одна группа для всех символов (Ex.type = 0)
        public GroupParameter[] GroupParameters = { new GroupParameter { lot_min = 1, lot_max = 10000, lot_step = 1, spread_diff = 0 } };

        public event EventHandler<ConnectEventArgs> OnConnect;
        public event EventHandler<DisconnectEventArgs> OnDisconnect;
        public event EventHandler<QuoteEventArgs> OnQuote;
        public event EventHandler<OrderUpdateEventArgs> OnOrderUpdate;

        // сервер-заменитель работает на любом адресе и порту
        public QuoteClient(uint user, string password, string host, int port)
        {
            // The real client uses host and port to reach the server; here only user and password
            // are kept, and they are checked against the accounts from MT4Server.txt on login.
            User = user;
            this.password = password;
        }

        // вход в другом потоке, итог - в OnConnect
        public void ConnectAsync()
        {
            new Thread(() =>
            {
                ConnectEventArgs args = new ConnectEventArgs();
                lock (TradeServer.Lock)
                {
                    ServerAccount found;
                    if (!TradeServer.Accounts.TryGetValue(User, out found))
                    {
                        args.Exception = new Exception("Invalid account");
                    }
                    else if (found.Password != password)
                    {
                        args.Exception = new Exception("Invalid password");
                    }
                    else
                    {
                        account = found;
                        // Margin-call and stop-out levels are fixed here, where a real server
                        // takes them from the account's group settings.
                        Account = new AccountInfo { currency = found.Currency, margin_call = 100, margin_stopout = 50 };
                        Connected = true;
                        TradeServer.Clients.Add(this);
                    }
                }
                OnConnect?.Invoke(this, args);
            }) { IsBackground = true }.Start();
        }

        public void Disconnect()
        {
            lock (TradeServer.Lock)
            {
                if (!Connected)
                {
                    return;
                }
                Connected = false;
                TradeServer.Clients.Remove(this);
            }
            OnDisconnect?.Invoke(this, new DisconnectEventArgs());
        }

        public string[] Symbols
        {
            get { lock (TradeServer.Lock) return Connected ? TradeServer.Symbols.Keys.ToArray() : null; }
        }

        public void Subscribe(string symbol)
        {
            lock (TradeServer.Lock) Subscribed.Add(symbol);
        }

        public QuoteEventArgs GetQuote(string symbol)
        {
            lock (TradeServer.Lock) return Connected ? TradeServer.GetQuote(symbol) : null;
        }

        public SymbolInfo GetSymbolInfo(string symbol)
        {
            return TradeServer.Symbols[symbol].Info;
        }

        public Order[] GetOpenedOrders()
        {
            lock (TradeServer.Lock) return account.Opened.Select(TradeServer.Snapshot).ToArray();
        }

        public Order[] ClosedOrders
        {
            get { lock (TradeServer.Lock) return account.Closed.Select(TradeServer.Snapshot).ToArray(); }
        }

        public double AccountBalance
        {
            get { lock (TradeServer.Lock) return account == null ? 0 : Math.Round(account.Balance, 2); }
        }

        public double AccountProfit
        {
            get { return Math.Round(Sum(TradeServer.Profit), 2); }
        }

        public double AccountMargin
        {
            get { return Math.Round(Sum(x => TradeServer.Margin(x, account.Leverage)), 2); }
        }

        public double AccountEquity
        {
            get { return Math.Round(AccountBalance + AccountProfit, 2); }
        }

        public double AccountFreeMargin
        {
            get { return Math.Round(AccountEquity - AccountMargin, 2); }
        }

        public int AccountLeverage
        {
            get { return account == null ? 0 : account.Leverage; }
        }

        public string AccountName
        {
            get { return account == null ? "" : account.Name; }
        }

        double Sum(Func<Order, double> value)
        {
            lock (TradeServer.Lock) return account == null ? 0 : account.Opened.Sum(value);
        }

        internal void RaiseQuote(QuoteEventArgs args)
        {
            OnQuote?.Invoke(this, args);
        }

        internal void RaiseOrderUpdate(OrderUpdateEventArgs args)
        {
            OnOrderUpdate?.Invoke(this, args);
        }
    }
}

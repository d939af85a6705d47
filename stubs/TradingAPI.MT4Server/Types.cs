// Stand-in for the TradingAPI.MT4Server client library (not to be had here):
// its data types, with only the members that SelneLin uses.
using System;

namespace TradingAPI.MT4Server
{
    public enum Op { Buy = 0, Sell = 1, BuyLimit = 2, SellLimit = 3, BuyStop = 4, SellStop = 5 }

    public enum UpdateAction { PositionOpen = 0, PositionClose = 1, PositionModify = 2, PendingOpen = 3, PendingClose = 4, PendingModify = 5, PendingFill = 6, Balance = 7, Credit = 8 }

    public class Order
    {
        public int Ticket;
        public string Symbol;
        public Op Type;
        public double Lots;
        public double OpenPrice;
        public double StopLoss;
        public double TakeProfit;
        public string Comment;
        public int MagicNumber;
        public double ClosePrice;
        // время сервера; 1970-01-01 - не задано, как в MT4
        public DateTime OpenTime = TradeServer.Epoch;
        public DateTime CloseTime = TradeServer.Epoch;
        public double Profit;
        public double Swap;
        public double Commission;

        internal Order Copy()
        {
            return (Order)MemberwiseClone();
        }
    }

    public class QuoteEventArgs : EventArgs
    {
        public string Symbol;
        public double Bid;
        public double Ask;
    }

    public class OrderUpdateEventArgs : EventArgs
    {
        public Order Order;
        public UpdateAction Action;
    }

    public class ConnectEventArgs : EventArgs
    {
        public Exception Exception;
    }

    public class DisconnectEventArgs : EventArgs
    {
    }

    public class SymbolInfo
    {
        public double ContractSize;
        public int Digits;
        public int StopsLevel;
        public int Spread;
        public int ProfitMode;
        public int Execution;
        public SymbolEx Ex = new SymbolEx();
    }

    public class SymbolEx
    {
        public int type;
        public double point;
    }

    // параметры группы счета по типу символа; лоты в сотых
    public class GroupParameter
    {
        public int lot_min;
        public int lot_max;
        public int lot_step;
        public int spread_diff;
    }

    public class AccountInfo
    {
        public string currency;
        public double margin_call;
        public double margin_stopout;
    }
}

/*
 * Wraps a trading-library Order together with the requested action, the slippage and the time it
 * was sent. It is used for log text and for building error answers.
 */
using System;
using System.Globalization;
using TradingAPI.MT4Server;

namespace SelneLin
{
    // ордер, отправленный на сервер и ожидающий ответа
    public class SendOrder
    {
        public Order orderMig = new Order();
        public int slippage;
        public UpdateAction Action;
        // время отправки на сервер
        public DateTime TimeMove = DateTime.MinValue;

        public override string ToString()
        {
            // Numbers use the invariant culture, so lots and prices always print with a dot, for
            // example "0.1" and never "0,1".
            return Action + " " + orderMig.Ticket + " " + orderMig.Symbol + " " + orderMig.Type + " " + Convert.ToString(orderMig.Lots, CultureInfo.InvariantCulture)
                + " " + Convert.ToString(orderMig.OpenPrice, CultureInfo.InvariantCulture) + " " + Convert.ToString(orderMig.ClosePrice, CultureInfo.InvariantCulture);
        }

        // текст ошибки для ответа 196, без текста - таймаут
        public string SaveError(string error, ConnectionInfo connection)
        {
            // An empty text is taken to mean the trading server never answered, and it is replaced
            // by the timeout message. Any other text is returned unchanged.
            if (error == "")
            {
                error = "Timeout: no answer from the trading server in 5 seconds";
            }
            return error;
        }
    }
}

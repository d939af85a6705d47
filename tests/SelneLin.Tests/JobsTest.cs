/*
 * Integration tests that start one AsynchronousIoServer on a free loopback port and talk to it
 * over TCP as a terminal would. Messages use @@ between fields and end with %%. Terminal buffers
 * the received text and hands out one message at a time. Login sends message 100, and Connection
 * looks up the server's shared connection list by ident. The tests cover login, the tick socket,
 * trade requests and their answers, timeouts, heartbeats, split and joined messages, and closing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SelneLin.Tests
{
    // терминал MT4: сообщения ../shared/JOBS.md по TCP
    class Terminal : IDisposable
    {
        public Socket Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        /// <summary>
        /// Holds text received but not yet returned; it may contain part of a message or several
        /// whole ones.
        /// </summary>
        string received = "";

        public Terminal(int port, string message)
        {
            Socket.Connect(IPAddress.Loopback, port);
            // A three-second receive timeout makes a missing answer fail the test with
            // SocketException instead of hanging it.
            Socket.ReceiveTimeout = 3000;
            Send(message);
        }

        public void Send(string message)
        {
            Socket.Send(Encoding.UTF8.GetBytes(message));
        }

        // следующее сообщение без %%, null - сокет закрыт сервером
        public string Read()
        {
            byte[] buffer = new byte[8192];
            // Keeps reading until a full terminator is buffered. Bytes are appended before the
            // check, so a %% split across two reads is still found.
            while (!received.Contains("%%"))
            {
                int count = Socket.Receive(buffer);
                if (count == 0)
                {
                    return null;
                }
                received += Encoding.UTF8.GetString(buffer, 0, count);
            }
            // Returns the text before the first %% and keeps the rest. For example,
            // "154@@%%154@@%%" returns "154@@" and leaves "154@@%%" for the next call.
            int end = received.IndexOf("%%");
            string message = received.Substring(0, end);
            received = received.Substring(end + 2);
            return message;
        }

        public List<string> ReadUntil(string start)
        {
            // Reads messages up to and including the first one that starts with the prefix. If the
            // socket closes first, Read returns null and StartsWith throws NullReferenceException.
            List<string> messages = new List<string> { Read() };
            while (!messages.Last().StartsWith(start))
            {
                messages.Add(Read());
            }
            return messages;
        }

        // запрос 101, ответ разбит на поля
        public string[] Trade(string fields)
        {
            Send("101@@" + fields + "%%");
            // StringSplitOptions.None keeps empty fields between separators, so field indexes stay
            // fixed. For example, answer[0] is the code such as "200".
            return Read().Split(new[] { "@@" }, StringSplitOptions.None);
        }

        public void Dispose()
        {
            Socket.Close();
        }
    }

    public class JobsTest
    {
        /// <summary>
        /// The server starts once, before Port is first read, and every test shares it.
        /// </summary>
        static readonly int Port = StartServer();

        static int StartServer()
        {
            // Port 0 lets the operating system pick a free port. The listener is stopped so the
            // server can bind that port itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            new AsynchronousIoServer(port, 0).Start();
            return port;
        }

        // вход счетом из MT4Server.txt
        static Terminal Login(int ident, string login = "1001", string password = "demo1001")
        {
            // Message 100 carries the server address, password, login and ident. Later, a tick
            // socket ("300@@ident") and the Connection lookups find this login by that ident.
            return new Terminal(Port, "100@@localhost:443@@" + password + "@@" + login + "@@" + ident + "%%");
        }

        static ConnectionInfo Connection(int ident)
        {
            // Takes the same lock as the form's timer, so the search does not overlap socket
            // threads that change the list. It returns null when no connection has that ident.
            lock (CommonMig.ListConnectSocket)
            {
                return CommonMig.ListConnectSocket.Find(x => x.IdentUnique == ident);
            }
        }

        [Fact]
        public void LogInSendsAccountSymbolsAndConnectTrue_WrongPasswordSends99()
        {
            // сообщение входа пришло в двух чтениях
            using (Terminal terminal = new Terminal(Port, "100@@localhost:443@@demo10"))
            {
                // The pause makes the server read "...demo10" on its own. The server must keep
                // that part and join it with "02@@1002@@1%%" into password demo1002, login 1002,
                // ident 1.
                Thread.Sleep(300);
                terminal.Send("02@@1002@@1%%");
                List<string> messages = terminal.ReadUntil("98");
                Assert.StartsWith("94@@5000@@", messages[0]);
                // Split('@') on "97@@EURUSD@@..." gives "97", "", "EURUSD", and so on, so the
                // symbol name is at index 2.
                Assert.Equal(new[] { "EURUSD", "GBPUSD", "USDJPY" }, messages.Where(x => x.StartsWith("97@@")).Select(x => x.Split('@')[2]));
                Assert.Equal("98@@connect true", messages.Last());
            }
            using (Terminal terminal = Login(2, "1002", "wrong"))
            {
                // A wrong password gets one 99 answer carrying the error text, with no 94 or 98.
                Assert.Equal("99@@Invalid password", terminal.Read());
            }
        }

        [Fact]
        public void TickSocketStreamsAccountFiguresAndTicks()
        {
            using (Terminal terminal = Login(3))
            {
                terminal.ReadUntil("98");
                // A second socket that sends 300 with the same ident gets the stream. It starts
                // with a USERINFO message, then ticks in the form symbol@@bid@@ask, with ask above
                // bid.
                using (Terminal ticks = new Terminal(Port, "300@@3%%"))
                {
                    Assert.StartsWith("USERINFO@@", ticks.Read());
                    string[] tick = ticks.Read().Split(new[] { "@@" }, StringSplitOptions.None);
                    Assert.Contains(tick[0], new[] { "EURUSD", "GBPUSD", "USDJPY" });
                    Assert.True(double.Parse(tick[2], CultureInfo.InvariantCulture) > double.Parse(tick[1], CultureInfo.InvariantCulture));
                }
            }
        }

        [Fact]
        public void MarketAndPendingOrdersAreAnsweredWith200_AndComeBackAtLaterLogin()
        {
            string ticket, pending;
            using (Terminal terminal = Login(4))
            {
                terminal.ReadUntil("98");
                // The first request field is the action and the answer echoes it at index 2, with
                // values matching UpdateAction (0 open, 2 modify, 1 close). The Cyrillic comment
                // checks that text survives the UTF-8 round trip.
                string[] open = terminal.Trade("0@@0@@EURUSD@@@@0@@0.1@@0@@0@@0@@тест@@7@@0@@3");
                Assert.Equal(new[] { "200", "1001", "0", "тест" }, new[] { open[0], open[1], open[2], open[14] });
                ticket = open[3];
                string[] modify = terminal.Trade("2@@" + ticket + "@@EURUSD@@@@0@@0.1@@0@@1.05@@0@@test@@7@@0@@3");
                Assert.Equal(new[] { "2", ticket, "1.05" }, new[] { modify[2], modify[3], modify[9] });
                string[] close = terminal.Trade("1@@" + ticket + "@@EURUSD@@@@0@@0.1@@0@@1.05@@0@@test@@7@@0@@3");
                Assert.Equal("1", close[2]);
                // Expected profit is (close price minus open price) × 0.1 × 100000. For example,
                // 1.1010 - 1.1000 gives 0.0010 × 0.1 × 100000 = 10, compared to two decimals.
                double profit = (double.Parse(close[13], CultureInfo.InvariantCulture) - double.Parse(open[8], CultureInfo.InvariantCulture)) * 0.1 * 100000;
                Assert.Equal(profit, double.Parse(close[15], CultureInfo.InvariantCulture), 2);

                // Pending actions follow the same numbering: 3 places the order, 5 moves it and 4
                // deletes it. The price comes back at index 8 and the value below it at index 9.
                string[] place = terminal.Trade("3@@0@@GBPUSD@@@@2@@0.2@@1.2@@0@@0@@test@@7@@0@@3");
                Assert.Equal(new[] { "3", "1.2" }, new[] { place[2], place[8] });
                pending = place[3];
                string[] move = terminal.Trade("5@@" + pending + "@@GBPUSD@@@@2@@0.2@@1.21@@1.19@@1.3@@test@@7@@0@@3");
                Assert.Equal(new[] { "5", pending, "1.21", "1.19" }, new[] { move[2], move[3], move[8], move[9] });
                Assert.Equal("4", terminal.Trade("4@@" + pending + "@@GBPUSD@@@@2@@0.2@@1.21@@1.19@@1.3@@test@@7@@0@@3")[2]);
            }
            using (Terminal terminal = Login(5))
            {
                // A later login lists closed orders as 96 messages before the 98. Both the closed
                // market ticket and the deleted pending order must appear there.
                List<string> closed = terminal.ReadUntil("98").Where(x => x.StartsWith("96@@")).ToList();
                Assert.Contains(closed, x => x.StartsWith("96@@" + ticket + "@@EURUSD@@"));
                Assert.Contains(closed, x => x.StartsWith("96@@" + pending + "@@GBPUSD@@"));
            }
        }

        [Fact]
        public void UnknownSymbolAndRefusedRequestAreAnsweredWith196_AcceptedOrderIsNot()
        {
            using (Terminal terminal = Login(6, "1002", "demo1002"))
            {
                terminal.ReadUntil("98");
                string[] unknown = terminal.Trade("0@@0@@NOSUCH@@@@0@@0.1@@0@@0@@0@@@@0@@0@@3");
                // A 196 answer carries the error text at index 14, where a 200 answer carries the
                // comment.
                Assert.Equal(new[] { "196", "Symbol not found NOSUCH" }, new[] { unknown[0], unknown[14] });

                Assert.Equal("200", terminal.Trade("0@@0@@EURUSD@@@@1@@0.1@@0@@0@@0@@@@0@@0@@3")[0]);
                // сервер отказывает: лотов 0, ответа нет
                terminal.Send("101@@0@@0@@EURUSD@@@@1@@0@@0@@0@@0@@@@0@@0@@3%%");
                // Waits past the five-second limit and then calls ControlOrder directly, since no
                // form timer runs in the tests.
                Thread.Sleep(5100);
                Connection(6).ControlOrder();
                string[] timeout = terminal.Read().Split(new[] { "@@" }, StringSplitOptions.None);
                Assert.Equal(new[] { "196", "0" }, new[] { timeout[0], timeout[6] });
                Assert.Contains("Timeout", timeout[14]);

                // With a short timeout, Receive throwing shows that nothing else arrives. The
                // accepted order got no 196, and the timed-out one was answered only once.
                terminal.Socket.ReceiveTimeout = 500;
                Assert.Throws<SocketException>(() => terminal.Read());
            }
        }

        [Fact]
        public void HeartbeatIsAnswered_SplitAndJoinedMessagesToo()
        {
            using (Terminal terminal = Login(7))
            {
                terminal.ReadUntil("98");
                // The heartbeat 154 is answered with "154@@".
                terminal.Send("154%%");
                Assert.Equal("154@@", terminal.Read());

                // сообщение в двух чтениях, затем два в одном
                terminal.Send("15");
                // The pause makes "15" arrive as its own read, so the server must hold it until
                // "4%%" completes it.
                Thread.Sleep(300);
                terminal.Send("4%%154%%");
                Assert.Equal("154@@", terminal.Read());
                Assert.Equal("154@@", terminal.Read());
            }
        }

        [Fact]
        public void CloseByMessage900OrBySocketEndsTheConnection()
        {
            Terminal terminal = Login(8);
            terminal.ReadUntil("98");
            Terminal ticks = new Terminal(Port, "300@@8%%");
            ticks.Read();
            // Message 900 makes the server close the terminal's socket, so Read returns null. The
            // loop below then drains ticks until the tick socket is closed too.
            terminal.Send("900%%");
            Assert.Null(terminal.Read());
            while (ticks.Read() != null)
            {
            }
            Assert.Null(Connection(8));

            terminal = Login(9);
            terminal.ReadUntil("98");
            // The reference is taken before the socket closes, so the quote session can still be
            // checked after the server removes the connection.
            ConnectionInfo connection = Connection(9);
            terminal.Dispose();
            // Polls up to 30 × 100 ms = 3 s for the server to notice that the terminal closed its
            // socket and drop the connection.
            for (int i = 0; i < 30 && Connection(9) != null; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Null(Connection(9));
            Assert.False(connection.connectMT4Quote.Connected);
        }

        [Fact]
        public void DroppedTradingSessionLogsInAgain_AndAnswersOnce()
        {
            using (Terminal terminal = Login(10))
            {
                terminal.ReadUntil("98");
                // Disconnecting the library session by hand makes the server log in again and
                // resend the login sequence, which ends with "98@@connect true".
                Connection(10).connectMT4Quote.Disconnect();
                Assert.Equal("98@@connect true", terminal.ReadUntil("98").Last());

                // After the reconnect, one order must get exactly one 200. The short timeout below
                // checks that no second answer follows.
                Assert.Equal("200", terminal.Trade("0@@0@@USDJPY@@@@1@@0.1@@0@@0@@0@@@@0@@0@@3")[0]);
                terminal.Socket.ReceiveTimeout = 500;
                Assert.Throws<SocketException>(() => terminal.Read());
            }
        }

        [Fact]
        public void ServerAddressIsHostAndPort_443ByDefault()
        {
            // "host:444" is split at the colon. Without a colon the whole string is the host, and
            // the port defaults to 443.
            Assert.Equal("mt4.example.com", CommonMig.GetIPServer("mt4.example.com:444"));
            Assert.Equal(444, CommonMig.GetPortServer("mt4.example.com:444"));
            Assert.Equal("mt4.example.com", CommonMig.GetIPServer("mt4.example.com"));
            Assert.Equal(443, CommonMig.GetPortServer("mt4.example.com"));
        }
    }
}

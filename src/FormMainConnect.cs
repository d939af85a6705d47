/*
 * Main window. On load it starts the socket server on port 33000 and a one-second timer. Each tick
 * moves waiting log lines into the list box and redraws the connection table from a snapshot of
 * the shared connection list. The tick also calls ControlOrder on every connection, so order
 * timeouts are checked on the UI thread once per second.
 */
using System;
using System.Windows.Forms;

namespace SelneLin
{
    // главное окно: сервер, лог и соединения
    public class FormMainConnect : Form
    {
        AsynchronousIoServer server;
        ListView listViewConnect = new ListView();
        ListBox listBoxLog = new ListBox();
        Timer timerControl = new Timer();

        public FormMainConnect()
        {
            Text = "SelneLin";
            Width = 800;
            Height = 600;

            listViewConnect.View = View.Details;
            listViewConnect.Columns.Add("user", 150);
            listViewConnect.Columns.Add("IdentUnique", 150);
            listViewConnect.Columns.Add("Count_tick", 150);
            listViewConnect.Dock = DockStyle.Top;
            listViewConnect.Height = 150;
            listBoxLog.Dock = DockStyle.Fill;
            Controls.Add(listBoxLog);
            // The fill-docked list box is added before the top-docked list view, so the log takes
            // only the space left under the table.
            Controls.Add(listViewConnect);

            timerControl.Interval = 1000;
            timerControl.Tick += timerControl_Tick;
            Load += FormMainConnect_Load;
        }

        private void FormMainConnect_Load(object sender, EventArgs e)
        {
            server = new AsynchronousIoServer(33000, 0);
            server.main_form = this;
            server.Start();
            // The timer starts only after the server, so the first tick already sees any
            // connections and log lines the server produced.
            timerControl.Start();
        }

        private void timerControl_Tick(object sender, EventArgs e)
        {
            // новые строки лога
            lock (CommonMig.ListLog)
            {
                listBoxLog.Items.AddRange(CommonMig.ListLog.ToArray());
                CommonMig.ListLog.Clear();
            }
            // Scrolls so the newest log line stays in view after each append.
            listBoxLog.TopIndex = listBoxLog.Items.Count - 1;

            ConnectionInfo[] connects;
            lock (CommonMig.ListConnectSocket)
            {
                // Copying under the lock lets the loop below redraw rows and call ControlOrder
                // without holding the lock while socket threads add or remove connections.
                connects = CommonMig.ListConnectSocket.ToArray();
            }

            // соединения и проверка ордеров на таймаут
            listViewConnect.Items.Clear();
            foreach (ConnectionInfo connect in connects)
            {
                listViewConnect.Items.Add(new ListViewItem(new[] { connect.user, Convert.ToString(connect.IdentUnique), Convert.ToString(connect.Count_tick) }));
                connect.ControlOrder();
            }
        }
    }
}

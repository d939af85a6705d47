using System.Runtime.InteropServices; // for DllImport

namespace SelneLin
{
    //  Описание формата хранения сообщения об ордере, пришедшего с сервера
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct TRecOrderGet
    {
        /// <summary>
        /// Field order, types and Pack = 1 must match the native record exactly. No padding is
        /// inserted, so the record is 316 bytes: nine ints, five doubles, an 80-byte symbol and a
        /// 160-byte comment. Adding, removing or reordering a field shifts every later offset.
        /// </summary>
        public int identInfo;      //  Ident информации об ордере или открытых позиций
        public int identOrder;     //  OrderGetTicket - Get an unique number of the order ticket
        public TType_Symbol identSymbol; //  Структура для Char40
        public int identOpenTime;  //  OrderGetInteger - Получить значения открытия ордера
        public int identOrderType; //  OrderGetInteger - Получить тип ордера
        public double identOrderLots;  //  OrderGetDouble - объём в лотах при открытии позиции
        public double identOpenPrice;  //  OrderGetDouble - цена открытия позиции
        public double identStopLoss;   //  OrderGetDouble - цена стоп-лосса
        public double identTakeProfit; //  OrderGetDouble - цена тейк-профита
        public int identCloseTime;     //  OrderGetInteger - Получить значения закрытия ордера
        public TType_Commect identComment; //  OrderGetString - Комментарий ордера
        public int identMagicNumber;   //  OrderGetInteger - Получить значения идентификатора MagicNumber у ордера
        public int identExpiration;    //  Используется только для отложенных ордеров
        public double identClosePrice;     //  OrderClosePrice		Get close price selected order.
        public int identSpippage;      //  Разница в пунктах между ценой запроса и ценой исполнения
        public int kod_oper;           //  Код операции
    };
    //--------------------------------------------
    //  Описание формата хранения сообщения об ордере,
    //  отсылаемого серверу для открытия/закрытия ордера
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct TRecOrderSet
    {
        /// <summary>
        /// The same packing rule gives this record 352 bytes. It shares field names with
        /// TRecOrderGet but not its layout, so one cannot be copied over the other byte for byte.
        /// </summary>
        public int Send_Kod_info;      //  Service message code - sent to MetaTrader.4 Manager
        public int Send_Kod_Length;    //  Длина сообщения (Send_Kod_Packet_Length)
        // Данные структуры (такие же как и структуре TRecOrderGet)
        public int identOrder;     //  OrderGetTicket - Get an unique number of the order ticket
        public TType_Symbol identSymbol; //  Структура для Char40
        public int identOpenTime;  //  OrderGetInteger - Получить значения открытия ордера
        public int identOrderType; //  OrderGetInteger - Получить тип ордера
        public double identOrderLots;  //  OrderGetDouble - объём в лотах при открытии позиции
        public double identOpenPrice;  //  OrderGetDouble - цена открытия позиции
        public double identStopLoss;   //  OrderGetDouble - цена стоп-лосса
        public double identTakeProfit; //  OrderGetDouble - цена тейк-профита
        public int identCloseTime; //  OrderGetInteger - Получить значения закрытия ордера
        public double identCommission; //  OrderGetDouble - Commission of opened order
        public double identSwap;       //  OrderGetDouble - Swap opened order.
        public double identProfit;     //  OrderGetDouble - Profit of opened order
        public TType_Commect identComment;  //  OrderGetString - Комментарий ордера
        public int identMagicNumber;   //  OrderGetInteger - Получить значения идентификатора MagicNumber у ордера
        public int identExpiration;    //  iExpiration (для отложенных ордеров)
        public double identClosePrice; //  OrderClosePrice		Get close price selected order.
        public double identBalance;    //  Баланс
        public int kod_oper;           //  Код операции
        public int info_order;         //  Информация об ордере или открытых позиций
    };
    //------------------------------------------------
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct TRecServerSet
    {
        /// <summary>
        /// Packed to 172 bytes: three ints and two 40-character UTF-16 fields.
        /// </summary>
        public int Send_Kod_info;       //  Service message code - sent to MetaTrader.4 Manager
        public int Send_Kod_Length;     //  Длина сообщения (Send_Kod_Packet_Length)
        public TType_Symbol IP_Server;  //  IP-адрес сервера
        public TType_Symbol Password;   //  Пароль
        public int IdentUser;           //  Идентификатор пользователя
    };
    //  Resource - new type for byte char string
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TType_Commect
    {
        /// <summary>
        /// Two 40-character fields sit back to back, taking 160 bytes. Each is marshalled as a
        /// separate string.
        /// </summary>
        public TType_Symbol xc1;
        public TType_Symbol xc2;
    }
    //  Resource - new type for Char40
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TType_Symbol
    {
        /// <summary>
        /// With CharSet.Unicode this is an inline buffer of 40 UTF-16 characters, 80 bytes. Longer
        /// strings are truncated to fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string xc;
    }
}

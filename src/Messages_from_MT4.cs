using System.Runtime.InteropServices; // for DllImport

namespace SelneLin
{
    //  Описание формата хранения сообщения об ордере, пришедшего с сервера
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct TRecOrderGet
    {
        private int identInfo;      //  Ident информации об ордере или открытых позиций
        private int identOrder;     //  OrderGetTicket - Get an unique number of the order ticket
        private TType_Symbol identSymbol; //  Структура для Char40
        private int identOpenTime;  //  OrderGetInteger - Получить значения открытия ордера
        private int identOrderType; //  OrderGetInteger - Получить тип ордера
        private double identOrderLots;  //  OrderGetDouble - объём в лотах при открытии позиции
        private double identOpenPrice;  //  OrderGetDouble - цена открытия позиции
        private double identStopLoss;   //  OrderGetDouble - цена стоп-лосса
        private double identTakeProfit; //  OrderGetDouble - цена тейк-профита
        private int identCloseTime;     //  OrderGetInteger - Получить значения закрытия ордера
        private TType_Commect identComment; //  OrderGetString - Комментарий ордера
        private int identMagicNumber;   //  OrderGetInteger - Получить значения идентификатора MagicNumber у ордера
        private int identExpiration;    //  Используется только для отложенных ордеров
        private double identClosePrice;     //  OrderClosePrice		Get close price selected order.
        private int identSpippage;      //  Разница в пунктах между ценой запроса и ценой исполнения
        private int kod_oper;           //  Код операции
    };
    //--------------------------------------------
    //  Описание формата хранения сообщения об ордере,
    //  отсылаемого серверу для открытия/закрытия ордера
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct TRecOrderSet
    {
        private int Send_Kod_info;      //  Service message code - sent to MetaTrader.4 Manager
        private int Send_Kod_Length;    //  Длина сообщения (Send_Kod_Packet_Length)
        // Данные структуры (такие же как и структуре TRecOrderGet)
        private int identOrder;     //  OrderGetTicket - Get an unique number of the order ticket
        private TType_Symbol identSymbol; //  Структура для Char40
        private int identOpenTime;  //  OrderGetInteger - Получить значения открытия ордера
        private int identOrderType; //  OrderGetInteger - Получить тип ордера
        private double identOrderLots;  //  OrderGetDouble - объём в лотах при открытии позиции
        private double identOpenPrice;  //  OrderGetDouble - цена открытия позиции
        private double identStopLoss;   //  OrderGetDouble - цена стоп-лосса
        private double identTakeProfit; //  OrderGetDouble - цена тейк-профита
        private int identCloseTime; //  OrderGetInteger - Получить значения закрытия ордера
        private double identCommission; //  OrderGetDouble - Commission of opened order
        private double identSwap;       //  OrderGetDouble - Swap opened order.
        private double identProfit;     //  OrderGetDouble - Profit of opened order
        private TType_Commect identComment;  //  OrderGetString - Комментарий ордера
        private int identMagicNumber;   //  OrderGetInteger - Получить значения идентификатора MagicNumber у ордера
        private int identExpiration;    //  iExpiration (для отложенных ордеров)
        private double identClosePrice; //  OrderClosePrice		Get close price selected order.
        private double identBalance;    //  Баланс
        private int kod_oper;           //  Код операции
        private int info_order;         //  Информация об ордере или открытых позиций
    };
    //------------------------------------------------
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct TRecServerSet
    {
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
        TType_Symbol xc1;
        TType_Symbol xc2;
    }
    //  Resource - new type for Char40
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TType_Symbol
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        string xc;
    }
}

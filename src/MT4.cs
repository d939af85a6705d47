using System; //  METATRADER4 connection functions class
using System.Runtime.InteropServices;

using CRecOrderGet = SelneLin.TRecOrderGet;
using CRecOrderSet = SelneLin.TRecOrderSet;

namespace SelneLin
{
    /// <summary>
    /// The pointer refers to OrderCount records laid out as TRecOrderGet with no padding. Read them
    /// with Marshal.PtrToStructure at a stride of Marshal.SizeOf(typeof(TRecOrderGet)), which is
    /// 316 bytes. Keep the delegate referenced for as long as native code may still call it, or the
    /// garbage collector can reclaim it.
    /// </summary>
    public delegate void MetaServerOrderGetArrayCallback(
        long OrderCount,
        IntPtr PtrTRecServerOrderGet
        );

    /// <summary>
    /// Each call delivers one record, already marshalled into a managed copy. The same rule
    /// applies: keep the delegate referenced while native code may call it.
    /// </summary>
    public delegate void MetaServerOrderGetCallback(
        long OrderCount,
        CRecOrderGet ServerOrderGet
        );
    /// <summary>
    /// Both connect and order-set use this callback, so it carries only an integer result code.
    /// </summary>
    public delegate void MetaConnectCallback(
        int ResultCode
        );

    //------------------------------------
    //  Main klas for METATRADER-4 server
    public class CMetaTrader4
    {
        //  Receiving a pointer to all order records -> array RecOrderGet TRecOrderGet
        [DllImport("METASERVER_API.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]  // for Bool
        public static extern bool MetaServerOrderGetArray(UInt32 login,
                        String password, String server, Int32 userid, MetaServerOrderGetArrayCallback Callback);

        //  Receiving record at a time - RecOrderGet   TRecOrderGet
        [DllImport("METASERVER_API.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)] 
        public static extern bool MetaServerOrderGet(UInt32 login,
                        String password, String server, Int32 userid, MetaServerOrderGetCallback Callback);

    //  Отправка сообщения о закрытии ордера серверу
    [DllImport("METASERVER_API.dll", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)] 
    public static extern bool MetaServerOrderSet(UInt32 login,
            String password, String server, Int32 userid, ref CRecOrderSet RecOrderSet, MetaConnectCallback Callback);
        //  соединение с METATRADER-4 с заполнением структуры RecServerSet
    [DllImport("METASERVER_API.dll", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)] 
    public static extern bool MetaServerConnect(UInt32 login,
            String password, String server, Int32 userid, MetaConnectCallback Callback);
        //  Проверка на соединение с METATRADER-4
    [DllImport("METASERVER_API.dll", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool MetaServerIsConnection();
        //  Получение номера ошибки - при ошибке = 8 (at Send), и 9 (at Receive)
    [DllImport("METASERVER_API.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int MetaServerManagerLastError();
        //  Получение номера сообщения Send == 8, Receive == 0
    [DllImport("METASERVER_API.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int MetaServerManagerLastErrorFunc();
    };//-------------------------------------
}

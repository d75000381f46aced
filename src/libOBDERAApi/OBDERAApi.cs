/*
 * Loads a native heartbeat library that matches the process bitness, binds three of its exports to
 * managed delegates and exposes them through public wrapper methods. The constructor checks a key
 * and then calls initalDll, which loads the library, resolves the exports and registers
 * CBFunOnConnect as the native connection callback. Native connection notifications then pass
 * through CBFunOnConnect into the EvOnConnect event. The wrappers assume initalDll succeeded; if
 * LoadLibrary fails, their delegate fields stay null.
 */
using System;
using System.Runtime.InteropServices;


namespace libOBDERAApi
{
    public class OBDERAApi
    {
        private const string _ALLOW_KEY = "827A47D3-F6E8-4D77-A60A-08B022723A6A";

        /// <summary>
        /// 輔助DLL的HANDLE
        /// </summary>
        private IntPtr _HDll;

        /// <summary>
        /// Native signature for registering the connection callback; the OnConnect delegate is
        /// marshaled to native code as a function pointer.
        /// </summary>
        private delegate bool LFunRegistOnconnect(OnConnect On);// Delegate Function--(註冊函數) Bool 連結
        private LFunRegistOnconnect _FunRegistOnconnect;

        /// <summary>
        /// 啟動心跳偵測
        /// </summary>
        private delegate int LFunOpenStart(byte[] ip, byte[] port, byte[] id, byte[] Pass, byte[] mc);
        private LFunOpenStart _FunOpenStart;

        /// <summary>
        /// 關閉心跳偵測
        /// </summary>
        private delegate int LFunCloseEnd(byte[] mc);
        private LFunCloseEnd _FunCloseEnd;

        public delegate void OnConnect(int connstate, string cMsg, string sAccount, string sPass, string sBrokerNo);
        /// <summary>
        /// Holds the delegate handed to native code, so it stays reachable and is not garbage
        /// collected while the library can still call it.
        /// </summary>
        public OnConnect OC;

        public event OnConnect EvOnConnect;

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpLibFileName);
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);
        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// DLL載入狀態
        /// </summary>
        private bool _bLoadDll = false;

        /// <summary>
        /// 心跳站含類別
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public OBDERAApi(String allowKey)
        {
            // Any string other than the constant is rejected with ArgumentException before the
            // library is loaded.
            if (allowKey != _ALLOW_KEY)
            {
                //沒有指定驗證碼，不允許使用類別
                throw new ArgumentException("無法啟用KMDCApi[OBDERAApi]");
            }

            // The return value is ignored, so a failed load still leaves a constructed object
            // whose wrapper methods cannot work.
            initalDll();
        }

        public void CBFunOnConnect(int connstate, string cMsg, string sAccount, string sPass, string sBrokerNo)
        {
            // With no subscribers, the notification is dropped.
            if (EvOnConnect != null)// Check
            {
                EvOnConnect(connstate, cMsg, sAccount, sPass, sBrokerNo);
            }
        }

        public bool FunRegistOnconnect(OnConnect setevent)
        {
            return _FunRegistOnconnect(setevent);
        }

        public int FunCloseEnd(Byte[] mc)
        {
            return _FunCloseEnd(mc);
        }

        public int FunOpenStart(byte[] ip, byte[] port, byte[] id, byte[] Pass, byte[] mc)
        {
            return _FunOpenStart(ip, port, id, Pass, mc);
        }

        /// <summary>
        /// 確認是否為64位元處理
        /// </summary>
        public static bool Is64BitProcess
        {
            get
            {
                return IntPtr.Size == 8;
            }
        }

        /// <summary>
        /// 輔助DLL初始化
        /// </summary>
        public int initalDll()
        {
            // After a successful load, repeat calls return 0 without loading again.
            if (_bLoadDll == true)
            {
                return 0;
            }

            String FILE_PATH = "";
            // A process can load only a DLL of its own bitness, so pointer size picks the build:
            // IntPtr.Size 8 selects libOBDERAApi.dll, and 4 selects the x86 file.
            if (Is64BitProcess == true)
            {
                FILE_PATH = "libOBDERAApi.dll";
            }
            else
            {
                FILE_PATH = "libOBDERAApi_x86.dll";
            }

            _HDll = LoadLibrary(FILE_PATH);//載入DLL檔

            // A zero handle means the file could not be loaded; -1 is returned and _bLoadDll stays
            // false.
            if (_HDll == IntPtr.Zero)//當檔案讀取失敗時
            {
                return -1;
            }

            try
            {
                var zProc = GetProcAddress(_HDll, "FunRegistOnconnect");
                _FunRegistOnconnect = (LFunRegistOnconnect)Marshal.GetDelegateForFunctionPointer(zProc, typeof(LFunRegistOnconnect));


                zProc = GetProcAddress(_HDll, "FunOpenStart");
                _FunOpenStart = (LFunOpenStart)Marshal.GetDelegateForFunctionPointer(zProc, typeof(LFunOpenStart));

                zProc = GetProcAddress(_HDll, "FunCloseEnd");
                _FunCloseEnd = (LFunCloseEnd)Marshal.GetDelegateForFunctionPointer(zProc, typeof(LFunCloseEnd));

                // Registration comes after all three exports are bound, because FunRegistOnconnect
                // calls through _FunRegistOnconnect.
                OC = CBFunOnConnect;
                FunRegistOnconnect(OC);

                _bLoadDll = true;
            }
            catch(Exception ex)
            {
                // Any exception while binding exports or registering the callback is written to
                // the console and reported as -1.
                Console.WriteLine(ex.ToString());
                _bLoadDll = false;
                return -1;
            }

            return 0;
        }

        ~OBDERAApi()
        {
            try
            {
                // Finalization only clears the load flag.
                _bLoadDll = false;
                return;
            }
            catch
            {
                return;
            }
        }
    }
}

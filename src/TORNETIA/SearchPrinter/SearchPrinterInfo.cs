namespace TORNETIA.SearchPrinter{
    /// <summary>プリンターの情報を保持するクラス。</summary>
    public class SearchPrinterInfo{
        /// <summary>インターフェースのタイプ</summary>
        public int    InterfaceType;
        /// <summary>ET01</summary>
        public const  int INTERFACETYPE_IF1_ET01 = 0;
        /// <summary>WF01</summary>
        public const  int INTERFACETYPE_IF1_WF01 = 1;
        /// <summary>ES01</summary>
        public const  int INTERFACETYPE_IF1_ES01 = 2;
        /// <summary>IPアドレス</summary>
        public string IPAddress = "";
        /// <summary>MACアドレス</summary>
        public string MACAddress = "";
        /// <summary>デバイス名</summary>
        public string DeviceName = "";
        /// <summary>ユニークネーム</summary>
        public string UniqueName = "";
        /// <summary>探索に使用したローカルIP</summary>
        public string LocalIPAddress = "";
    }
}

namespace TORNETIA.SearchPrinter{
    /// <summary>IP設定情報を保持するクラス。</summary>
    public class IpSettingsInfo{
        /// <summary>動的IP設定無効の時の値 </summary>
        public const int DHCP_DISABLE     =0;
        /// <summary>動的IP設定有効の時の値</summary>
        public const int DHCP_ENABLE      =1;
        /// <summary>IP設定はできるが動的IP設定非対応の時の値</summary>
        public const int DHCP_UNSUPPORTED =2;
        /// <summary>　動的IPのサポート情報</summary>
        public int    DHCPSupport;
        /// <summary>　IPアドレス</summary>
        public string IPAddress = "";
        /// <summary>　IPマスク</summary>
        public string IPMask = "";
        /// <summary>　IPゲート</summary>
        public string IPGate = "";
    }
}

/*
 * Reads and changes the IPv4 settings of network printers found by SearchPrinter, choosing an
 * ET01, WF01 or ES01 interface object from SearchPrinterInfo.InterfaceType on each call. The
 * MAC-address overload of SetIPSettings drives the whole sequence. It validates the text inputs
 * with the static checkers, finds the printer by repeated searches in GetWiFiPrinterInfo, fills
 * omitted values from GetIpSettingsInfo, applies them through the SearchPrinterInfo overload, then
 * searches again to confirm. Every public method that talks to a printer takes the same static
 * lock; a thread may re-enter a lock it holds, so these nested calls do not block each other,
 * while other threads wait. Gateways pass through adjustGateway both when read back and before
 * being sent, so their network part always matches the address.
 */
using System;
using System.Threading;

namespace TORNETIA.SearchPrinter{
    /// <summary>プリンターのIP設定を行うクラス。</summary>
    internal class IpSettings{
        /// <summary>成功</summary>
        public const int CMP_SUCCESS            =0;
        /// <summary>不正な処理</summary>
        public const int CMP_E_ILLEGAL          =1101;
        /// <summary>失敗</summary>
        public const int CMP_E_FAILURE          =1104;
        /// <summary>タイムアウト</summary>
        public const int CMP_E_TIMEOUT          =1105;
        /// <summary>検索結果なし</summary>
        public const int CMP_E_NO_LIST          =1106;
        /// <summary>キャンセル</summary>
        public const int CMP_CANCEL             =1;
        /// <summary>IF1_ET01</summary>
        public const int IFTYPE_ET01 = 0;
        /// <summary>IF1_WF01</summary>
        public const int IFTYPE_WF01 = 1;
        /// <summary>IF1_ES01</summary>
        public const int IFTYPE_ES01 = 2;
        /// <summary>IF1_WF01の情報</summary>
        /// <remarks>IF1_WF01では指定したパラメータのみ変更する仕様</remarks>
        private IF1_WF01_Info2 m_IF1_WF01_Info2;

        /// <summary>
        /// Settingクラス初期化
        /// </summary>
        public IpSettings(){
        }

        /// <summary>
        /// プリンタへログインが必要か判別します。
        /// </summary>
        /// <param name="searchInfo">対称プリンタの情報</param>
        /// <returns>ログインが必要かどうか</returns>
        static public bool needsLogin(SearchPrinterInfo searchInfo){
            // Returns false for every interface type; values outside the three constants also fall
            // through with the initial false.
            bool rc = false;
            // ポートのタイプにより、処理を分ける
            switch(searchInfo.InterfaceType){
                case IFTYPE_ET01:   // IF1_ET01
                    rc = false;
                    break;
                case IFTYPE_WF01:   // IF1_WF01
                    rc = false;
                    break;
                case IFTYPE_ES01:   // IF1_ES01
                    rc = false;
                    break;
            }
            return rc;
        }


        /// <summary>
        /// プリンタへログインします。
        /// </summary>
        /// <param name="searchInfo">対称プリンタの情報</param>
        /// <param name="userName">ログインユーザ名</param>
        /// <param name="password">ログインパスワード</param>
        /// <returns>成功、ログイン済、失敗、不正な処理</returns>
        public int Login(SearchPrinterInfo searchInfo, string userName, string password){
            lock(lockObject){
                // Only WF01 needs a login exchange; ET01, ES01 and unknown types skip the switch
                // and report CMP_SUCCESS without contacting the printer.
                int  rc = CMP_SUCCESS;
                // ポートのタイプにより、処理を分ける
                switch(searchInfo.InterfaceType){
                    // The MAC passed to the WF01 call comes from IF1_WF01.GetPhysicalAddress on
                    // the local IP that found the printer, rather than from searchInfo.MACAddress.
                    case IFTYPE_WF01:{  // IF1_WF01
                        // ＭＡＣアドレスを取得する。
                        string macAddress = IF1_WF01.GetPhysicalAddress(searchInfo.LocalIPAddress);
                        // An empty MAC address ends the call with CMP_E_ILLEGAL, as in
                        // GetIpSettingsInfo, since no login can be sent.
                        if(macAddress.Length == 0){
                            return CMP_E_ILLEGAL;
                        }
                        IF1_WF01 s = new IF1_WF01();
                        rc = s.Login(searchInfo.LocalIPAddress, macAddress, searchInfo.UniqueName, userName, password);
                    }break;
                }
                return rc;
            }
        }


        /// <summary>
        /// プリンタからログアウトします。
        /// </summary>
        /// <param name="searchInfo">対称プリンタの情報</param>
        /// <returns>成功、ログイン済、失敗、不正な処理</returns>
        public int Logout(SearchPrinterInfo searchInfo){
            lock(lockObject){
                // As with Login, interface types other than WF01 leave rc at CMP_SUCCESS and
                // nothing is sent.
                int  rc = CMP_SUCCESS;
                // ポートのタイプにより、処理を分ける
                switch(searchInfo.InterfaceType){
                    case IFTYPE_WF01:{  // IF1_WF01
                        // ＭＡＣアドレスを取得する。
                        string macAddress = IF1_WF01.GetPhysicalAddress(searchInfo.LocalIPAddress);
                        // As in Login, an unresolved MAC address returns CMP_E_ILLEGAL without a
                        // logout.
                        if(macAddress.Length == 0){
                            return CMP_E_ILLEGAL;
                        }
                        IF1_WF01 s = new IF1_WF01();
                        rc = s.Logout(searchInfo.LocalIPAddress, macAddress, searchInfo.UniqueName);
                    }break;
                }
                return rc;
            }
        }


        /// <summary>
        /// IP設定情報を取得します。
        /// </summary>
        /// <param name="searchInfo">SearchPrinterにて取得した情報を指定します。</param>
        /// <param name="status">処理結果</param>
        /// <returns>IP設定情報</returns>
        public IpSettingsInfo GetIpSettingsInfo(SearchPrinterInfo searchInfo, out int status){
            lock(lockObject){
                // status starts as CMP_E_ILLEGAL so the early WF01 return below reports failure;
                // each branch that reaches the printer overwrites it with the interface's own
                // result.
                status = CMP_E_ILLEGAL;
                // Starts from the searched address plus a default mask, gateway and
                // DHCP_UNSUPPORTED; these survive whenever a branch does not copy a successful
                // reply, and the ES01 branch always keeps them while reporting CMP_SUCCESS.
                IpSettingsInfo  rc  = new IpSettingsInfo();
                rc.IPAddress    = searchInfo.IPAddress;
                rc.IPMask       = "255.255.255.0";
                rc.IPGate       = "0.0.0.1";
                rc.DHCPSupport  = IpSettingsInfo.DHCP_UNSUPPORTED;
                // ポートのタイプにより、処理を分ける
                switch(searchInfo.InterfaceType){
                    case IFTYPE_ET01:{      // IF1_ET01
                        IF1_ET01    setting = new IF1_ET01();
                        // ET01 uses the MAC address recorded during the search. The DHCP field is
                        // parsed with int.Parse, so a reply whose DHCP text is not an integer
                        // throws FormatException out of this method.
                        IF1_ET01_Info2  info = setting.getInfo2(searchInfo.LocalIPAddress, searchInfo.MACAddress, searchInfo.UniqueName, out status);
                        if(status == CMP_SUCCESS){
                            rc.IPAddress    = info.IP;
                            rc.IPMask       = info.SUBNET_MASK;
                            rc.IPGate       = info.GATEWAY;
                            rc.DHCPSupport  = int.Parse(info.DHCP);
                        }
                    }break;

                    case IFTYPE_WF01:{      // IF1_WF01
                        IF1_WF01    setting = new IF1_WF01();
                        // ＭＡＣアドレスを取得する。
                        string macAddress = IF1_WF01.GetPhysicalAddress(searchInfo.LocalIPAddress);
                        if(macAddress.Length == 0){
                            // Returns the defaults with status CMP_E_ILLEGAL, skipping the gateway
                            // adjustment at the end.
                            return rc;
                        }
                        IF1_WF01_Info2  info = setting.getInfo2(searchInfo.LocalIPAddress, macAddress, searchInfo.UniqueName, out status);
                        if(status == CMP_SUCCESS){
                            rc.IPAddress    = info.IP;
                            rc.IPMask       = info.SUBNET_MASK;
                            rc.IPGate       = info.GATEWAY;
                            rc.DHCPSupport  = int.Parse(info.DHCP);
                            // Only a successful WF01 read is stored in m_IF1_WF01_Info2; a failed
                            // read keeps whatever an earlier call stored.
                            m_IF1_WF01_Info2    = info;
                        }
                        setting = null;
                    }break;

                    case IFTYPE_ES01:{      // IF1_ES01
                        status = CMP_SUCCESS;
                    }break;
                    default:{
                        // Unknown interface types return null with status left at CMP_E_ILLEGAL.
                        return null;
                    }
                }
                // デフォルトルートを調整する
                rc.IPGate = adjustGateway(rc.IPAddress, rc.IPMask, rc.IPGate);
                return rc;
            }
        }


        /// <summary>
        /// IP設定を行います。
        /// </summary>
        /// <param name="searchInfo">SearchPrinterにて取得した情報を指定します。</param>
        /// <param name="ipSettingsInfo">IP設定情報を指定します。</param>
        /// <returns>設定結果</returns>
        public int SetIPSettings(ref SearchPrinterInfo searchInfo, IpSettingsInfo ipSettingsInfo){
            lock(lockObject){
                int     rc  = CMP_E_ILLEGAL;
                // Only DHCP_ENABLE turns DHCP on; DHCP_DISABLE and DHCP_UNSUPPORTED both send
                // false.
                bool    dhcp= ipSettingsInfo.DHCPSupport==IpSettingsInfo.DHCP_ENABLE;

                ipSettingsInfo.IPGate = adjustGateway(ipSettingsInfo.IPAddress, ipSettingsInfo.IPMask, ipSettingsInfo.IPGate);

                // ポートのタイプにより、処理を分ける
                switch(searchInfo.InterfaceType){
                    case IFTYPE_ET01:{  // IF1_ET01
                        IF1_ET01    setting = new IF1_ET01();
                        // ET01 takes the searched MAC address and the DHCP flag but no unique
                        // name.
                        rc = setting.setIPSettings(
                            searchInfo.LocalIPAddress,
                            searchInfo.MACAddress,
                            ipSettingsInfo.IPAddress,
                            ipSettingsInfo.IPMask,
                            ipSettingsInfo.IPGate,
                            dhcp
                            );
                    }break;

                    case IFTYPE_WF01:{  // IF1_WF01
                        IF1_WF01    setting = new IF1_WF01();
                        // ＭＡＣアドレスを取得する。
                        string macAddress = IF1_WF01.GetPhysicalAddress(searchInfo.LocalIPAddress);
                        if(macAddress.Length == 0){
                            // An unresolved MAC returns CMP_E_ILLEGAL without sending anything and
                            // without the pause below.
                            return rc;
                        }
                        rc = setting.setIPSettings(
                            searchInfo.LocalIPAddress,
                            macAddress,
                            searchInfo.UniqueName,
                            ipSettingsInfo.IPAddress,
                            ipSettingsInfo.IPMask,
                            ipSettingsInfo.IPGate,
                            dhcp
                            );
                        setting         = null;
                    }break;

                    case IFTYPE_ES01:{  // IF1_ES01
                        IF1_ES01    setting = new IF1_ES01();
                        // ES01 is given neither a MAC address nor the DHCP flag, so only the
                        // address, mask and gateway reach it.
                        rc = setting.setIPSettings(
                            searchInfo.LocalIPAddress,
                            searchInfo.UniqueName,
                            ipSettingsInfo.IPAddress,
                            ipSettingsInfo.IPMask,
                            ipSettingsInfo.IPGate
                            );
                    }break;
                    // Unknown interface types leave rc at CMP_E_ILLEGAL.
                    default:{
                    }break;
                }
                // ５秒待機して設定がプリンタに反映されてから戻る
                if(rc == CMP_SUCCESS){
                    // The pause runs while the static lock is held, so other threads calling any
                    // locked method of this class wait as well.
                    Thread.Sleep(5000);
                }
                return rc;
            }
        }


        /// <summary>
        /// 動的IP設定のオン・オフを行います。
        /// </summary>
        /// <param name="macAddress">MACアドレス</param>
        /// <param name="enableDHCP">true:DHCP使用 false:DHCP未使用</param>
        /// <param name="ipAddress">IPアドレス</param>
        /// <param name="subnetMask">サブネットマスク</param>
        /// <param name="defaultGateway">デフォルトゲートウェイ</param>
        /// <returns>SetIPSettingsStatusMessage参照</returns>
        /// <remarks>デフォルトゲートウェイを指定しない場合、nullに設定してください。</remarks>
        public int SetIPSettings(string macAddress, bool enableDHCP, string ipAddress, string subnetMask, string defaultGateway){
            lock(lockObject){
                int rc = CMP_E_ILLEGAL;

                SearchPrinterInfo   searchInfo;
                IpSettingsInfo      ipSettingInfo   = new IpSettingsInfo();
                // Seconds allowed for GetWiFiPrinterInfo to find the printer before the change and
                // after it; both lie inside its accepted range of 1 to 180.
                int                 timeoutBefore   = 10;
                int                 timeoutAfter    = 90;
                DebugWriteLine("SetIPSettings(" + macAddress + ", " + enableDHCP.ToString() + ", " + ipAddress + ", " + subnetMask + ", " + defaultGateway +") --- START ---");

                // MACアドレスのチェック
                if(!isMacAddress(macAddress)){
                    // An invalid MAC returns CMP_E_ILLEGAL before any network traffic.
                    return rc;
                }

                // 動的IP設定の有効無効
                if(enableDHCP == false){ // 動的IP設定を無効にする場合、パラメータの妥当性をチェック
                    // IPアドレスのチェック
                    if(!isIPv4Address(ipAddress)){
                        // isIPv4Address refuses null, so a static setting needs all three values;
                        // only the DHCP branch lets any of them be null. The checks go from text
                        // format to mask shape to subnet membership.
                        return rc;
                    }
                    // サブネットマスクのチェック
                    if(!isIPv4Address(subnetMask)){
                        return rc;
                    }
                    // デフォルトゲートウェイのチェック
                    if(!isIPv4Address(defaultGateway)){
                        return rc;
                    }
                    
                    // サブネットマスクの妥当性チェック
                    if(!isValidSubnetMask(subnetMask)){
                        return rc;
                    }

                    // IPアドレスの妥当性チェック
                    if(!isValidIpAddress(ipAddress, subnetMask)){
                        return rc;
                    }
                    // デフォルトゲートウェイの妥当性チェック
                    if(!isValidDefaultGateway(ipAddress, subnetMask, defaultGateway)){
                        return rc;
                    }
                    ipSettingInfo.DHCPSupport = IpSettingsInfo.DHCP_DISABLE;
                }else{ // 動的IP設定を有効にする場合、パラメータの妥当性をチェック
                    // IPアドレスのチェック
                    if(ipAddress != null && !isIPv4Address(ipAddress)){
                        return rc;
                    }
                    // サブネットマスクのチェック
                    if(subnetMask != null && !isIPv4Address(subnetMask)){
                        return rc;
                    }
                    // デフォルトゲートウェイのチェック
                    if(defaultGateway != null && !isIPv4Address(defaultGateway)){
                        return rc;
                    }

                    // Boards whose MAC begins with this prefix, in either case, are refused when
                    // DHCP is asked for.
                    if(macAddress.StartsWith("00:C0:EB:", StringComparison.OrdinalIgnoreCase)){ // PUT100の場合は、DHCP設定を無効にする。
                        return rc;
                    }
                    ipSettingInfo.DHCPSupport = IpSettingsInfo.DHCP_ENABLE;
                }
                // With DHCP, a null value is kept here and later replaced from the printer's
                // current settings.
                ipSettingInfo.IPAddress     = ipAddress;
                ipSettingInfo.IPMask        = subnetMask;
                ipSettingInfo.IPGate        = defaultGateway;

                // 対象のプリンタの情報を取得する
                DebugWriteLine("GetWiFiPrinterInfo(" + macAddress + ", " + timeoutBefore.ToString() +", ) --- START ---:");
                // Finds the printer by MAC, polling searches for up to 10 seconds; the returned
                // entry supplies the interface type and local IP that the later calls need.
                searchInfo = GetWiFiPrinterInfo(macAddress, timeoutBefore, out rc);
                DebugWriteLine("GetWiFiPrinterInfo(" + macAddress + ", " + timeoutBefore.ToString() +", ) ---- END ---- result:" + rc.ToString());
                if(rc != CMP_SUCCESS){
                    // Any search failure, including CMP_E_TIMEOUT, is reported as CMP_E_NO_LIST.
                    return SearchPrinter.CMP_E_NO_LIST;
                }

                // 指定されていない項目があった場合は現在プリンタに設入れられているIP情報
                DebugWriteLine("GetIpSettingsInfo() --- START ---");
                // Current settings are read even when nothing is missing; their status only
                // matters if some value has to be taken from them.
                IpSettingsInfo currIpSettingInfo = GetIpSettingsInfo(searchInfo, out rc);
                DebugWriteLine("GetIpSettingsInfo() ---- END ---- result: DHCPSupport:" + currIpSettingInfo.DHCPSupport.ToString() + " IP:" + currIpSettingInfo.IPAddress + " Mask:" + currIpSettingInfo.IPMask + " Gate:" + currIpSettingInfo.IPGate);
                if(ipSettingInfo.IPAddress == null      || ipSettingInfo.IPMask == null         || ipSettingInfo.IPGate == null){
                    if(rc != CMP_SUCCESS){
                        // Missing values cannot be completed from a failed read, so the call ends
                        // before sending anything.
                        return CMP_E_ILLEGAL;
                    }
                    if(ipSettingInfo.IPAddress == null){
                        ipSettingInfo.IPAddress = currIpSettingInfo.IPAddress;
                    }
                    if(ipSettingInfo.IPMask == null){
                        ipSettingInfo.IPMask = currIpSettingInfo.IPMask;
                    }
                    if(ipSettingInfo.IPGate == null){
                        ipSettingInfo.IPGate = currIpSettingInfo.IPGate;
                    }
                }
                // 動的IP設定で設定を行う。
                DebugWriteLine("SetIPSettings( InterfaceType:" + searchInfo.InterfaceType.ToString() + ", DHCPSupport:" + ipSettingInfo.DHCPSupport.ToString() + ", IPAddress:" + ipSettingInfo.IPAddress + ", IPMask:" + ipSettingInfo.IPMask + ", IPGate:" + ipSettingInfo.IPGate + ") --- START ---");
                // Applies the settings; on success this includes the five-second pause in the
                // other overload.
                rc = SetIPSettings(ref searchInfo, ipSettingInfo);
                DebugWriteLine("SetIPSettings( InterfaceType:" + searchInfo.InterfaceType.ToString() + ", DHCPSupport:" + ipSettingInfo.DHCPSupport.ToString() + ", IPAddress:" + ipSettingInfo.IPAddress + ", IPMask:" + ipSettingInfo.IPMask + ", IPGate:" + ipSettingInfo.IPGate + ") ---- END ---- result:" + rc.ToString());
                if(rc == CMP_SUCCESS){
                    // 対象のプリンタの情報を取得する
                    DebugWriteLine("GetWiFiPrinterInfo(" + macAddress + ", " + timeoutAfter.ToString() +", ) --- START ---");
                    SearchPrinterInfo after = GetWiFiPrinterInfo(macAddress, timeoutAfter, out rc);
                    DebugWriteLine("GetWiFiPrinterInfo(" + macAddress + ", " + timeoutAfter.ToString() +", ) ---- END ---- result:" + rc.ToString());
                    if(rc == CMP_SUCCESS){
                        // With DHCP any rediscovered address counts as success; a static setting
                        // succeeds only if the printer now reports exactly the requested address
                        // string, compared as text, e.g. 192.168.1.50.
                        if(enableDHCP == true || (enableDHCP == false && after.IPAddress == ipSettingInfo.IPAddress)){
                            return rc;
                        }
                    }
                }
                // Every other path after the apply step returns CMP_E_ILLEGAL: a failed apply, a
                // printer not found again, or an address mismatch. In the last two cases the
                // settings have already been sent.
                return CMP_E_ILLEGAL;
            }
        }

        /// <summary>
        /// MACアドレスのチェック
        /// </summary>
        /// <param name="macAddress">チェックするMACアドレス</param>
        /// <returns>true:妥当 false妥当でない</returns>
        static public bool isMacAddress(string macAddress){
            if(macAddress == null){
                return false;
            }
            // Surrounding spaces are trimmed first; what remains must be exactly six
            // colon-separated two-digit hex groups, 17 characters in all, e.g. 00:11:22:aa:bb:cc,
            // in either case.
            macAddress = macAddress.Trim();
            if(macAddress.Length != 17){
                return false;
            }

            string[] temp = macAddress.Split(':');
            if(temp.Length != 6){
                return false;
            }
            foreach(string t in temp){
                if(t.Length != 2){
                    return false;
                }
                try{
                    int.Parse(t, System.Globalization.NumberStyles.HexNumber);
                }catch{
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// IPv4アドレスのチェック
        /// </summary>
        /// <param name="ipv4Address">チェックするIPv4アドレス</param>
        /// <returns>true:妥当 false:妥当でない</returns>
        static public bool isIPv4Address(string ipv4Address){
            if(ipv4Address == null){
                return false;
            }
            ipv4Address = ipv4Address.Trim();
            if(ipv4Address.Length < 7 || 15 < ipv4Address.Length){
                return false;
            }
            string[] temp = ipv4Address.Split('.');
            if(temp.Length != 4){
                return false;
            }
            foreach(string t in temp){
                if(t.Length < 1 || 3 < t.Length){
                    return false;
                }
                int i;
                if(!int.TryParse(t, out i)){
                    return false;
                }
                if(i < 0 || 255 < i){
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// IPアドレスをlong値に変換
        /// </summary>
        /// <param name="ipv4Address">IPv4アドレス</param>
        /// <returns>IPアドレスをlong値</returns>
        static public long getIPv4Address(string ipv4Address){
            long rc;

            rc = 0;
            if(!isIPv4Address(ipv4Address)){
                return -1;
            }
            try{
                byte[]  temp = System.Net.IPAddress.Parse(ipv4Address).GetAddressBytes();
                    // Octets are packed most significant first, matching the dotted order.
                    rc |= (long)temp[0]<<24;
                    rc |= (long)temp[1]<<16;
                    rc |= (long)temp[2]<<8;
                    rc |= (long)temp[3]<<0;
            }catch(Exception ex){
                DebugWriteLine(ex.Message);
                return -1;
            }
            return rc;
        }

        /// <summary>
        /// サブネットマスクの妥当性チェック
        /// </summary>
        /// <param name="subnetMask">サブネットマスク</param>
        /// <returns>true:妥当 false妥当でない</returns>
        static public bool isValidSubnetMask(string subnetMask){
            long ip = getIPv4Address(subnetMask);
            if(ip == -1){
                return false;
            }
            bool bit = true;
            for(long mask = 1L << 31; mask != 0; mask >>= 1){
                bool ipBit = ((ip & mask) != 0);
                if(bit){
                    bit = ipBit;
                }else{
                    if(ipBit){
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// IPアドレスの妥当性チェック
        /// </summary>
        /// <param name="ipAddress">IPアドレス</param>
        /// <param name="subnetMask">サブネットマスク</param>
        /// <returns>true:妥当 false:妥当でない</returns>
        static public bool isValidIpAddress(string ipAddress, string subnetMask){
            try{
                long ip = getIPv4Address(ipAddress);
                if(ip == -1){
                    return false;
                }
                long mask = getIPv4Address(subnetMask);
                if(mask == -1){
                    return false;
                }
                byte[] ipBuff = System.Net.IPAddress.Parse(ipAddress).GetAddressBytes();
                // First octets 0 and 224 (multicast) to 255 are rejected outright.
                if(ipBuff[0] < 1 || 223 < ipBuff[0]){   // 先頭の値が0000の場合、1111の場合、以下のメソッドが排除できない。
                    return false;
                }
                long net =  (ip & mask);                // ネットワークアドレス
                if( net == 0 || net == mask ){          // ネットワークアドレスが0000の場合、1111の場合、以下のメソッドが排除できない。
                    return false;
                }
                long host = (~mask) & 0xFFFFFFFF; // ホストアドレスのビットマスク
                long num = (ip & host);
                if(num == 0 || num == host){
                    return false;
                }
            }catch{
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// デフォルトゲートウェイの妥当性チェック
        /// </summary>
        /// <param name="ipAddress">IPアドレス</param>
        /// <param name="subnetMask">サブネットマスク</param>
        /// <param name="defaultGateway">デフォルトゲートウェイ</param>
        /// <returns>true:妥当 false:妥当でない</returns>
        static public bool isValidDefaultGateway(string ipAddress, string subnetMask, string defaultGateway){
            long ip = getIPv4Address(ipAddress);
            if(ip == -1){
                return false;
            }
            long mask = getIPv4Address(subnetMask);
            if(mask == -1){
                return false;
            }
            long gateway = getIPv4Address(defaultGateway);
            if(gateway == -1){
                return false;
            }
            long net    = ip & mask;
            long gwNet  = gateway & mask;
            if(net != gwNet){
                return false;
            }
            return true;
        }


        /// <summary>
        /// 対象のプリンタの情報を取得します。
        /// </summary>
        /// <param name="macAddress">対象のプリンタのｍａｃアドレス</param>
        /// <param name="timeout">タイムアウト（1～180秒）</param>
        /// <param name="status">ステータス</param>
        /// <returns>対象のプリンタの情報</returns>
        public SearchPrinterInfo GetWiFiPrinterInfo(string macAddress, int timeout, out int status){
            lock(lockObject){
                status = CMP_E_ILLEGAL;
                SearchPrinterInfo result = null;
                // A null MAC, or a timeout outside 1 to 180 seconds, returns null with status
                // CMP_E_ILLEGAL.
                if(macAddress == null || timeout < 1 || 180 < timeout){
                    return result;
                }

                // Each pass runs a two-second search, which is inside the 1 to 30 seconds that
                // searchNetPrinter accepts.
                int      timeoutDef = 2;
                // Environment.TickCount wraps about every 24.9 days; the elapsed time, a difference
                // of two counts, stays right across the wrap.
                int      timeoutStart = Environment.TickCount;

                SearchPrinter devices = new SearchPrinter();
                while(true){
                    // プリンタの探索を行った結果を取得する
                    devices.searchESCPOSPrinter(timeoutDef, out status);
                    // status holds each pass's search result until a match or the timeout replaces
                    // it.
                    if(status == CMP_SUCCESS){
                        SearchPrinterInfo[] list = devices.getSearchedPrinterInfo();

                        foreach(SearchPrinterInfo info in list){
                            DebugWriteLine("MAC:[" + info.MACAddress + "] IP:[" + info.IPAddress + "]");
                            if(string.Compare(macAddress, info.MACAddress, true) == 0 && string.Compare(info.IPAddress, "0.0.0.0", true) != 0){
                                result = info;
                                status = CMP_SUCCESS;
                                return result;
                            }
                        }
                    }
                    // The deadline is checked only after a full pass. With timeout 10, passes of
                    // roughly 2.5 seconds (a 2-second search plus the 0.5-second sleep) repeat
                    // until more than 10000 ms have passed, so the wait can overrun by up to one
                    // pass.
                    if(timeout * 1000 < Environment.TickCount - timeoutStart){
                        status = CMP_E_TIMEOUT;
                        break;
                    }
                    Thread.Sleep(500);
                }
                return result;
            }
        }

        /// <summary>デフォルトルートの調整</summary>
        /// <param name="ipAddress">IPアドレス</param>
        /// <param name="ipMask">サブネットマスク</param>
        /// <param name="ipGate">デフォルトルート</param>
        /// <returns>調整後のデフォルトルート</returns>
        private string adjustGateway(string ipAddress, string ipMask, string ipGate){
            string  rc = ipGate;
            try{
                byte[]  ia = System.Net.IPAddress.Parse(ipAddress).GetAddressBytes();
                byte[]  im = System.Net.IPAddress.Parse(ipMask   ).GetAddressBytes();
                byte[]  ig = System.Net.IPAddress.Parse(ipGate   ).GetAddressBytes();
                for(int i=0; i<ia.Length; i++){
                    ia[i] &= im[i];
                    ia[i] |= (byte)(ig[i] & ~im[i]);
                }
                rc = new System.Net.IPAddress(ia).ToString();
            }catch{
            }
            return rc;
        }

        private static void DebugWriteLine(string message){
        }
        /// <summary>
        /// Static, so all IpSettings instances share one lock; SearchPrinter uses its own separate
        /// lock object.
        /// </summary>
        private static readonly object lockObject = new object();
    }
}

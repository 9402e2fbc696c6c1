/*
 * Finds network printers by running the ET01, WF01 and ES01 discovery objects side by side and
 * merging what they report into one address list and one SearchPrinterInfo list.
 * searchESCPOSPrinter calls searchNetPrinter under a static lock and copies the merged results
 * into two static arrays, which getSearchedPrinterInfo then hands out. These arrays are shared by
 * every instance, so a caller sees the results of the latest search made by any instance. Each
 * extract method converts one interface's records into SearchPrinterInfo and tags them with the
 * interface type that IpSettings switches on.
 */
using System.Threading;

namespace TORNETIA.SearchPrinter{
    /// <summary>プリンターの検索を行うクラス。</summary>
    internal class SearchPrinter{
        /// <summary>成功</summary>
        public const int CMP_SUCCESS    = 0;
        /// <summary>不正な処理</summary>
        public const int CMP_E_ILLEGAL  = 1101;
        /// <summary>失敗</summary>
        public const int CMP_E_FAILURE  = 1104;
        /// <summary>検索結果なし</summary>
        public const int CMP_E_NO_LIST  = 1106;
        /// <summary>SearchPrinter変数の保持</summary>
        static private string[]             m_searchPrinterAddress;
        /// <summary>
        /// Static and shared by every instance; it stays null until the first search finishes, and
        /// getSearchedPrinterInfo turns that null into an empty array.
        /// </summary>
        static private SearchPrinterInfo[]  m_searchPrinterInfo;

        /// <summary>
        /// SearchPrinterクラスを初期化します。
        /// </summary>
        public SearchPrinter(){
        }


        /// <summary>
        /// ESC/POSプリンターの検索を行います。
        /// </summary>
        /// <param name="searchTime">検索時間を秒単位で指定してください。3秒以下はプリンターの発見率が低下しますのでおすすめしません。</param>
        /// <returns>検索したプリンターのアドレスの配列</returns>
        public string[] searchESCPOSPrinter(int searchTime){
            int result;
            // The status is discarded; only the address array comes back.
            return searchESCPOSPrinter(searchTime, out result);
        }


        /// <summary>
        /// ESC/POSプリンターの検索を行います。
        /// </summary>
        /// <param name="searchTime">検索時間を秒単位で指定してください。3秒以下はプリンターの発見率が低下しますのでおすすめしません。</param>
        /// <param name="status">検索の結果が戻ります。</param>
        /// <returns>検索したプリンターのアドレスの配列</returns>
        public string[] searchESCPOSPrinter(int searchTime, out int status){
            lock(lockObject){
                string                 [] one;
                SearchPrinterInfo           [] info;
                int                            num;
                    
                // num is the merged address count, and both copies take that many entries, so the
                // info array must also hold at least num items.
                status   = searchNetPrinter(searchTime, out one, out info, out num);
                m_searchPrinterAddress = new string               [num];
                System.Array.Copy(one , 0, m_searchPrinterAddress, 0, num);
                m_searchPrinterInfo = new SearchPrinterInfo [num];
                System.Array.Copy(info, 0, m_searchPrinterInfo, 0, num);
                // Read inside the lock, so another thread's search cannot swap the array first.
                return m_searchPrinterAddress;
            }
        }


        /// <summary>
        /// プリンターの一覧情報を取得します。
        /// </summary>
        /// <returns>検索したプリンターの一覧情報</returns>
        public SearchPrinterInfo[] getSearchedPrinterInfo(){
            if(m_searchPrinterInfo != null){
                // Returns the static array itself, so every caller holds the same array until a
                // new search replaces the field.
                return m_searchPrinterInfo;
            }
            return new SearchPrinterInfo[0];
        }


        /// <summary>
        /// プリンターの検索を行います。
        /// </summary>
        /// <param name="searchTime">検索時間を秒単位で指定してください。3秒以下はプリンターの発見率が低下しますのでおすすめしません。３０秒を超える時間を設定した場合は処理のレスポンスに影響します</param>
        /// <param name="ipAddressList">検索したプリンターのアドレスの配列</param>
        /// <param name="infoList">検索したプリンターの一覧情報</param>
        /// <param name="discoveryNumber">検索したプリンターの数</param>
        /// <returns>正常に終了したかの情報(CMP_SUCCESS、CMP_E_FAILURE、CMP_E_ILLEGAL、CMP_E_NO_LIST)</returns>
        private int searchNetPrinter(
            int             searchTime,
            out string[]    ipAddressList,
            out SearchPrinterInfo[] infoList,
            out int         discoveryNumber
        ){
            int rc = CMP_E_ILLEGAL;
            // Search times outside 1 to 30 seconds return CMP_E_ILLEGAL with empty outputs, which
            // the caller then stores as an empty result.
            if(searchTime < 1 || searchTime > 30){
                ipAddressList   = new string[0];
                infoList        = new SearchPrinterInfo[0];
                discoveryNumber = 0;
                return rc;
            }
            IF1_ET01     et01 = new IF1_ET01();
            IF1_WF01     wf01 = new IF1_WF01();
            IF1_ES01     es01 = new IF1_ES01();

            // Each interface gets the same total receive time before its search is started.
            et01.setRecieveTotalTimeout(searchTime);
            wf01.setRecieveTotalTimeout(searchTime);
            es01.setRecieveTotalTimeout(searchTime);

            // 探索をスタートします。	
            int start1_rc = et01.startPrinterCheck();
            int start2_rc = wf01.startPrinterCheck();
            int start3_rc = es01.startPrinterCheck();

            bool enable1 = false;
            bool enable2 = false;
            bool enable3 = false;
            // An interface whose start fails counts as finished at once, so the wait loop never
            // polls it; if all three fail to start, the loop is skipped entirely.
            if(start1_rc == IF1_ET01.IF1_SUCCESS) enable1 = true;
            if(start2_rc == IF1_WF01.IF1_SUCCESS) enable2 = true;
            if(start3_rc == IF1_ES01.IF1_ES01_SUCCESS) enable3 = true;

            // 探索終了まで待機。
            while(enable1 || enable2 || enable3){
                // Polls every 300 ms and drops each interface once isPrinterCheck reports false;
                // the loop ends only when every started interface is done, so it lasts about as
                // long as the slowest one.
                Thread.Sleep(300);
                if(enable1 && !et01.isPrinterCheck()){
                    enable1 = false;
                }
                if(enable2 && !wf01.isPrinterCheck()){
                    enable2 = false;
                }
                if(enable3 && !es01.isPrinterCheck()){
                    enable3 = false;
                }
            }
            // endPrinterCheck is called on all three, including any that never started.
            et01.endPrinterCheck();
            wf01.endPrinterCheck();
            es01.endPrinterCheck();
                
            // 探索したデバイスの情報を受け取るための変数を準備。
            int result1;
            int result2;
            int result3;
            // IF1_ET01を探索
            string[]   ipList1  = et01.getIPAddressList(out result1);
            // IF1_WF01を探索
            string[]   ipList2  = wf01.getIPAddressList(out result2);
            // IF1_ES01を探索
            string[]   ipList3  = es01.getIPAddressList(out result3);

            // IF1_ET01 と IF1_WF01と IF1_ES01を探索し統合
            ipAddressList = new string[ipList1.Length + ipList2.Length + ipList3.Length];
            // Addresses are appended in ET01, WF01, ES01 order, and the info list below uses the
            // same order.
            System.Array.Copy(ipList1, 0, ipAddressList, 0                    , ipList1.Length);
            System.Array.Copy(ipList2, 0, ipAddressList, ipList1.Length        , ipList2.Length);
            System.Array.Copy(ipList3, 0, ipAddressList, ipList1.Length+ipList2.Length, ipList3.Length);

            // The count comes from the address lists, not from the info lists.
            discoveryNumber = ipList1.Length + ipList2.Length + ipList3.Length;


            IF1_ET01_Info[] list1;
            IF1_WF01_Info[] list2;
            IF1_ES01_Info[] list3;
            list1 = et01.getInfoList();
            list2 = wf01.getInfoList();
            list3 = es01.getInfoList();
            SearchPrinterInfo[] searchInfo1   = extractIF1_ET01Info(list1);
            SearchPrinterInfo[] searchInfo2   = extractIF1_WF01Info(list2);
            SearchPrinterInfo[] searchInfo3   = extractIF1_ES01Info(list3);

            // IF1_ET01 と IF1_WF01と IF1_ES01を探索し統合
            infoList = new SearchPrinterInfo[searchInfo1.Length + searchInfo2.Length + searchInfo3.Length];
            System.Array.Copy(searchInfo1, 0, infoList, 0                    , searchInfo1.Length);
            System.Array.Copy(searchInfo2, 0, infoList, searchInfo1.Length        , searchInfo2.Length);
            System.Array.Copy(searchInfo3, 0, infoList, searchInfo1.Length+searchInfo2.Length, searchInfo3.Length);

            // One successful interface makes the whole search succeed. CMP_E_NO_LIST needs all
            // three to report no list, and any other mix gives CMP_E_FAILURE; e.g. ET01 and ES01
            // with no list plus a WF01 error yields CMP_E_FAILURE.
            if(result2 == IF1_WF01.IF1_SUCCESS || result3 == IF1_ES01.IF1_ES01_SUCCESS || result1 == IF1_ET01.IF1_SUCCESS){
                rc = CMP_SUCCESS;
            }else if(result2 == IF1_WF01.IF1_E_NOLIST && result1 == IF1_ET01.IF1_E_NOLIST && result3 == IF1_ES01.IF1_ES01_E_NOLIST){
                rc = CMP_E_NO_LIST;
            }else{
                rc = CMP_E_FAILURE;
            }

            // インスタンスの解放
            et01 = null;
            wf01 = null;
            es01 = null;
            return rc;
        }


        /// <summary>
        /// SearchPrinter.getSearchedPrinterListの内容を変換します。
        /// </summary>
        /// <param name="list">変換したいリスト</param>
        /// <returns>変換済みリスト</returns>
        private SearchPrinterInfo[] extractIF1_ET01Info(IF1_ET01_Info[] list){
            // A null or empty input gives an empty array, never null, so the merge can always read
            // Length; UniqueName is filled from SerialNumber.
            SearchPrinterInfo[] result   = new SearchPrinterInfo[0];
            if(list != null && list.Length != 0){
                result   = new SearchPrinterInfo[list.Length];
                for(int i = 0; i < list.Length; i++){
                    result[i] = new SearchPrinterInfo();
                    result[i].IPAddress          = list[i].IPAddress;
                    result[i].MACAddress         = list[i].MACAddress;
                    result[i].DeviceName         = list[i].DeviceName;
                    result[i].UniqueName         = list[i].SerialNumber;
                    result[i].LocalIPAddress         = list[i].LocalIPAddress;
                    result[i].InterfaceType             = SearchPrinterInfo.INTERFACETYPE_IF1_ET01;
                }
            }
            return result;
        }


        /// <summary>
        /// SearchPrinter.getSearchedPrinterListの内容を変換します。
        /// </summary>
        /// <param name="list">変換したいリスト</param>
        /// <returns>変換済みリスト</returns>
        private SearchPrinterInfo[] extractIF1_WF01Info(IF1_WF01_Info[] list){
            // As for ET01, a null or empty input gives an empty array; here UniqueName comes from
            // Identify.
            SearchPrinterInfo[] result   = new SearchPrinterInfo[0];
            if(list != null && list.Length != 0){
                result   = new SearchPrinterInfo[list.Length];
                for(int i = 0; i < list.Length; i++){
                    result[i] = new SearchPrinterInfo();
                    result[i].IPAddress          = list[i].IPAddress;
                    result[i].MACAddress         = list[i].MACAddress;
                    result[i].DeviceName         = list[i].DeviceName;
                    result[i].UniqueName         = list[i].Identify;
                    result[i].LocalIPAddress         = list[i].LocalIPAddress;
                    result[i].InterfaceType             = SearchPrinterInfo.INTERFACETYPE_IF1_WF01;
                }
            }
            return result;
        }


        /// <summary>
        /// SearchPrinter.getSearchedPrinterListの内容を変換します。
        /// </summary>
        /// <param name="list">変換したいリスト</param>
        /// <returns>変換済みリスト</returns>
        private SearchPrinterInfo[] extractIF1_ES01Info(IF1_ES01_Info[] list){
            // As for the other two, a null or empty input gives an empty array; here UniqueName
            // comes from Name.
            SearchPrinterInfo[] result   = new SearchPrinterInfo[0];
            if(list != null && list.Length != 0){
                result   = new SearchPrinterInfo[list.Length];
                for(int i = 0; i < list.Length; i++){
                    result[i] = new SearchPrinterInfo();
                    result[i].IPAddress          = list[i].IPAddress;
                    result[i].MACAddress         = list[i].MACAddress;
                    result[i].DeviceName         = list[i].DeviceName;
                    result[i].UniqueName         = list[i].Name;
                    result[i].LocalIPAddress         = list[i].LocalIPAddress;
                    result[i].InterfaceType             = SearchPrinterInfo.INTERFACETYPE_IF1_ES01;
                }
            }
            return result;
        }
        /// <summary>
        /// Static, so searches from every SearchPrinter instance run one at a time; IpSettings
        /// locks on a different object.
        /// </summary>
        private static readonly object lockObject = new object();
    }
}

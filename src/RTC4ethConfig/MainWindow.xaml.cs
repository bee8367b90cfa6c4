/*
 * Provides the main window of a tool that finds network-attached cards and sets their static IP
 * settings. The constructor shows version numbers, fills the adapter list and prepares a
 * dispatcher timer. Each search runs from the timer's Tick. It builds a subnet from the chosen
 * adapter or from a typed "address / netmask" entry, asks RTC4ethWrap to search, and lists the
 * cards it finds as 1-based numbers, whose details ShowInfo writes into labels. The static-IP
 * controls are enabled by a successful acquire and disabled by release, and the acquire button
 * uses its own caption as the state.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RTC4netImport;
using RTC4ethImport;
using System.Windows.Threading;

namespace RTC4ethConfig
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Packs three version bytes as major&lt;&lt;16 | minor&lt;&lt;8 | patch. The constructor
        /// unpacks them with shifts and 0xff masks, so (1, 0, 3) appears in the title as 1.0.3.
        /// Each part must stay below 256.
        /// </summary>
        private const uint Version = (1 << 16) | (0 << 8) | (3);
        DispatcherTimer tmrSearch = new DispatcherTimer();

        public MainWindow()
        {
            InitializeComponent();
            Title = String.Format("SOLSALIX RTC4eth Configuration Tool {0:d}.{1:d}.{2:d}", (Version >> 16) & 0xff, (Version >> 8) & 0xff, (Version) & 0xff);

            lblRtcIp.Content = "n/a";
            lblRtcSerial.Content = "n/a";
            lblRtcMac.Content = "n/a";
            lblRtcIsConnected.Content = "n/a";
            lblRtcMasterIp.Content = "n/a";
            lblRtcMcuFW.Content = "n/a";
            // The DLL version uses the same byte packing as Version and is decoded the same way.
            uint DllVersion = RTC4netWrap.net_get_dll_version();
            lblRTC4netDllVersion.Content = String.Format("{0:d}.{1:d}.{2:d}",
                (DllVersion >> 16) & 0xff, (DllVersion >> 8) & 0xff, (DllVersion) & 0xff);

            RefreshNicIps();

            // The search timeout is set once here, before the timer can start any search.
            RTC4ethWrap.set_timeout(500);

            // DispatcherTimer raises Tick on the UI thread, so the handler can read and change
            // controls directly. It starts disabled, and only the search button and the
            // continuous-search box start it.
            tmrSearch = new DispatcherTimer();
            tmrSearch.Tick += new EventHandler(tmrSearch_Tick);
            tmrSearch.Interval = TimeSpan.FromMilliseconds(1000);
            tmrSearch.IsEnabled = false;

            tboxCustomSubnet.IsEnabled = false;
        }

        /// <summary>
        /// Lists each adapter as "address / netmask", preselects one and appends a final "custom
        /// subnet" entry. SearchRtc relies on the last item being that entry and on the other items
        /// keeping the " / " form that it splits.
        /// </summary>
        private void RefreshNicIps()
        {
            ushort NicCount;
            RTC4ethWrap.get_nic_ip_count(out NicCount);

            uint uiIP, uiNm;

            System.Text.StringBuilder sbNicIp = new System.Text.StringBuilder(16);
            System.Text.StringBuilder sbNicNm = new System.Text.StringBuilder(16);

            cmboxNicIps.Items.Clear();
            ushort iUsableNic = 0;
            for (UInt16 iNic = 0; iNic < NicCount; iNic++)
            {
                RTC4ethWrap.get_nic_ip(iNic, out uiIP, out uiNm);
                RTC4ethWrap.convert_ip_to_string(uiIP, sbNicIp);
                RTC4ethWrap.convert_ip_to_string(uiNm, sbNicNm);
                // iUsableNic ends up as the index of the last adapter with both address and mask
                // non-zero. It stays 0 if there is none.
                if ((uiIP != 0) && (uiNm != 0))
                {
                    iUsableNic = iNic;
                }
                cmboxNicIps.Items.Add(sbNicIp + " / " + sbNicNm);
            }
            // The index is set before "custom subnet" is appended, so for that moment the selected
            // adapter is the last item.
            cmboxNicIps.SelectedIndex = iUsableNic;
            cmboxNicIps.Items.Add("custom subnet");
            // While the adapter was the last item, cmboxNicIps_SelectionChanged may have enabled
            // the custom box, so this line disables it again.
            tboxCustomSubnet.IsEnabled = false;
            tboxCustomSubnet.Text = cmboxNicIps.SelectedValue.ToString();
        }

        private void btnRefreshNicIp_Click(object sender, RoutedEventArgs e)
        {
            RefreshNicIps();
        }

        private void tboxSubnetIp_TextChanged(object sender, TextChangedEventArgs e)
        {
         
        }

        private void tboxSubnetIp_TextChanged_1(object sender, TextChangedEventArgs e)
        {

        }

        private void tboxSubnetIp_TextInput(object sender, TextCompositionEventArgs e)
        {
         
        }

        /// <summary>
        /// Starts the timer at 10 ms so the search runs almost at once. The first Tick then decides
        /// whether searching repeats.
        /// </summary>
        private void btnSearchRtc_Click(object sender, RoutedEventArgs e)
        {
            tmrSearch.Interval = TimeSpan.FromMilliseconds(10);
            tmrSearch.Start();            
        }

        /// <summary>
        /// Shows an error and returns 1 when no usable subnet can be read. Otherwise it rebuilds
        /// the card list and returns 0.
        /// </summary>
        private int SearchRtc()
        {
            //Initialization
            uint SubnetIp = 0;
            uint SubnetNm = 0;
            try
            {
                // Any index below the last means an adapter entry. The last index is "custom
                // subnet", which reads the text box instead.
                if (cmboxNicIps.SelectedIndex < cmboxNicIps.Items.Count - 1)
                {
                    SubnetIp = RTC4ethWrap.convert_string_to_ip(cmboxNicIps.SelectedItem.ToString().Split('/')[0].Trim());
                    SubnetNm = RTC4ethWrap.convert_string_to_ip(cmboxNicIps.SelectedItem.ToString().Split('/')[1].Trim());
                }
                else
                {
                    // Custom text must contain '/'. Without it, [1] throws, the catch swallows the
                    // exception, SubnetNm stays 0 and the check below reports invalid input.
                    SubnetIp = RTC4ethWrap.convert_string_to_ip(tboxCustomSubnet.Text.Split('/')[0].Trim());
                    SubnetNm = RTC4ethWrap.convert_string_to_ip(tboxCustomSubnet.Text.Split('/')[1].Trim());
                }
            }
            catch
            {
            }
            // Zero and all-ones are rejected for both address and mask. All-ones is the value the
            // other handlers treat as a failed conversion.
            if (SubnetIp == 0 || SubnetIp == 0xffffffff || SubnetNm == 0 || SubnetNm == 0xffffffff)
            {
                MessageBox.Show("Invalid IP address / netmask entered.\r\n", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return 1;
            }
            if (chkboxSearchAllSubnets.IsChecked == true)
            {
                // The address is cleared only after validation, so searching all subnets still
                // needs a valid selection. The mask is passed unchanged.
                SubnetIp = 0;
            }

            ushort CardsFound;
            RTC4ethWrap.rtc_search_cards(out CardsFound, SubnetIp, SubnetNm);

            ClearInfo();
            // Read before Items.Clear, which resets the selection to -1.
            int iOld = cmboxInfoOfCard.SelectedIndex;
            // Clearing raises SelectionChanged with index -1, which ShowInfo receives as card 0
            // and ignores.
            cmboxInfoOfCard.Items.Clear();
            for (int Card = 1; Card <= CardsFound; Card++)
            {
                cmboxInfoOfCard.Items.Add(Convert.ToString(Card));
            }
            if (CardsFound == 0)
            {
                cmboxInfoOfCard.IsEnabled = false;
            }
            else
            {
                cmboxInfoOfCard.IsEnabled = true;
            }
            // Keeps the previous card if it still exists. With card 3 (index 2) selected and 2
            // cards found, 2 <= 1 fails and card 1 is selected.
            if((iOld != -1) && iOld <= cmboxInfoOfCard.Items.Count - 1)
            {
                cmboxInfoOfCard.SelectedIndex = iOld;
            }
            else
            {
                cmboxInfoOfCard.SelectedIndex = 0;
            }
            return 0;
        }

        private void chkboxSearchAllSubnets_Checked(object sender, RoutedEventArgs e)
        {
            // The list is refreshed before it is locked, so a valid adapter stays selected for
            // SearchRtc's validation.
            RefreshNicIps();
            cmboxNicIps.IsEnabled = false;
            btnRefreshNicIps.IsEnabled = false;
        }

        private void chkboxSearchAllSubnets_Unchecked(object sender, RoutedEventArgs e)
        {
            cmboxNicIps.IsEnabled = true;
            btnRefreshNicIps.IsEnabled = true;
        }

        /// <summary>
        /// After the first tick the interval becomes 500 ms. Without continuous search, the timer
        /// stops after this one search.
        /// </summary>
        void tmrSearch_Tick(object sender, EventArgs e)
        {        
            tmrSearch.Interval = TimeSpan.FromMilliseconds(500);
            if (chkboxContinousSearch.IsChecked == false)
            {
                tmrSearch.Stop();
            }
            if (SearchRtc() != 0)
            {
                // A failed search clears the continuous-search box.
                // chkboxContinousSearch_Unchecked is the handler that stops the timer and unlocks
                // the controls.
                chkboxContinousSearch.IsChecked = false;
            }            
        }

        /// <summary>
        /// Locks every control that feeds SearchRtc, so the subnet cannot change between repeated
        /// searches. It then starts the timer at 10 ms, as the search button does.
        /// </summary>
        private void chkboxContinousSearch_Checked(object sender, RoutedEventArgs e)
        {
            cmboxNicIps.IsEnabled = false;
            btnRefreshNicIps.IsEnabled = false;
            tboxCustomSubnet.IsEnabled = false;
            btnSearchRtc.IsEnabled = false;
            chkboxSearchAllSubnets.IsEnabled = false;
            tmrSearch.Interval = TimeSpan.FromMilliseconds(10);
            tmrSearch.Start();
        }

        private void chkboxContinousSearch_Unchecked(object sender, RoutedEventArgs e)
        { 
            cmboxNicIps.IsEnabled = true;
            btnRefreshNicIps.IsEnabled = true;
            // Re-enables the custom box only when the custom entry is selected, matching
            // cmboxNicIps_SelectionChanged.
            if (cmboxNicIps.SelectedIndex == cmboxNicIps.Items.Count - 1)
            {
                tboxCustomSubnet.IsEnabled = true;
            }
            btnSearchRtc.IsEnabled = true;
            chkboxSearchAllSubnets.IsEnabled = true;
            tmrSearch.Stop();
        }

        private void cmboxInfoOfCard_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Card numbers are 1-based, so index 0 is card 1 and the cleared index -1 becomes 0.
            ShowInfo((ushort)(cmboxInfoOfCard.SelectedIndex + 1));       
        }

        /// <summary>
        /// Fills the labels for one card by querying the wrapper once per field. CardNo 0 means no
        /// card and leaves the labels as they are.
        /// </summary>
        private void ShowInfo(ushort CardNo)
        {
            if(CardNo != 0)
            {
                uint uiIp;
                ulong ucMac;
                uint uiMcuVersion;

                System.Text.StringBuilder sbIp = new System.Text.StringBuilder(16);
                System.Text.StringBuilder sbMac = new System.Text.StringBuilder(18);
                System.Text.StringBuilder sbMasterIp = new System.Text.StringBuilder(256);

                uiIp = RTC4ethWrap.get_ip_address(CardNo);
                RTC4ethWrap.convert_ip_to_string(uiIp, sbIp);
                lblRtcIp.Content = sbIp.ToString();
                // The acquire box is disabled while a card is acquired, so its address is
                // overwritten only when no card is held.
                if (tboxAcquireIp.IsEnabled == true)
                {
                    tboxAcquireIp.Text = sbIp.ToString();
                }

                ucMac = RTC4ethWrap.get_mac_address(CardNo);
                RTC4ethWrap.convert_mac_to_string(ucMac, sbMac);
                lblRtcMac.Content = sbMac.ToString();

                lblRtcSerial.Content = Convert.ToString(RTC4ethWrap.get_serial(CardNo));

                // Only status 1 shows "yes". Any other value shows "no".
                lblRtcIsConnected.Content = (RTC4ethWrap.get_connection_status(CardNo) == 1)? "yes" : "no";

                // Uses the same byte layout as Version: bits 16–23, 8–15 and 0–7 become the three
                // dotted parts.
                uiMcuVersion = RTC4ethWrap.get_mcu_fw_version(CardNo);

                lblRtcMcuFW.Content = String.Format("{0:s}.{1:s}.{2:s}",
                    Convert.ToString((uiMcuVersion >> 16) & 0xff), 
                    Convert.ToString((uiMcuVersion >> 8) & 0xff), 
                    Convert.ToString((uiMcuVersion >> 0) & 0xff));
                
                uiIp = RTC4ethWrap.get_master_ip_address(CardNo);
                // sbIp is reused here. The master address replaces the card address only after the
                // card label has been set.
                RTC4ethWrap.convert_ip_to_string(uiIp, sbIp);
                lblRtcMasterIp.Content = sbIp.ToString();
            }
        }

        /// <summary>
        /// Resets the labels to "n/a", as the constructor does. SearchRtc calls it before
        /// rebuilding the card list.
        /// </summary>
        void ClearInfo()
        {
            lblRtcIp.Content = "n/a";
            lblRtcMac.Content = "n/a";
            lblRtcSerial.Content = "n/a";
            lblRtcIsConnected.Content = "n/a";
            lblRtcMcuFW.Content = "n/a";
            lblRtcMasterIp.Content = "n/a";
        }

        /// <summary>
        /// The button caption holds the state, and "acquire" means no card is held. The address is
        /// checked for both actions. When releasing, it is the disabled box's text, which still
        /// holds the acquired address.
        /// </summary>
        private void btnAcquireRtc_Click(object sender, RoutedEventArgs e)
        {
            UInt32 uIp = RTC4ethWrap.convert_string_to_ip(tboxAcquireIp.Text);
            if (uIp == 0xffffffff)
            {
                MessageBox.Show("Invalid IP address entered.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (Convert.ToString(btnAcquireRtc.Content) == "acquire")
            {
                // On a non-zero result the caption and controls stay unchanged, so the user can
                // retry. The error code is shown with at least four hex digits.
                UInt32 rtc_result = RTC4ethWrap.acquire_rtc(uIp);
                if (rtc_result != 0)
                {
                    MessageBox.Show(String.Format("Failed to acquire RTC4eth.\r\nError code = 0x{0:x4} ", rtc_result), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                btnAcquireRtc.Content = "release";
                tboxStaticIp.IsEnabled = true;
                tboxStaticNm.IsEnabled = true;
                tboxStaticGw.IsEnabled = true;
                btnGetStaticIp.IsEnabled = true;
                btnSetStaticIp.IsEnabled = true;
                tboxAcquireIp.IsEnabled = false;
            }
            else
            {
                // The controls are reset before release_rtc is called, so the window returns to
                // the acquire state even when the release fails.
                tboxStaticIp.IsEnabled = false;
                tboxStaticNm.IsEnabled = false;
                tboxStaticGw.IsEnabled = false;
                btnGetStaticIp.IsEnabled = false;
                btnSetStaticIp.IsEnabled = false;

                tboxAcquireIp.IsEnabled = true;

                btnAcquireRtc.Content = "acquire";
                UInt32 rtc_result = RTC4ethWrap.release_rtc(uIp);
                if (rtc_result != 0)
                {
                    MessageBox.Show(String.Format("Failed to release RTC4eth.\r\nError code = 0x{0:x4} ", rtc_result), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
        }

        /// <summary>
        /// Reads the static settings through RTC4netWrap, which takes no card number. A successful
        /// acquire enables this button.
        /// </summary>
        private void btnGetStaticIp_Click(object sender, RoutedEventArgs e)
        {
            UInt32 result;
            uint uiIp = 0;
            uint uiNm = 0;
            uint uiGw = 0;

            System.Text.StringBuilder sbStaticIp = new System.Text.StringBuilder(16);
            System.Text.StringBuilder sbStaticNm = new System.Text.StringBuilder(16);
            System.Text.StringBuilder sbStaticGw = new System.Text.StringBuilder(16);
       
            result = RTC4netWrap.net_get_static_ip(out uiIp, out uiNm, out uiGw);
            RTC4ethWrap.convert_ip_to_string(uiIp, sbStaticIp);
            RTC4ethWrap.convert_ip_to_string(uiNm, sbStaticNm);
            RTC4ethWrap.convert_ip_to_string(uiGw, sbStaticGw);
            // All three values are converted first but shown only on result 0. Otherwise the boxes
            // keep their previous text.
            if (result == 0)
            {
                tboxStaticIp.Text = sbStaticIp.ToString();
                tboxStaticNm.Text = sbStaticNm.ToString();
                tboxStaticGw.Text = sbStaticGw.ToString();
                return;
            }
            MessageBox.Show(
                String.Format("Failed to read out static ip settings.\r\nError code = 0x{0:x4} ", result), 
                "Error", 
                MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void btnSetStaticIp_Click(object sender, RoutedEventArgs e)
        {
            SetStaticIp();
        }

        private int SetStaticIp()
        {        
            uint uiIp = RTC4ethWrap.convert_string_to_ip(tboxStaticIp.Text);
            if (uiIp == 0xffffffff)
            {
                MessageBox.Show("Invalid IP address entered.",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return 1;
            }

            uint uiNm = RTC4ethWrap.convert_string_to_ip(tboxStaticNm.Text);
            if (uiNm == 0xffffffff)
            {
                MessageBox.Show("Invalid netmask entered.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return 2;
            }

            uint uiGw = RTC4ethWrap.convert_string_to_ip(tboxStaticGw.Text);
            if (uiGw == 0xffffffff)
            {
                MessageBox.Show("Invalid gateway address entered.",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return 2;
            }

            UInt32 result = RTC4netWrap.net_set_static_ip(uiIp, uiNm, uiGw);
            if(result != 0)
            {
                MessageBox.Show(String.Format("Failed to set static IP settings.\r\nError code = 0x{0:x4} ", result), 
                    "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                MessageBox.Show(String.Format("Static IP settings stored successfully.\r\nReboot RTC4eth to assign new IP address."), 
                    "Notice", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            return 0;
        }

        private void lblRtcMac_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Copies the label text as shown, including "n/a" when no card is selected.
            Clipboard.SetText(Convert.ToString(lblRtcMac.Content));
        }

        /// <summary>
        /// The last item is "custom subnet", and the custom box is editable only while it is
        /// selected.
        /// </summary>
        private void cmboxNicIps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmboxNicIps.SelectedIndex == cmboxNicIps.Items.Count - 1)
            {
                tboxCustomSubnet.IsEnabled = true;
            }
            else
            {
                tboxCustomSubnet.IsEnabled = false;
            }
        }

        private void cmboxNicIps_TextInput(object sender, TextCompositionEventArgs e)
        {
            string s = e.ToString();
        }

        private void cmboxNicIps_KeyDown(object sender, KeyEventArgs e)
        {
            string s = e.Key.ToString();
        }

        private void cmboxNicIps_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            int i = 0;
            i = i + 1;
        }

    }
}

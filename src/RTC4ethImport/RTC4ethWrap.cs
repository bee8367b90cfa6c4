/*
 * Exposes functions of the native RTC4ethDLL.dll to managed code as static extern methods through
 * P/Invoke, with no managed logic of its own. IP addresses, netmasks and MAC addresses cross the
 * boundary as unsigned integers, and the conversion functions turn them into text for display.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Security;
using Marshals = System.Runtime.InteropServices.Marshal;

namespace RTC4ethImport
{
    /// <summary>
    /// Has no fields or instance members, and no EntryPoint is given, so each extern binds to the
    /// DLL export with exactly the same name.
    /// </summary>
    public class RTC4ethWrap 
    {

        [DllImport("RTC4ethDLL.dll")]
        public static extern UInt32 acquire_rtc(UInt32 ip);
        [DllImport("RTC4ethDLL.dll")]
        public static extern UInt32 release_rtc(UInt32 ip);
        [DllImport("RTC4ethDLL.dll")]
        public static extern UInt32 convert_string_to_ip(String strIp);
        [DllImport("RTC4ethDLL.dll")]
        public static extern void convert_ip_to_string(UInt32 ip, [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbIp);
        [DllImport("RTC4ethDLL.dll")]
        public static extern void convert_mac_to_string(UInt64 mac, [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbMac);
        [DllImport("RTC4ethDLL.dll")]
        public static extern UInt32 rtc_search_cards(out UInt16 cards, UInt32 ip, UInt32 nm);
        [DllImport("RTC4ethDLL.dll")]
        public static extern UInt64 get_mac_address(UInt16 cardNo);
        [DllImport("RTC4ethDLL.dll")]
        public static extern UInt32 get_ip_address(UInt16 cardNo);
        [DllImport("RTC4ethDLL.dll")]
        public static extern UInt32 get_serial(UInt16 cardNo);
        [DllImport("RTC4ethDLL.dll")]
        public static extern UInt16 get_connection_status(UInt16 cardNo);
        [DllImport("RTC4ethDLL.dll")]
        public static extern UInt32 get_master_ip_address(UInt16 cardNo);
        [DllImport("RTC4ethDLL.dll")]
        public static extern UInt32 get_master_id(UInt16 cardNo, [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbId);
        [DllImport("RTC4ethDLL.dll")]
        public static extern void set_timeout(UInt32 timeout);
        [DllImport("RTC4ethDLL.dll")]
        public static extern UInt32 get_static_ip(out UInt32 ip, out UInt32 netmask);
        [DllImport("RTC4ethDLL.dll")]
        public static extern UInt32 set_static_ip(UInt32 ip, UInt32 netmask);
        [DllImport("RTC4ethDLL.dll")]
        public static extern UInt32 get_mcu_fw_version(UInt16 cardNo);
        [DllImport("RTC4ethDLL.dll")]
        public static extern UInt16 get_nic_ip_count(out UInt16 count);
        [DllImport("RTC4ethDLL.dll")]
        public static extern UInt16 get_nic_ip(UInt16 index, out UInt32 ip, out UInt32 nm);
    }
}

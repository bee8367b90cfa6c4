using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Security;
using System.Linq;
using Marshals = System.Runtime.InteropServices.Marshal;

/* Supplied calls
  net_get_nic_ip_count			Get the number of network adapters in the current PC
  net_get_nic_ip			Get properties of a network adapter
  net_convert_mac_to_string		Converts a MAC address to a string
  net_convert_ip_to_string		Converts an IP address to a string
  net_convert_string_to_ip		Converts a ip string (eg. 192.168.0.1) to an IP
  net_init_rtc4net_dll			Init code for DLL
  net_free_rtc4net_dll			Free code for DLL
  net_rtc_search_cards			Search for devices on the network related to the 
							    IP address range.
  net_get_mac_address			Get the MAC address of a device
  net_get_ip_address			Get the IP used by a device
  net_get_serial			Get serial number of a device
  net_get_connection_status      Get the status of a RTC4-E device
  net_get_master_ip_address		Get the IP of the booting device.
  net_get_master_id               Get the ID of the booting device
  net_set_timeout				Set the timeout for network transactions
  net_get_mcu_fw_version			Get the firmware version in the device RTC4-E 
  net_acquire_rtc			Acquire a RTC4-E card from the network and control it
  net_release_rtc			Release the RTC4-E card


Usage therefore:
- Call net_get_nic_ip_count to see how many IP addresses there are on this IO.
- For each IP found above call net_get_nic_ip to get the associate IP and Netmask
- Call net_convert_string_to_ip to get the front panel IP into the correct format
- Call net_rtc_search_cards to get the cards from the network.
- For each card found call net_acquire_rtc to get it.
*/

namespace RTC4netImport
{
   /* Expose the DLL API directly as static member functions of class RTC4netWrap */

   public class RTC4netWrap
   {
      /// <summary>
      /// Per the usage notes, call this before any other net_ function, and pair it with
      /// net_free_rtc4net_dll.
      /// </summary>
      [DllImport("RTC4netDll.dll")]
      public static extern UInt32 net_init_rtc4net_dll();

      /// <summary>
      /// After this, calls into the DLL should not be made until net_init_rtc4net_dll has run
      /// again.
      /// </summary>
      [DllImport("RTC4netDll.dll")]
      public static extern UInt32 net_free_rtc4net_dll();

      [DllImport("RTC4netDll.dll")]
      public static extern UInt16 net_get_nic_ip_count(out UInt16 count);

      [DllImport("RTC4netDll.dll")]
      public static extern UInt16 net_get_nic_ip(UInt16 index, out UInt32 ip, out UInt32 nm);

      /// <summary>
      /// The native code writes into the caller's buffer, so set sbMac.Capacity before the call.
      /// </summary>
      [DllImport("RTC4netDll.dll")]
      public static extern void net_convert_mac_to_string(UInt64 mac, [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbMac);

      [DllImport("RTC4netDll.dll")]
      public static extern void net_convert_ip_to_string(UInt32 ip, [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbIp);

      [DllImport("RTC4netDll.dll")]
      public static extern UInt32 net_convert_string_to_ip(String strIp);

      /// <summary>
      /// Search using one adapter's ip and nm pair, taken from net_get_nic_ip, and read the number
      /// of cards found from cards.
      /// </summary>
      [DllImport("RTC4netDll.dll")]
      public static extern UInt32 net_rtc_search_cards(out UInt16 cards, UInt32 ip, UInt32 nm);

      [DllImport("RTC4netDll.dll")]
      public static extern void net_set_timeout(UInt32 timeout);

      [DllImport("RTC4netDll.dll")]
      public static extern UInt64 net_get_mac_address(UInt16 cardNo);

      [DllImport("RTC4netDll.dll")]
      public static extern UInt32 net_get_ip_address(UInt16 cardNo);

      [DllImport("RTC4netDll.dll")]
      public static extern UInt32 net_get_serial(UInt16 cardNo);

      [DllImport("RTC4netDll.dll")]
      public static extern UInt16 net_get_connection_status(UInt16 cardNo);

      [DllImport("RTC4netDll.dll")]
      public static extern UInt32 net_get_master_ip_address(UInt16 cardNo);

      /// <summary>
      /// Set sbId.Capacity before the call, because the DLL writes ANSI text into that buffer.
      /// </summary>
      [DllImport("RTC4netDll.dll")]
      public static extern UInt32 net_get_master_id(UInt16 cardNo, [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbId);

      [DllImport("RTC4netDll.dll")]
      public static extern UInt32 net_get_mcu_fw_version(UInt16 cardNo);

      /// <summary>
      /// Can be used to check which RTC4netDll.dll build was loaded.
      /// </summary>
      [DllImport("RTC4netDll.dll")]
      public static extern UInt32 net_get_dll_version();

      /// <summary>
      /// Acquire each card found by the search before controlling it, and release it with
      /// net_release_rtc using the same ip value.
      /// </summary>
      [DllImport("RTC4netDll.dll")]
      public static extern UInt32 net_acquire_rtc(UInt32 ip);

      [DllImport("RTC4netDll.dll")]
      public static extern UInt32 net_release_rtc(UInt32 ip);

      /// <summary>
      /// All three values are IP-format UInt32s, which net_convert_ip_to_string can turn into text.
      /// </summary>
      [DllImport("RTC4netDll.dll")]
      public static extern UInt32 net_get_static_ip(out UInt32 ip, out UInt32 netmask, out UInt32 gateway);

      /// <summary>
      /// Takes IP-format UInt32s, which can be built with net_convert_string_to_ip.
      /// </summary>
      [DllImport("RTC4netDll.dll")]
      public static extern UInt32 net_set_static_ip(UInt32 ip, UInt32 netmask, UInt32 gateway);

   }
}

/*
 * Tests call the eth and net import wrappers in sequence and check their results against the cards
 * in cards.txt. Searches fill a card list that the index-based getters read, and acquire_rtc
 * decides which card the net static-IP calls act on. Results are shown in text through two
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RTC4ethImport;
using RTC4netImport;
using Xunit;

namespace RTC4ethConfig.Tests
{
    /// <summary>
    /// Runs MainWindow's jobs through the import libraries, calling them in the window's order
    /// against the device stand-in in stubs/ and the cards in cards.txt.
    /// </summary>
    public class JobTests
    {
        private static string IpText(uint ip)
        {
            StringBuilder sbIp = new StringBuilder(16);
            RTC4ethWrap.convert_ip_to_string(ip, sbIp);
            return sbIp.ToString();
        }

        private static string VersionText(uint version)
        {
            // Bits 16–23, 8–15 and 0–7 become the three parts, so 0x010203 gives "1.2.3"; the top
            // byte is ignored.
            return String.Format("{0:d}.{1:d}.{2:d}", (version >> 16) & 0xff, (version >> 8) & 0xff, version & 0xff);
        }

        [Fact]
        public void StartShowsDllVersionAndListsAdapters()
        {
            Assert.Equal("1.0.0", VersionText(RTC4netWrap.net_get_dll_version()));

            ushort NicCount;
            RTC4ethWrap.get_nic_ip_count(out NicCount);
            List<string> entries = new List<string>();
            // With zero adapters the list stays empty and the Contains check below fails.
            for (ushort iNic = 0; iNic < NicCount; iNic++)
            {
                uint uiIP, uiNm;
                Assert.Equal(0, RTC4ethWrap.get_nic_ip(iNic, out uiIP, out uiNm));
                entries.Add(IpText(uiIP) + " / " + IpText(uiNm));
            }
            Assert.Contains("127.0.0.1 / 255.0.0.0", entries);
        }

        [Fact]
        public void SearchFindsSubnetCardsAndShowsCardInfo()
        {
            RTC4ethWrap.set_timeout(500);
            ushort CardsFound;
            uint SubnetNm = RTC4ethWrap.convert_string_to_ip("255.255.255.0");
            RTC4ethWrap.rtc_search_cards(out CardsFound, RTC4ethWrap.convert_string_to_ip("192.168.10.0"), SubnetNm);
            Assert.Equal(2, CardsFound);

            // Card indices start at 1, matching CardsFound.
            Assert.Equal("192.168.10.21", IpText(RTC4ethWrap.get_ip_address(1)));
            StringBuilder sbMac = new StringBuilder(18);
            RTC4ethWrap.convert_mac_to_string(RTC4ethWrap.get_mac_address(1), sbMac);
            Assert.Equal("00-0C-29-1A-2B-3C", sbMac.ToString());
            Assert.Equal("4711", Convert.ToString(RTC4ethWrap.get_serial(1)));
            Assert.Equal(1, RTC4ethWrap.get_connection_status(1));
            Assert.Equal("192.168.10.1", IpText(RTC4ethWrap.get_master_ip_address(1)));
            Assert.Equal("1.2.3", VersionText(RTC4ethWrap.get_mcu_fw_version(1)));
            // Card 2 was found but reports status 0, unlike card 1.
            Assert.Equal(0, RTC4ethWrap.get_connection_status(2));
            // An index past CardsFound yields address 0 rather than failing.
            Assert.Equal(0u, RTC4ethWrap.get_ip_address(3));

            // "search all subnets" passes subnet address 0.
            RTC4ethWrap.rtc_search_cards(out CardsFound, 0, SubnetNm);
            Assert.Equal(3, CardsFound);
            Assert.Equal("10.0.5.7", IpText(RTC4ethWrap.get_ip_address(2)));
        }

        [Fact]
        public void AcquireAndReleaseCard()
        {
            uint uIp = RTC4ethWrap.convert_string_to_ip("10.0.5.7");
            // Zero means success; acquiring a card already held, or releasing one not held,
            // returns non-zero.
            Assert.Equal(0u, RTC4ethWrap.acquire_rtc(uIp));
            Assert.NotEqual(0u, RTC4ethWrap.acquire_rtc(uIp));
            Assert.Equal(0u, RTC4ethWrap.release_rtc(uIp));
            Assert.NotEqual(0u, RTC4ethWrap.release_rtc(uIp));

            // An address no search listed cannot be acquired.
            Assert.NotEqual(0u, RTC4ethWrap.acquire_rtc(RTC4ethWrap.convert_string_to_ip("10.0.5.8")));
            // A three-part address is rejected as 0xffffffff.
            Assert.Equal(0xffffffffu, RTC4ethWrap.convert_string_to_ip("10.0.5"));
        }

        [Fact]
        public void StaticIpSettingsAreStoredForHeldCard()
        {
            uint uiIp, uiNm, uiGw;
            // With no card held, reading the static settings fails.
            Assert.NotEqual(0u, RTC4netWrap.net_get_static_ip(out uiIp, out uiNm, out uiGw));

            uint uIp = RTC4ethWrap.convert_string_to_ip("192.168.10.22");
            Assert.Equal(0u, RTC4ethWrap.acquire_rtc(uIp));
            try
            {
                Assert.Equal(0u, RTC4netWrap.net_set_static_ip(RTC4ethWrap.convert_string_to_ip("192.168.20.5"),
                    RTC4ethWrap.convert_string_to_ip("255.255.0.0"), RTC4ethWrap.convert_string_to_ip("192.168.20.1")));
                Assert.Equal(0u, RTC4netWrap.net_get_static_ip(out uiIp, out uiNm, out uiGw));
                Assert.Equal("192.168.20.5 / 255.255.0.0 / 192.168.20.1", IpText(uiIp) + " / " + IpText(uiNm) + " / " + IpText(uiGw));
            }
            finally
            {
                // Releasing in finally keeps the card free for other tests even after a failed
                // assertion.
                RTC4ethWrap.release_rtc(uIp);
            }
        }
    }
}

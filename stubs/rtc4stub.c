/* Stand-in for the card's driver DLLs, RTC4ethDLL.dll and RTC4netDll.dll: not the real driver.
   It simulates cards on a network, read once from cards.txt in the working directory, one card
   a line: IP, MAC, serial, MCU firmware (major.minor.patch), master IP, connected (0 or 1), and
   the stored static IP, netmask and gateway. The adapters are this PC's own IPv4 addresses.
   Exports only the calls that MainWindow makes. Build: cc -shared -fPIC -o RTC4ethDLL.dll. */
#include <stdint.h>
#include <stdio.h>
#include <ifaddrs.h>
#include <arpa/inet.h>

typedef struct
{
    uint32_t ip, serial, fw, master, connected, static_ip, static_nm, static_gw;
    uint64_t mac;
} card_t;

#define MAX_CARDS 64

static card_t network[MAX_CARDS];
static int network_count = -1;
static card_t *found[MAX_CARDS];
static int found_count;
static card_t *held;
static uint32_t timeout_ms;

uint32_t convert_string_to_ip(const char *text)
{
    struct in_addr addr;
    return inet_pton(AF_INET, text, &addr) == 1 ? ntohl(addr.s_addr) : 0xffffffff;
}

void convert_ip_to_string(uint32_t ip, char *text)
{
    sprintf(text, "%u.%u.%u.%u", ip >> 24, (ip >> 16) & 0xff, (ip >> 8) & 0xff, ip & 0xff);
}

void convert_mac_to_string(uint64_t mac, char *text)
{
    sprintf(text, "%02X-%02X-%02X-%02X-%02X-%02X", (unsigned)(mac >> 40) & 0xff, (unsigned)(mac >> 32) & 0xff,
        (unsigned)(mac >> 24) & 0xff, (unsigned)(mac >> 16) & 0xff, (unsigned)(mac >> 8) & 0xff, (unsigned)mac & 0xff);
}

void set_timeout(uint32_t timeout)
{
    timeout_ms = timeout;
}

/* Finds the index-th IPv4 adapter, or counts them all when index is -1. */
static int find_nic(int index, uint32_t *ip, uint32_t *nm)
{
    struct ifaddrs *list, *it;
    int n = 0;
    if (getifaddrs(&list) != 0)
        return 0;
    for (it = list; it; it = it->ifa_next)
    {
        if (!it->ifa_addr || it->ifa_addr->sa_family != AF_INET)
            continue;
        if (n++ == index)
        {
            *ip = ntohl(((struct sockaddr_in *)it->ifa_addr)->sin_addr.s_addr);
            *nm = ntohl(((struct sockaddr_in *)it->ifa_netmask)->sin_addr.s_addr);
            break;
        }
    }
    freeifaddrs(list);
    return n;
}

uint16_t get_nic_ip_count(uint16_t *count)
{
    *count = (uint16_t)find_nic(-1, 0, 0);
    return 0;
}

uint16_t get_nic_ip(uint16_t index, uint32_t *ip, uint32_t *nm)
{
    *ip = *nm = 0;
    return find_nic(index, ip, nm) > index ? 0 : 1;
}

static void load_network(void)
{
    char ip[16], mac[18], master[16], sip[16], snm[16], sgw[16];
    unsigned b[6], major, minor, patch;
    card_t *c;
    FILE *file = fopen("cards.txt", "r");
    network_count = 0;
    if (!file)
        return;
    while (network_count < MAX_CARDS)
    {
        c = &network[network_count];
        if (fscanf(file, "%15s %17s %u %u.%u.%u %15s %u %15s %15s %15s", ip, mac, &c->serial, &major, &minor,
                &patch, master, &c->connected, sip, snm, sgw) != 11
            || sscanf(mac, "%2x-%2x-%2x-%2x-%2x-%2x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]) != 6)
            break;
        c->ip = convert_string_to_ip(ip);
        c->mac = ((uint64_t)b[0] << 40) | ((uint64_t)b[1] << 32) | ((uint64_t)b[2] << 24) | (b[3] << 16) | (b[4] << 8) | b[5];
        c->fw = (major << 16) | (minor << 8) | patch;
        c->master = convert_string_to_ip(master);
        c->static_ip = convert_string_to_ip(sip);
        c->static_nm = convert_string_to_ip(snm);
        c->static_gw = convert_string_to_ip(sgw);
        network_count++;
    }
    fclose(file);
}

uint32_t rtc_search_cards(uint16_t *cards, uint32_t ip, uint32_t nm)
{
    int i;
    if (network_count < 0)
        load_network();
    found_count = 0;
    for (i = 0; i < network_count; i++)
        if (ip == 0 || (network[i].ip & nm) == (ip & nm))
            found[found_count++] = &network[i];
    *cards = (uint16_t)found_count;
    return 0;
}

static card_t *found_card(uint16_t card_no)
{
    return card_no >= 1 && card_no <= found_count ? found[card_no - 1] : 0;
}

uint32_t get_ip_address(uint16_t card_no)
{
    return found_card(card_no) ? found_card(card_no)->ip : 0;
}

uint64_t get_mac_address(uint16_t card_no)
{
    return found_card(card_no) ? found_card(card_no)->mac : 0;
}

uint32_t get_serial(uint16_t card_no)
{
    return found_card(card_no) ? found_card(card_no)->serial : 0;
}

uint16_t get_connection_status(uint16_t card_no)
{
    return found_card(card_no) && found_card(card_no)->connected ? 1 : 0;
}

uint32_t get_master_ip_address(uint16_t card_no)
{
    return found_card(card_no) ? found_card(card_no)->master : 0;
}

uint32_t get_mcu_fw_version(uint16_t card_no)
{
    return found_card(card_no) ? found_card(card_no)->fw : 0;
}

uint32_t acquire_rtc(uint32_t ip)
{
    int i;
    if (network_count < 0)
        load_network();
    for (i = 0; i < network_count; i++)
    {
        if (network[i].ip == ip)
        {
            if (held == &network[i])
                return 2;
            held = &network[i];
            return 0;
        }
    }
    return 1;
}

uint32_t release_rtc(uint32_t ip)
{
    if (!held || held->ip != ip)
        return 3;
    held = 0;
    return 0;
}

uint32_t net_get_dll_version(void)
{
    return (1 << 16) | (0 << 8) | 0;
}

uint32_t net_get_static_ip(uint32_t *ip, uint32_t *nm, uint32_t *gw)
{
    *ip = *nm = *gw = 0;
    if (!held)
        return 4;
    *ip = held->static_ip;
    *nm = held->static_nm;
    *gw = held->static_gw;
    return 0;
}

uint32_t net_set_static_ip(uint32_t ip, uint32_t nm, uint32_t gw)
{
    if (!held)
        return 4;
    held->static_ip = ip;
    held->static_nm = nm;
    held->static_gw = gw;
    return 0;
}

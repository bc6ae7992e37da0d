/*
 * Stand-in for wininet.dll (a Windows library) for the one function the client calls,
 * InternetGetConnectedState. It answers from this machine's network interfaces: connected when an
 * interface is up and running; the flags say LAN when one of them is not the loopback interface.
 * Build: gcc -shared -fPIC -o libwininet.so wininet.c
 */
#include <ifaddrs.h>
#include <net/if.h>
#include <stdint.h>

#define INTERNET_CONNECTION_LAN 0x02
#define INTERNET_CONNECTION_CONFIGURED 0x40

int InternetGetConnectedState(int32_t *flags, int reserved)
{
	struct ifaddrs *list, *i;
	int up = 0, lan = 0;
	if (getifaddrs(&list) != 0) {
		*flags = 0;
		return 0;
	}
	for (i = list; i != 0; i = i->ifa_next) {
		if ((i->ifa_flags & IFF_UP) && (i->ifa_flags & IFF_RUNNING)) {
			up = 1;
			if (!(i->ifa_flags & IFF_LOOPBACK)) lan = 1;
		}
	}
	freeifaddrs(list);
	*flags = up ? INTERNET_CONNECTION_CONFIGURED | (lan ? INTERNET_CONNECTION_LAN : 0) : 0;
	return up;
}

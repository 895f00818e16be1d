/* Stand-in for kernel32's SetSystemTime (a device: the system clock) on non-Windows builds, built
   by gcc into libkernel32.so beside dorvedorTime.exe and mapped by the dllmap in
   dorvedorTime.exe.config. It never changes this machine's clock: it prints the UTC time it was
   asked for on stderr and returns success. */
#include <stdio.h>

typedef struct
{
	unsigned short wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

int SetSystemTime(const SYSTEMTIME *lpSystemTime)
{
	fprintf(stderr, "SetSystemTime: %04u-%02u-%02u %02u:%02u:%02u.%03u UTC\n", lpSystemTime->wYear,
		lpSystemTime->wMonth, lpSystemTime->wDay, lpSystemTime->wHour, lpSystemTime->wMinute,
		lpSystemTime->wSecond, lpSystemTime->wMilliseconds);
	return 1;
}

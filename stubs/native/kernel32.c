/*
 * Stand-in for the Windows kernel32.dll functions that the agent calls here (see README):
 * GetCurrentThreadId (Core's bootstrapper reads the thread's desktop with it) and
 * WaitForSingleObject (the card layer waits on the smart-card service's started event).
 * CopyMemory and the other memory functions are mapped by Mono itself (/etc/mono/config).
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <unistd.h>
#include <sys/syscall.h>

#define WAIT_OBJECT_0 0x00000000u
#define WAIT_FAILED   0xFFFFFFFFu

/* DWORD GetCurrentThreadId(void): the kernel's id of the calling thread. */
uint32_t GetCurrentThreadId(void)
{
    return (uint32_t)syscall(SYS_gettid);
}

/* DWORD WaitForSingleObject(HANDLE, DWORD): the one object waited on here is the stand-in smart-card
 * service's started event, and that service is running from the start: any handle is signalled. */
uint32_t WaitForSingleObject(void *handle, uint32_t milliseconds)
{
    (void)milliseconds;
    return handle ? WAIT_OBJECT_0 : WAIT_FAILED;
}

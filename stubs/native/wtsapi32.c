/*
 * Stand-in for the Windows wtsapi32.dll functions that the agent calls here (see README):
 * WTSQuerySessionInformation for the current session's user name and station name (the ticket
 * API's pipe name is built from them) and WTSFreeMemory. The user is this process's user; the
 * station is the local console, as for a user signed in at the machine.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <pwd.h>

enum { WTSUserName = 5, WTSWinStationName = 6 };

static char *query(int infoClass)
{
    const char *value = "";
    struct passwd *pw;

    switch (infoClass) {
    case WTSUserName:
        pw = getpwuid(getuid());
        value = pw ? pw->pw_name : (getenv("USER") ? getenv("USER") : "");
        break;
    case WTSWinStationName:
        value = "Console";
        break;
    default:
        return NULL;
    }
    return strdup(value);
}

/* BOOL WTSQuerySessionInformation(HANDLE server, DWORD session, WTS_INFO_CLASS, LPSTR *buffer,
 * DWORD *bytes): Ansi text (UTF-8, as Mono reads it), freed with WTSFreeMemory. */
int32_t WTSQuerySessionInformationA(void *server, int32_t sessionId, int32_t infoClass,
                                    char **buffer, uint32_t *bytes)
{
    (void)server; (void)sessionId;
    char *value = query(infoClass);
    *buffer = value;
    *bytes = value ? (uint32_t)strlen(value) + 1 : 0;
    return value != NULL;
}

int32_t WTSQuerySessionInformation(void *server, int32_t sessionId, int32_t infoClass,
                                   char **buffer, uint32_t *bytes)
{
    return WTSQuerySessionInformationA(server, sessionId, infoClass, buffer, bytes);
}

void WTSFreeMemory(void *memory)
{
    free(memory);
}

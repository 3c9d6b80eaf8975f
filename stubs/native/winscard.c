/*
 * Stand-in for winscard.dll (the Windows smart-card resource manager) and the card reader behind it.
 * One reader, named by $SECURITY_CARD_READER or else "Security Stand-in Reader 0". Its card is in
 * while the state file holds "in" and out
 * otherwise (no file, "out", anything else). The state file is $SECURITY_CARD_STATE, or
 * /tmp/security-card when that is unset:  echo in > /tmp/security-card  /  echo out > /tmp/security-card
 * While it holds "stopped", the smart-card service is stopped: no context can be set up or used.
 * The card's ATR is in no vendor table of the agent. Windows ABI: DWORD/LONG 32-bit, handles
 * pointer-sized, Windows error codes. Ansi/Auto entry points under the plain and the A name.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef int32_t LONG;
typedef uint32_t DWORD;
typedef uintptr_t HANDLE_T;

#define SCARD_S_SUCCESS             0x00000000
#define SCARD_E_INVALID_HANDLE      0x80100003
#define SCARD_E_INVALID_PARAMETER   0x80100004
#define SCARD_E_INSUFFICIENT_BUFFER 0x80100008
#define SCARD_E_UNKNOWN_READER      0x80100009
#define SCARD_E_TIMEOUT             0x8010000A
#define SCARD_E_NO_SERVICE          0x8010001D
#define SCARD_E_UNSUPPORTED_FEATURE 0x80100022
#define SCARD_W_REMOVED_CARD        0x80100069
#define SCARD_AUTOALLOCATE          0xFFFFFFFF
#define SCARD_STATE_CHANGED         0x00000002
#define SCARD_STATE_UNKNOWN         0x00000004
#define SCARD_STATE_EMPTY           0x00000010
#define SCARD_STATE_PRESENT         0x00000020
#define SCARD_SPECIFIC              6
#define SCARD_PROTOCOL_T1           2
#define SCARD_ATTR_ATR_STRING       0x00090303

static const char PNP_READER[] = "\\\\?PnP?\\Notification";
static const unsigned char ATR[] = { 0x3B, 0x02, 0x53, 0x54 };

typedef struct {
    const char *szReader;
    void *pvUserData;
    DWORD dwCurrentState;
    DWORD dwEventState;
    DWORD cbAtr;
    unsigned char rgbAtr[36];
} SCARD_READERSTATEA;

static const char *reader_name(void)
{
    const char *name = getenv("SECURITY_CARD_READER");
    return name && *name ? name : "Security Stand-in Reader 0";
}

/* Returns an id of the current insertion (the state file's change time), or 0 when no card is in. */
static long long card_inserted(void)
{
    const char *path = getenv("SECURITY_CARD_STATE");
    char buf[8] = { 0 };
    struct stat st;
    FILE *f;
    if (!path || !*path) path = "/tmp/security-card";
    if (!(f = fopen(path, "r"))) return 0;
    if (!fgets(buf, sizeof buf, f) || strncmp(buf, "in", 2) != 0 || fstat(fileno(f), &st) != 0) { fclose(f); return 0; }
    fclose(f);
    return (long long)st.st_mtim.tv_sec * 1000000000LL + st.st_mtim.tv_nsec + 1;
}

/* Whether the state file holds "stopped" (the smart-card service is stopped). */
static int service_stopped(void)
{
    const char *path = getenv("SECURITY_CARD_STATE");
    char buf[8] = { 0 };
    FILE *f;
    if (!path || !*path) path = "/tmp/security-card";
    if (!(f = fopen(path, "r"))) return 0;
    if (!fgets(buf, sizeof buf, f)) buf[0] = 0;
    fclose(f);
    return strncmp(buf, "stopped", 7) == 0;
}

/* Contexts and card handles are numbers from a counter; a card handle remembers the insertion. */
#define MAX_HANDLES 4096
static long long handles[MAX_HANDLES]; /* 0 free, -1 context, >0 card handle's insertion id */
static int next_handle = 1;

static HANDLE_T new_handle(long long kind)
{
    int i, n;
    for (n = 0; n < MAX_HANDLES; n++) {
        i = __sync_fetch_and_add(&next_handle, 1) % MAX_HANDLES;
        if (i != 0 && __sync_bool_compare_and_swap(&handles[i], 0, kind)) return (HANDLE_T)i;
    }
    return 0;
}

static int is_context(HANDLE_T h) { return h > 0 && h < MAX_HANDLES && handles[h] == -1; }

/* A card handle is good while the card it connected to has not been taken out. */
static LONG check_card(HANDLE_T h)
{
    if (h == 0 || h >= MAX_HANDLES || handles[h] <= 0) return (LONG)SCARD_E_INVALID_HANDLE;
    return card_inserted() == handles[h] ? SCARD_S_SUCCESS : (LONG)SCARD_W_REMOVED_CARD;
}

/* Copies data out: into the caller's buffer, or into a new one when *len is SCARD_AUTOALLOCATE. */
static LONG give(const void *data, DWORD size, void *out, DWORD *len)
{
    if (!len) return (LONG)SCARD_E_INVALID_PARAMETER;
    if (out && *len == SCARD_AUTOALLOCATE) {
        void *p = malloc(size);
        memcpy(p, data, size);
        *(void **)out = p;
    } else if (out) {
        if (*len < size) { *len = size; return (LONG)SCARD_E_INSUFFICIENT_BUFFER; }
        memcpy(out, data, size);
    }
    *len = size;
    return SCARD_S_SUCCESS;
}

LONG SCardEstablishContext(DWORD scope, const void *r1, const void *r2, HANDLE_T *ctx)
{
    if (!ctx) return (LONG)SCARD_E_INVALID_PARAMETER;
    if (service_stopped()) return (LONG)SCARD_E_NO_SERVICE;
    *ctx = new_handle(-1);
    return SCARD_S_SUCCESS;
}

LONG SCardReleaseContext(HANDLE_T ctx)
{
    if (!is_context(ctx)) return (LONG)SCARD_E_INVALID_HANDLE;
    handles[ctx] = 0;
    return SCARD_S_SUCCESS;
}

/* The smart-card service's started event: the stand-in service runs from the start, so it is
 * signalled (kernel32.c's WaitForSingleObject returns at once for any handle but NULL). */
static int started_event;
HANDLE_T SCardAccessStartedEvent(void) { return (HANDLE_T)&started_event; }
void SCardReleaseStartedEvent(void) { }

LONG SCardIsValidContext(HANDLE_T ctx)
{
    if (service_stopped()) return (LONG)SCARD_E_NO_SERVICE;
    return is_context(ctx) ? SCARD_S_SUCCESS : (LONG)SCARD_E_INVALID_HANDLE;
}

LONG SCardListReaders(HANDLE_T ctx, const char *groups, char *readers, DWORD *len)
{
    char list[256] = { 0 }; /* the reader's name, its NUL and the list's closing NUL */
    if (!is_context(ctx)) return (LONG)SCARD_E_INVALID_HANDLE;
    strncpy(list, reader_name(), sizeof list - 2);
    return give(list, strlen(list) + 2, readers, len);
}
LONG SCardListReadersA(HANDLE_T ctx, const char *groups, char *readers, DWORD *len) { return SCardListReaders(ctx, groups, readers, len); }

LONG SCardFreeMemory(HANDLE_T any, void *mem)
{
    free(mem);
    return SCARD_S_SUCCESS;
}

LONG SCardConnect(HANDLE_T ctx, const char *reader, DWORD share, DWORD protocols, HANDLE_T *card, DWORD *protocol)
{
    long long inserted;
    if (!is_context(ctx)) return (LONG)SCARD_E_INVALID_HANDLE;
    if (!reader || !card || strcmp(reader, reader_name()) != 0) return (LONG)SCARD_E_UNKNOWN_READER;
    if (!(inserted = card_inserted())) return (LONG)SCARD_W_REMOVED_CARD;
    *card = new_handle(inserted);
    if (protocol) *protocol = SCARD_PROTOCOL_T1;
    return SCARD_S_SUCCESS;
}
LONG SCardConnectA(HANDLE_T ctx, const char *reader, DWORD share, DWORD protocols, HANDLE_T *card, DWORD *protocol) { return SCardConnect(ctx, reader, share, protocols, card, protocol); }

LONG SCardDisconnect(HANDLE_T card, DWORD disposition)
{
    if (card == 0 || card >= MAX_HANDLES || handles[card] <= 0) return (LONG)SCARD_E_INVALID_HANDLE;
    handles[card] = 0;
    return SCARD_S_SUCCESS;
}

LONG SCardStatus(HANDLE_T card, char *name, DWORD *nameLen, DWORD *state, DWORD *protocol, unsigned char *atr, DWORD *atrLen)
{
    LONG res = check_card(card);
    DWORD size = strlen(reader_name()) + 2;
    if (res != SCARD_S_SUCCESS) return res;
    if (nameLen) { /* a buffer too small gets no name, only the length it needs */
        if (name && *nameLen >= size) { memcpy(name, reader_name(), size - 1); name[size - 1] = 0; }
        *nameLen = size;
    }
    if (state) *state = SCARD_SPECIFIC;
    if (protocol) *protocol = SCARD_PROTOCOL_T1;
    return atrLen ? give(ATR, sizeof ATR, atr, atrLen) : SCARD_S_SUCCESS;
}
LONG SCardStatusA(HANDLE_T card, char *name, DWORD *nameLen, DWORD *state, DWORD *protocol, unsigned char *atr, DWORD *atrLen) { return SCardStatus(card, name, nameLen, state, protocol, atr, atrLen); }

LONG SCardGetAttrib(HANDLE_T card, DWORD attr, unsigned char *buf, DWORD *len)
{
    LONG res = check_card(card);
    if (res != SCARD_S_SUCCESS) return res;
    if (attr != SCARD_ATTR_ATR_STRING) return (LONG)SCARD_E_UNSUPPORTED_FEATURE;
    return give(ATR, sizeof ATR, buf, len);
}

/* The card answers any command with 6D00 (instruction not supported). */
LONG SCardTransmit(HANDLE_T card, const void *sendPci, const unsigned char *send, DWORD sendLen, void *recvPci, unsigned char *recv, DWORD *recvLen)
{
    static const unsigned char sw[] = { 0x6D, 0x00 };
    LONG res = check_card(card);
    if (res != SCARD_S_SUCCESS) return res;
    return give(sw, sizeof sw, recv, recvLen);
}

/* Returns at once when a reader's state differs from the caller's dwCurrentState, else waits for a
 * change until the timeout. The PnP pseudo-reader carries the reader count in the high word. */
LONG SCardGetStatusChange(HANDLE_T ctx, DWORD timeout, SCARD_READERSTATEA *states, DWORD count)
{
    DWORD waited = 0, i;
    if (!is_context(ctx)) return (LONG)SCARD_E_INVALID_HANDLE;
    if (!states && count) return (LONG)SCARD_E_INVALID_PARAMETER;
    for (;;) {
        long long inserted = card_inserted();
        int changed = 0;
        for (i = 0; i < count; i++) {
            SCARD_READERSTATEA *s = &states[i];
            DWORD now;
            if (s->szReader && strcmp(s->szReader, PNP_READER) == 0) {
                now = 1u << 16;
                if ((s->dwCurrentState >> 16) != 1) { s->dwEventState = now | SCARD_STATE_CHANGED; changed = 1; }
                else s->dwEventState = s->dwCurrentState;
                continue;
            }
            if (!s->szReader || strcmp(s->szReader, reader_name()) != 0) {
                s->dwEventState = SCARD_STATE_UNKNOWN | SCARD_STATE_CHANGED;
                return (LONG)SCARD_E_UNKNOWN_READER;
            }
            now = inserted ? SCARD_STATE_PRESENT : SCARD_STATE_EMPTY;
            s->cbAtr = 0;
            if (inserted) { memcpy(s->rgbAtr, ATR, sizeof ATR); s->cbAtr = sizeof ATR; }
            if ((s->dwCurrentState & (SCARD_STATE_PRESENT | SCARD_STATE_EMPTY)) != now) { s->dwEventState = now | SCARD_STATE_CHANGED; changed = 1; }
            else s->dwEventState = now;
        }
        if (changed) return SCARD_S_SUCCESS;
        if (timeout != 0xFFFFFFFF && waited >= timeout) return (LONG)SCARD_E_TIMEOUT;
        usleep(50000);
        waited += 50;
    }
}
LONG SCardGetStatusChangeA(HANDLE_T ctx, DWORD timeout, SCARD_READERSTATEA *states, DWORD count) { return SCardGetStatusChange(ctx, timeout, states, count); }

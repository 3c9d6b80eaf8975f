/*
 * Stand-in for advapi32.dll's CryptoAPI, answering for the card in the winscard stand-in's reader
 * ($SECURITY_CARD_READER or "Security Stand-in Reader 0"; the card is in while $SECURITY_CARD_STATE,
 * or /tmp/security-card, holds "in")
 * as the "Microsoft Base Smart Card Crypto Provider" would: a context on "\\.\<reader>\" while the
 * card is in, the card's GUID, and the card's user certificate store (an empty store handle that
 * crypt32's CertCloseStore closes). Errors go to errno, where Mono reads the last Win32 error.
 * Auto/Ansi entry points under the plain and the A name.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint32_t DWORD;
typedef int32_t BOOL;

#define PROV_RSA_FULL         1
#define PP_USER_CERTSTORE     42
#define PP_SMARTCARD_GUID     45
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA       234
#define NTE_BAD_TYPE          0x8009000A
#define NTE_PROV_TYPE_NOT_DEF 0x80090017
#define NTE_KEYSET_NOT_DEF    0x80090019
#define SCARD_E_NO_SMARTCARD  0x8010000C
#define SCARD_W_REMOVED_CARD  0x80100069
#define STORE_MAGIC           0x53544F52

static const char PROVIDER[] = "Microsoft Base Smart Card Crypto Provider";
static const unsigned char CARD_GUID[16] = { 0x5e, 0xc0, 0x12, 0x17, 0x00, 0x00, 0x40, 0x00, 0x80, 0x00, 0x53, 0x54, 0x41, 0x4e, 0x44, 0x31 };

typedef struct { DWORD magic; } STORE;

static BOOL fail(DWORD code) { errno = (int)code; return 0; }

/* Same test as the winscard stand-in: the card is in while the state file begins with "in". */
static int card_in(void)
{
    const char *path = getenv("SECURITY_CARD_STATE");
    char buf[8] = { 0 };
    FILE *f;
    int in;
    if (!path || !*path) path = "/tmp/security-card";
    if (!(f = fopen(path, "r"))) return 0;
    in = fgets(buf, sizeof buf, f) && strncmp(buf, "in", 2) == 0;
    fclose(f);
    return in;
}

BOOL CryptAcquireContext(uintptr_t *prov, const char *container, const char *provider, DWORD type, DWORD flags)
{
    const char *reader = getenv("SECURITY_CARD_READER");
    char expected[300];
    if (!reader || !*reader) reader = "Security Stand-in Reader 0";
    if (!prov) return fail(ERROR_INVALID_PARAMETER);
    if (!provider || strcmp(provider, PROVIDER) != 0) return fail(NTE_PROV_TYPE_NOT_DEF);
    if (type != PROV_RSA_FULL) return fail(NTE_BAD_TYPE);
    snprintf(expected, sizeof expected, "\\\\.\\%s\\", reader); /* the card's container: \\.\<reader>\ */
    if (!container || strcmp(container, expected) != 0) return fail(NTE_KEYSET_NOT_DEF);
    if (!card_in()) return fail(SCARD_E_NO_SMARTCARD);
    *prov = (uintptr_t)malloc(1);
    return 1;
}
BOOL CryptAcquireContextA(uintptr_t *prov, const char *container, const char *provider, DWORD type, DWORD flags) { return CryptAcquireContext(prov, container, provider, type, flags); }

BOOL CryptGetProvParam(uintptr_t prov, DWORD param, unsigned char *data, DWORD *len, DWORD flags)
{
    if (!prov || !len) return fail(ERROR_INVALID_PARAMETER);
    if (!card_in()) return fail(SCARD_W_REMOVED_CARD);
    if (param == PP_SMARTCARD_GUID) {
        if (data && *len < sizeof CARD_GUID) { *len = sizeof CARD_GUID; return fail(ERROR_MORE_DATA); }
        if (data) memcpy(data, CARD_GUID, sizeof CARD_GUID);
        *len = sizeof CARD_GUID;
        return 1;
    }
    if (param == PP_USER_CERTSTORE) {
        STORE *store;
        if (data && *len < sizeof(void *)) { *len = sizeof(void *); return fail(ERROR_MORE_DATA); }
        *len = sizeof(void *);
        if (!data) return 1;
        store = malloc(sizeof *store);
        store->magic = STORE_MAGIC;
        memcpy(data, &store, sizeof store);
        return 1;
    }
    return fail(NTE_BAD_TYPE);
}

BOOL CryptReleaseContext(uintptr_t prov, DWORD flags)
{
    if (!prov) return fail(ERROR_INVALID_PARAMETER);
    free((void *)prov);
    return 1;
}

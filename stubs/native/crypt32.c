/*
 * Stand-in for crypt32.dll: closes the certificate store handles that the advapi32 stand-in's
 * smart-card provider hands out (PP_USER_CERTSTORE).
 */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>

#define STORE_MAGIC 0x53544F52
#define ERROR_INVALID_PARAMETER 87

typedef struct { uint32_t magic; } STORE;

int32_t CertCloseStore(STORE *store, uint32_t flags)
{
    if (!store || store->magic != STORE_MAGIC) { errno = ERROR_INVALID_PARAMETER; return 0; }
    store->magic = 0;
    free(store);
    return 1;
}

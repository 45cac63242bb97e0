/*
 * Stand-in for the Windows resource calls of kernel32.dll that the add-in uses
 * (BeginUpdateResource, UpdateResource, EndUpdateResource). The host runs on Windows, where
 * these calls embed resources in an exe; here a Mono dllmap (ValleTia.dll.config) maps
 * kernel32.dll to this library. Built by src/ValleTia.csproj with gcc -shared -fPIC.
 *
 * Each handle keeps every resource it is given (type, name, bytes) in memory, in the order
 * given. EndUpdateResource(h, false) appends them all to the end of the target file, after
 * its existing bytes; EndUpdateResource(h, true) writes nothing. Either way the handle is freed.
 *
 * Layout appended to the target (all integers uint32, little-endian):
 *   per resource, in the order given:
 *     type
 *     name length in bytes, then the name (UTF-8, no terminating zero)
 *     data length in bytes, then the data
 *   trailer (12 bytes):
 *     resource count
 *     length in bytes of the resources above (the trailer not counted)
 *     magic 0x53455252 (the bytes 'R','R','E','S')
 * A reader takes the last 12 bytes, checks the magic, steps back that length from the trailer
 * (where the file's original bytes end) and reads `count` resources forward from there.
 *
 * Marshalling under Mono: string is a UTF-8 char*, bool a 4-byte int, UInt16/UInt32 as usual.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define RES_MAGIC 0x53455252u

typedef struct resource {
    uint32_t type;
    char *name;
    uint32_t size;
    unsigned char *data;
    struct resource *next;
} resource;

typedef struct update {
    char *file;
    resource *first;
    resource *last;
    uint32_t count;
} update;

static void free_update(update *u)
{
    resource *r = u->first;
    while (r) {
        resource *next = r->next;
        free(r->name);
        free(r->data);
        free(r);
        r = next;
    }
    free(u->file);
    free(u);
}

static int write_u32(FILE *f, uint32_t v)
{
    unsigned char b[4] = { v & 0xff, (v >> 8) & 0xff, (v >> 16) & 0xff, (v >> 24) & 0xff };
    return fwrite(b, 1, 4, f) == 4;
}

/* The existing resources are not read back: the target is a fresh copy of the unpacker. */
void *BeginUpdateResource(const char *fileName, int deleteExistingResources)
{
    (void)deleteExistingResources;
    if (!fileName)
        return NULL;
    update *u = calloc(1, sizeof(update));
    if (!u)
        return NULL;
    u->file = strdup(fileName);
    if (!u->file) {
        free(u);
        return NULL;
    }
    return u;
}

int UpdateResource(void *handle, uint32_t type, const char *name, uint16_t language,
                   const void *data, uint32_t size)
{
    (void)language;
    update *u = handle;
    if (!u || !name || (size && !data))
        return 0;
    resource *r = calloc(1, sizeof(resource));
    if (!r)
        return 0;
    r->type = type;
    r->name = strdup(name);
    r->size = size;
    r->data = malloc(size ? size : 1);
    if (!r->name || !r->data) {
        free(r->name);
        free(r->data);
        free(r);
        return 0;
    }
    if (size)
        memcpy(r->data, data, size);
    if (u->last)
        u->last->next = r;
    else
        u->first = r;
    u->last = r;
    u->count++;
    return 1;
}

int EndUpdateResource(void *handle, int discard)
{
    update *u = handle;
    if (!u)
        return 0;
    int ok = 1;
    if (!discard) {
        uint64_t length = 0;
        FILE *f = fopen(u->file, "ab");
        if (!f) {
            free_update(u);
            return 0;
        }
        for (resource *r = u->first; r && ok; r = r->next) {
            uint32_t len = (uint32_t)strlen(r->name);
            ok = write_u32(f, r->type) && write_u32(f, len) && fwrite(r->name, 1, len, f) == len
                && write_u32(f, r->size) && fwrite(r->data, 1, r->size, f) == r->size;
            length += 12u + (uint64_t)len + r->size;
        }
        ok = ok && length <= UINT32_MAX
            && write_u32(f, u->count) && write_u32(f, (uint32_t)length) && write_u32(f, RES_MAGIC);
        ok = (fclose(f) == 0) && ok;
    }
    free_update(u);
    return ok;
}

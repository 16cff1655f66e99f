/* The native half of the library: the objects behind Module's entry points. */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    char name[260];
    unsigned char key[256];
    int keyLength;
} Exporter2;

typedef struct
{
    Exporter2 base;
    FILE* file;
    int length;
    int hasMarkers;
    long long writtenA;
    long long writtenB;
} streamingExporter2;

typedef struct
{
    unsigned char header[16];
    int headerTaken;
    int state; /* 0 while the header comes, 1 once it is good, -1 when it is not an exported file */
    long long left; /* payload bytes still to take */
    int count;
    int hasMarkers;
    int flags;
} Importer2;

typedef struct
{
    Importer2 base;
} streamingImporter2;

/* Each object must fit the bytes that its C# constructor allocates. */
_Static_assert(sizeof(Exporter2) <= 520, "Exporter2 outgrows its allocation");
_Static_assert(sizeof(streamingExporter2) <= 552, "streamingExporter2 outgrows its allocation");
_Static_assert(sizeof(Importer2) <= 4312, "Importer2 outgrows its allocation");
_Static_assert(sizeof(streamingImporter2) <= 4320, "streamingImporter2 outgrows its allocation");

void* new(unsigned int size)
{
    return malloc(size);
}

void delete(void* pointer)
{
    free(pointer);
}

int NativeTransfer(void* destination, unsigned int size, void* source)
{
    memcpy(destination, source, size);
    return 0;
}

unsigned char ValidateName(const unsigned char* name)
{
    size_t length = strlen((const char*)name);
    return length > 0 && length < sizeof(((Exporter2*)0)->name);
}

Importer2* Importer2Construct(Importer2* instance)
{
    memset(instance, 0, sizeof(Importer2));
    return instance;
}

streamingImporter2* StreamingImporter2Construct(streamingImporter2* instance)
{
    memset(instance, 0, sizeof(streamingImporter2));
    return instance;
}

static void putInt(unsigned char* p, int value)
{
    for (int i = 0; i < 4; i++)
        p[i] = (unsigned char)(value >> (8 * i));
}

/* Opens the exporter's file and writes the header; NULL when that fails or the call is refused. */
static FILE* openFile(const Exporter2* e, int length, int hasMarkers, int flags)
{
    unsigned char header[16] = "WPL2";
    FILE* file;
    if (length < 0 || e->keyLength > (int)sizeof(e->key) || !(file = fopen(e->name, "wb")))
        return NULL;
    putInt(header + 4, length);
    putInt(header + 8, hasMarkers);
    putInt(header + 12, flags);
    if (fwrite(header, 1, 16, file) != 16)
    {
        fclose(file);
        return NULL;
    }
    return file;
}

/* Writes length bytes that stand at offset after the header, each XORed with the key. */
static int put(FILE* file, const Exporter2* e, long long offset, const unsigned char* data, long long length)
{
    for (long long i = 0; i < length; i++)
    {
        if (fputc(data[i] ^ (e->keyLength ? e->key[(offset + i) % e->keyLength] : 0), file) == EOF)
            return 0;
    }
    return 1;
}

static void putSample(unsigned char* p, double v)
{
    int sample = (int)round((v < -1 ? -1 : v > 1 ? 1 : v) * 32767);
    p[0] = (unsigned char)sample;
    p[1] = (unsigned char)(sample >> 8);
}

Exporter2* Exporter2Construct(Exporter2* instance, const char* fileName, const unsigned char* key, int keyLength)
{
    memset(instance, 0, sizeof(Exporter2));
    strncpy(instance->name, fileName, sizeof(instance->name) - 1);
    memcpy(instance->key, key, keyLength > (int)sizeof(instance->key) ? sizeof(instance->key) : (size_t)keyLength);
    instance->keyLength = keyLength;
    return instance;
}

unsigned char Exporter2Export(Exporter2* instance, const double* iData, const double* qData, const unsigned char* markers, int length, int flags)
{
    FILE* file = openFile(instance, length, markers != NULL, flags);
    int ok = file != NULL;
    for (int i = 0; ok && i < length; i++)
    {
        unsigned char sample[4];
        putSample(sample, iData[i]);
        putSample(sample + 2, qData[i]);
        ok = put(file, instance, 4LL * i, sample, 4);
    }
    if (ok && markers)
        ok = put(file, instance, 4LL * length, markers, length);
    if (file && fclose(file) != 0)
        ok = 0;
    return ok;
}

streamingExporter2* StreamingExporter2Construct(streamingExporter2* instance, const char* fileName, const unsigned char* key, int keyLength)
{
    memset(instance, 0, sizeof(streamingExporter2));
    Exporter2Construct(&instance->base, fileName, key, keyLength);
    return instance;
}

unsigned char StreamingExporter2Start(streamingExporter2* instance, int length, int hasMarkers)
{
    instance->file = openFile(&instance->base, length, hasMarkers != 0, 0);
    instance->length = length;
    instance->hasMarkers = hasMarkers != 0;
    instance->writtenA = 0;
    instance->writtenB = 0;
    return instance->file != NULL;
}

void StreamingExporter2Stop(streamingExporter2* instance)
{
    if (instance->file)
        fclose(instance->file);
    instance->file = NULL;
}

/* Writes the next length bytes of the section that starts at start and holds size bytes. */
static int writeBlock(streamingExporter2* s, long long start, long long size, long long* written, const unsigned char* data, int length)
{
    long long offset = start + *written;
    if (!s->file || length < 0 || *written + length > size || fseek(s->file, 16 + offset, SEEK_SET) != 0
        || !put(s->file, &s->base, offset, data, length))
        return 0;
    *written += length;
    return 1;
}

unsigned char StreamingExporter2WriteBlockA(streamingExporter2* instance, const unsigned char* data, int length)
{
    return writeBlock(instance, 0, 4LL * instance->length, &instance->writtenA, data, length);
}

unsigned char StreamingExporter2WriteBlockB(streamingExporter2* instance, const unsigned char* data, int length)
{
    return instance->hasMarkers && writeBlock(instance, 4LL * instance->length, instance->length, &instance->writtenB, data, length);
}

unsigned char StreamingExporter2WriteSamples(streamingExporter2* instance, const unsigned char* data, const unsigned char* markers, int length, int last)
{
    if (!StreamingExporter2WriteBlockA(instance, data, 4 * length) || (markers && !StreamingExporter2WriteBlockB(instance, markers, length)))
        return 0;
    return !last || (instance->writtenA == 4LL * instance->length && instance->writtenB == instance->hasMarkers * (long long)instance->length);
}

static int getInt(const unsigned char* p)
{
    return (int)(p[0] | p[1] << 8 | p[2] << 16 | (unsigned int)p[3] << 24);
}

void Importer2Close(Importer2* instance)
{
    Importer2Construct(instance);
}

int Importer2Read(Importer2* instance, const unsigned char* buffer, int length)
{
    int taken = 0;
    if (instance->state < 0)
        return -1;
    while (instance->headerTaken < 16 && taken < length)
        instance->header[instance->headerTaken++] = buffer[taken++];
    if (instance->state == 0 && instance->headerTaken == 16)
    {
        instance->count = getInt(instance->header + 4);
        instance->hasMarkers = getInt(instance->header + 8) != 0;
        instance->flags = getInt(instance->header + 12);
        if (memcmp(instance->header, "WPL2", 4) != 0 || instance->count < 0)
        {
            instance->state = -1;
            return -1;
        }
        instance->state = 1;
        instance->left = (4LL + instance->hasMarkers) * instance->count;
    }
    if (instance->state == 1)
    {
        int rest = length - taken < instance->left ? length - taken : (int)instance->left;
        instance->left -= rest;
        taken += rest;
    }
    return taken;
}

static unsigned char getValue(const Importer2* instance, int value, int* result)
{
    if (instance->state == 1)
        *result = value;
    return instance->state == 1;
}

unsigned char Importer2GetFirstValue(Importer2* instance, int* value)
{
    return getValue(instance, instance->count, value);
}

unsigned char Importer2GetSecondValue(Importer2* instance, int* value)
{
    return getValue(instance, instance->hasMarkers, value);
}

unsigned char Importer2GetThirdValue(Importer2* instance, int* value)
{
    return getValue(instance, instance->flags, value);
}

unsigned char Importer2SupportsTcaLicensing(Importer2* instance)
{
    return instance->state == 1 && (instance->flags & 1);
}

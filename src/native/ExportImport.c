/* The native half of the library: the objects behind Module's entry points. */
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
} streamingExporter2;

typedef struct
{
    unsigned char header[16];
    int headerTaken;
} Importer2;

typedef struct
{
    Importer2 base;
} streamingImporter2;

/* Each object must fit the bytes that its C# constructor allocates. */
_Static_assert(sizeof(Exporter2) <= 520, "Exporter2 outgrows WPLExporter2's allocation");
_Static_assert(sizeof(streamingExporter2) <= 544, "streamingExporter2 outgrows WPLStreamingExporter2's allocation");
_Static_assert(sizeof(Importer2) <= 4312, "Importer2 outgrows WPLImporter2's allocation");
_Static_assert(sizeof(streamingImporter2) <= 4320, "streamingImporter2 outgrows WPLStreamingImporter2's allocation");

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

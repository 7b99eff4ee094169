/*
 * Stands in for the ole32 class-object table (CoRegisterClassObject, CoResumeClassObjects, CoRevokeClassObject,
 * CoCreateInstance) on Linux, where there is no COM: a table of registered class factories inside the process.
 * Mono finds it as "ole32.dll" (libole32.so next to the program). A local server registers its factory here and
 * a client in the same process (the QuickBooks Desktop stand-in) creates objects through it.
 */
#include <string.h>
#include <stdint.h>

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct Unknown Unknown;
typedef struct {
	int (*QueryInterface)(Unknown *self, const GUID *iid, void **ppv);
	uint32_t (*AddRef)(Unknown *self);
	uint32_t (*Release)(Unknown *self);
	int (*CreateInstance)(Unknown *self, void *outer, const GUID *iid, void **ppv);
	int (*LockServer)(Unknown *self, int lock);
} ClassFactoryVtbl;
struct Unknown { ClassFactoryVtbl *vtbl; };

#define REGCLS_SUSPENDED 4
#define E_FAIL ((int)0x80004005)
#define E_INVALIDARG ((int)0x80070057)
#define CO_E_OBJNOTREG ((int)0x800401FB)
#define REGDB_E_CLASSNOTREG ((int)0x80040154)
#define MAX_CLASSES 64

typedef struct { GUID clsid; Unknown *factory; uint32_t cookie; int suspended; } Entry;

static const GUID IID_IClassFactory = { 1, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static Entry table[MAX_CLASSES];
static int count;
static uint32_t nextCookie = 1;

int CoRegisterClassObject(const GUID *clsid, Unknown *factory, uint32_t context, uint32_t flags, uint32_t *cookie)
{
	*cookie = 0;
	if (factory == 0)
		return E_INVALIDARG;
	if (count == MAX_CLASSES)
		return E_FAIL;
	factory->vtbl->AddRef(factory);
	table[count].clsid = *clsid;
	table[count].factory = factory;
	table[count].cookie = nextCookie;
	table[count].suspended = (flags & REGCLS_SUSPENDED) != 0;
	count++;
	*cookie = nextCookie++;
	return 0;
}

int CoResumeClassObjects(void)
{
	for (int i = 0; i < count; i++)
		table[i].suspended = 0;
	return 0;
}

int CoRevokeClassObject(uint32_t cookie)
{
	for (int i = 0; i < count; i++)
	{
		if (table[i].cookie == cookie)
		{
			Unknown *factory = table[i].factory;
			table[i] = table[--count];
			factory->vtbl->Release(factory);
			return 0;
		}
	}
	return CO_E_OBJNOTREG;
}

int CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **ppv)
{
	*ppv = 0;
	for (int i = 0; i < count; i++)
	{
		if (!table[i].suspended && memcmp(&table[i].clsid, clsid, sizeof(GUID)) == 0)
		{
			Unknown *cf;
			int hr = table[i].factory->vtbl->QueryInterface(table[i].factory, &IID_IClassFactory, (void **)&cf);
			if (hr != 0)
				return hr;
			hr = cf->vtbl->CreateInstance(cf, outer, iid, ppv);
			cf->vtbl->Release(cf);
			return hr;
		}
	}
	return REGDB_E_CLASSNOTREG;
}

/*
 * Stand-in for the native live client library (libLiveClient): the liveClient* functions that
 * NativeMethods declares and the managed code calls, and the structs laid out as in
 * src/NativeStructs.cs. It talks to stubs/livetarget, the stand-in for the
 * program on the devkit, over a line-based text protocol of their own.
 */
#ifndef LIVECLIENT_H
#define LIVECLIENT_H

#include <stdint.h>

#define LIVECLIENT_OK 0
#define LIVECLIENT_ERROR_UNINITIALIZED ((int32_t)0x80000001)
#define LIVECLIENT_ERROR_ALREADY_INITIALIZED ((int32_t)0x80000002)
#define LIVECLIENT_ERROR_INVALID_ARGUMENT ((int32_t)0x80000003)
#define LIVECLIENT_ERROR_INVALID_NODE_NAME ((int32_t)0x80000004)
#define LIVECLIENT_ERROR_DUPLICATE_NODE_NAME ((int32_t)0x80000005)
#define LIVECLIENT_ERROR_NODE_DELETED ((int32_t)0x80000006)
#define LIVECLIENT_ERROR_INSUFFICIENT_CAPACITY ((int32_t)0x80000007)
#define LIVECLIENT_ERROR_COULD_NOT_CONNECT ((int32_t)0x80000008)
#define LIVECLIENT_ERROR_NOT_CONNECTED ((int32_t)0x80000009)
#define LIVECLIENT_ERROR_OUT_OF_MEMORY ((int32_t)0x8000000A)
#define LIVECLIENT_ERROR_INTERNAL ((int32_t)0x8000000B)
#define LIVECLIENT_ERROR_UNSUPPORTED_IN_CONFIGURATION ((int32_t)0x8000000D)

#define LIVECLIENT_WATCHGROUP_FLAG_CHILDREN 1u
#define LIVECLIENT_WATCHITEM_FLAG_DATA 0x10000u
#define LIVECLIENT_WATCHITEM_FLAG_COPYBUFFER 0x20000u
#define LIVECLIENT_SEND_FLAG_DIRTY 1u

typedef struct LiveConnectionInfo {
	char hostName[256];
	uint32_t port;
} LiveConnectionInfo;

typedef void (*LiveClientDisconnectCallback)(uint32_t connection, LiveConnectionInfo *info);

typedef struct LiveClientConnectionConfig {
	const char *hostName;
	uint32_t port;
	const char *description;
	LiveClientDisconnectCallback disconnectCallback;
} LiveClientConnectionConfig;

typedef struct LiveClientEnumerateArgs {
	uint32_t handle;
	uint32_t size;
} LiveClientEnumerateArgs;

typedef enum LiveAction { LiveActionCreate, LiveActionDestroy } LiveAction;

typedef struct LiveClientWatchGroupArgs {
	int32_t action;
	uint32_t childHandle;
	uint32_t childType;
} LiveClientWatchGroupArgs;

typedef struct LiveClientWatchItemArgs {
	uint32_t item;
	uint32_t watchFlag;
	void *data;
	uint32_t size;
} LiveClientWatchItemArgs;

typedef struct LiveClientWatchTypedItemArgs {
	uint32_t item;
	void *data;
	uint32_t size;
} LiveClientWatchTypedItemArgs;

typedef void (*LiveClientErrorCallback)(int32_t result, const char *entryPoint, const char *message, void *userData);
/* Returns 1 to go on. */
typedef uint32_t (*LiveClientEnumerateCallback)(LiveClientEnumerateArgs *args);
typedef void (*LiveClientWatchGroupCallback)(LiveClientWatchGroupArgs *args);
typedef void (*LiveClientWatchItemCallback)(LiveClientWatchItemArgs *args);
typedef void (*LiveClientWatchTypedItemCallback)(LiveClientWatchTypedItemArgs *args);

/* The primitive types: handles 1 to 12, in this order. livetarget uses the same table. */
static const struct { const char *name; uint32_t size; } s_livePrimitives[13] = {
	{ "", 0 }, { "bool", 4 }, { "char", 1 }, { "int8", 1 }, { "uint8", 1 }, { "int16", 2 },
	{ "uint16", 2 }, { "int32", 4 }, { "uint32", 4 }, { "int64", 8 }, { "uint64", 8 },
	{ "float", 4 }, { "double", 8 }
};

int32_t liveClientInitialize(void);
int32_t liveClientSetErrorCallback(LiveClientErrorCallback callback, void *userData);
int32_t liveClientConnect(LiveClientConnectionConfig *config, uint32_t *connection);
int32_t liveClientDisconnect(uint32_t connection);
int32_t liveClientUpdate(uint32_t connection);
int32_t liveClientGetConnectionInfo(uint32_t connection, LiveConnectionInfo *info);
int32_t liveClientGetRootGroup(uint32_t connection, uint32_t *group);
int32_t liveClientGetNodeName(uint32_t node, char *buffer, uint32_t bufferLength, uint32_t *length);
int32_t liveClientEnumerate(uint32_t group, LiveClientEnumerateCallback callback);
int32_t liveClientWatchGroup(uint32_t group, uint32_t flags, LiveClientWatchGroupCallback callback);
int32_t liveClientUnwatchGroup(uint32_t group, uint32_t flags);
int32_t liveClientSendData(uint32_t item, uint32_t offset, void *data, uint32_t size, uint32_t flags);
int32_t liveClientReceiveData(uint32_t item, uint32_t offset, void *buffer, uint32_t size);
int32_t liveClientWatchItem(uint32_t item, uint32_t flags, LiveClientWatchItemCallback callback);
int32_t liveClientUnwatchItem(uint32_t item, uint32_t flags);

int32_t liveClientTypedInitialize(void);
int32_t liveClientGetItemType(uint32_t item, uint32_t *type);
int32_t liveClientGetTypeNameLength(uint32_t type, uint32_t *length);
int32_t liveClientGetTypeName(uint32_t type, char *buffer, uint32_t bufferLength, uint32_t *length);
int32_t liveClientGetTypeSize(uint32_t type, uint32_t *size);
int32_t liveClientGetTypeFieldCount(uint32_t type, uint32_t *count);
int32_t liveClientGetTypeField(uint32_t type, uint32_t index, uint32_t *field);
int32_t liveClientGetFieldNameLength(uint32_t field, uint32_t *length);
int32_t liveClientGetFieldName(uint32_t field, char *buffer, uint32_t bufferLength, uint32_t *length);
int32_t liveClientGetFieldPrimitive(uint32_t field, uint32_t *primitive);
int32_t liveClientGetFieldArrayCount(uint32_t field, uint32_t *count);
int32_t liveClientReceiveTypedItem(uint32_t item, void *buffer);
int32_t liveClientSendTypedItem(uint32_t item, void *data, uint32_t flags);
int32_t liveClientReceiveTypedItemField(uint32_t item, uint32_t field, void *buffer);
int32_t liveClientSendTypedItemField(uint32_t item, uint32_t field, void *data, uint32_t flags);
int32_t liveClientReceiveTypedItemArrayField(uint32_t item, uint32_t field, uint32_t first, uint32_t count, void *buffer);
int32_t liveClientSendTypedItemArrayField(uint32_t item, uint32_t field, uint32_t first, uint32_t count, void *data, uint32_t flags);
int32_t liveClientWatchTypedItem(uint32_t item, LiveClientWatchTypedItemCallback callback);
int32_t liveClientUnwatchTypedItem(uint32_t item);

#endif

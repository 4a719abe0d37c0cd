/*
 * Stand-in for the native live client library, built as libLiveClient.so. It keeps a copy of the
 * tree, types and data that stubs/livetarget (the stand-in for the program on the devkit) sends,
 * sends the caller's writes back to it, and calls the caller's callbacks from liveClientUpdate,
 * on the caller's thread. Handles of nodes, types and fields are process-wide and never reused.
 *
 * Protocol, one line a message. To the device: "hello DESCRIPTION", "write ID OFFSET DIRTY HEX".
 * From the device: "type NAME FIELD:PRIM[COUNT] ...", "group ID PARENT NAME",
 * "item ID PARENT NAME TYPE SIZE" (TYPE "-" for an untyped item), "set ID OFFSET DIRTY HEX",
 * "destroy ID", and "ready" once the first tree is sent. The root group is the device's node 0.
 */
#define _GNU_SOURCE
#include "liveclient.h"

#include <errno.h>
#include <netdb.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

#define MAX_CONNECTIONS 256
#define MAX_NODES 65536
#define MAX_TYPES 4096
#define MAX_FIELDS 16384
#define MAX_TYPE_FIELDS 64
#define ANY_NODE 0
#define GROUP_NODE 1
#define ITEM_NODE 2

typedef struct Node {
	uint32_t handle, connection, id, parent, type, size;
	int group, deleted;
	char *name;
	uint8_t *data;
	LiveClientWatchGroupCallback groupWatch;
	LiveClientWatchItemCallback dataWatch, copyWatch;
	LiveClientWatchTypedItemCallback typedWatch;
} Node;

typedef struct Type {
	uint32_t connection, size, fieldCount, fields[MAX_TYPE_FIELDS];
	char *name;
} Type;

typedef struct Field {
	uint32_t primitive, count, offset;
	char *name;
} Field;

typedef struct Connection {
	int fd, notified, ready;
	uint32_t firstNode;
	LiveConnectionInfo info;
	LiveClientDisconnectCallback callback;
	char *in;
	size_t length, capacity;
} Connection;

static int s_initialized, s_typedInitialized;
static LiveClientErrorCallback s_errorCallback;
static void *s_errorUserData;
static Connection s_connections[MAX_CONNECTIONS];
static uint32_t s_connectionCount;
static Node *s_nodes[MAX_NODES];
static uint32_t s_nodeCount = 1;
static Type s_types[MAX_TYPES];
static uint32_t s_typeCount = 13;
static Field s_fields[MAX_FIELDS];
static uint32_t s_fieldCount = 1;

/* Tell the error callback what went wrong, and return the result. */
static int32_t fail(int32_t result, const char *entryPoint, const char *format, ...)
{
	char message[512];
	va_list args;
	va_start(args, format);
	vsnprintf(message, sizeof message, format, args);
	va_end(args);
	if (s_errorCallback)
		s_errorCallback(result, entryPoint, message, s_errorUserData);
	return result;
}

#define CHECK(call) do { int32_t result_ = (call); if (result_) return result_; } while (0)

static void copyName(const char *name, char *buffer, uint32_t bufferLength, uint32_t *length)
{
	if (buffer && bufferLength)
		snprintf(buffer, bufferLength, "%s", name);
	if (length)
		*length = (uint32_t)strlen(name);
}

static int32_t getConnection(uint32_t handle, const char *entryPoint, Connection **connection)
{
	if (handle == 0 || handle > s_connectionCount)
		return fail(LIVECLIENT_ERROR_INVALID_ARGUMENT, entryPoint, "%u is not a connection handle", handle);
	*connection = &s_connections[handle];
	if ((*connection)->fd < 0)
		return fail(LIVECLIENT_ERROR_NOT_CONNECTED, entryPoint, "connection %u to %s:%u is closed", handle,
			(*connection)->info.hostName, (*connection)->info.port);
	return LIVECLIENT_OK;
}

static int32_t getNode(uint32_t handle, int kind, const char *entryPoint, Node **node)
{
	Connection *connection = NULL;
	Node *n = handle < s_nodeCount ? s_nodes[handle] : NULL;
	if (!n)
		return fail(LIVECLIENT_ERROR_INVALID_ARGUMENT, entryPoint, "%u is not a node handle", handle);
	if (s_connections[n->connection].fd < 0)
		return getConnection(n->connection, entryPoint, &connection);
	if (n->deleted)
		return fail(LIVECLIENT_ERROR_NODE_DELETED, entryPoint, "node \"%s\" was destroyed", n->name);
	if ((kind == GROUP_NODE && !n->group) || (kind == ITEM_NODE && n->group))
		return fail(LIVECLIENT_ERROR_INVALID_ARGUMENT, entryPoint, "node \"%s\" is not %s", n->name,
			kind == GROUP_NODE ? "a group" : "an item");
	*node = n;
	return LIVECLIENT_OK;
}

static int32_t getType(uint32_t handle, const char *entryPoint, Type **type)
{
	if (handle == 0 || handle >= s_typeCount)
		return fail(LIVECLIENT_ERROR_INVALID_ARGUMENT, entryPoint, "%u is not a type handle", handle);
	*type = &s_types[handle];
	return LIVECLIENT_OK;
}

static int32_t getField(uint32_t handle, const char *entryPoint, Field **field)
{
	if (handle == 0 || handle >= s_fieldCount)
		return fail(LIVECLIENT_ERROR_INVALID_ARGUMENT, entryPoint, "%u is not a field handle", handle);
	*field = &s_fields[handle];
	return LIVECLIENT_OK;
}

/* Find the live node of a connection by the device's id. */
static Node *findNode(Connection *connection, uint32_t id)
{
	uint32_t h;
	for (h = connection->firstNode; h < s_nodeCount; h++)
		if (s_nodes[h] && &s_connections[s_nodes[h]->connection] == connection && s_nodes[h]->id == id && !s_nodes[h]->deleted)
			return s_nodes[h];
	return NULL;
}

static void clearWatches(Node *node)
{
	node->groupWatch = NULL;
	node->dataWatch = node->copyWatch = NULL;
	node->typedWatch = NULL;
}

/* Close a connection and call its disconnect callback once. */
static void closeConnection(uint32_t handle)
{
	Connection *connection = &s_connections[handle];
	uint32_t h;
	if (connection->fd >= 0)
		close(connection->fd);
	connection->fd = -1;
	for (h = connection->firstNode; h < s_nodeCount; h++)
		if (s_nodes[h] && s_nodes[h]->connection == handle)
			clearWatches(s_nodes[h]);
	if (!connection->notified) {
		connection->notified = 1;
		if (connection->callback)
			connection->callback(handle, &connection->info);
	}
}

static Node *addNode(uint32_t connection, uint32_t id, uint32_t parent, const char *name, int group, uint32_t type, uint32_t size)
{
	Node *node = NULL;
	if (s_nodeCount >= MAX_NODES || !(node = calloc(1, sizeof *node)))
		return NULL;
	node->handle = s_nodeCount;
	node->connection = connection;
	node->id = id;
	node->parent = parent;
	node->group = group;
	node->type = type;
	node->size = size;
	node->name = strdup(name);
	node->data = calloc(size ? size : 1, 1);
	s_nodes[s_nodeCount++] = node;
	return node;
}

/* Learn a "type NAME FIELD:PRIM[COUNT] ..." line. */
static void learnType(uint32_t connection, char *line)
{
	char *save, *token, *name, *primitive, *count;
	Type *type = NULL;
	uint32_t p;
	if (s_typeCount >= MAX_TYPES || !strtok_r(line, " \t", &save) || !(name = strtok_r(NULL, " \t", &save)))
		return;
	type = &s_types[s_typeCount];
	memset(type, 0, sizeof *type);
	type->connection = connection;
	type->name = strdup(name);
	while ((token = strtok_r(NULL, " \t", &save)) && type->fieldCount < MAX_TYPE_FIELDS && s_fieldCount < MAX_FIELDS) {
		Field *field = &s_fields[s_fieldCount];
		if (!(primitive = strchr(token, ':')))
			return;
		*primitive++ = 0;
		count = strchr(primitive, '[');
		if (count)
			*count++ = 0;
		for (p = 1; p <= 12 && strcmp(s_livePrimitives[p].name, primitive); p++)
			;
		if (p > 12)
			return;
		field->name = strdup(token);
		field->primitive = p;
		field->count = count ? (uint32_t)strtoul(count, NULL, 10) : 1;
		field->offset = type->size;
		type->size += s_livePrimitives[p].size * field->count;
		type->fields[type->fieldCount++] = s_fieldCount++;
	}
	s_typeCount++;
}

static uint32_t findType(uint32_t connection, const char *name)
{
	uint32_t t;
	for (t = s_typeCount - 1; t > 12; t--)
		if (s_types[t].connection == connection && !strcmp(s_types[t].name, name))
			return t;
	for (t = 1; t <= 12 && strcmp(s_livePrimitives[t].name, name); t++)
		;
	return t <= 12 ? t : 0;
}

static int alive(Node *node)
{
	return s_connections[node->connection].fd >= 0 && !node->deleted;
}

static void notifyGroup(Node *child, LiveAction action)
{
	Node *parent = s_nodes[child->parent];
	LiveClientWatchGroupArgs args = { action, child->handle, child->group ? 0 : child->size };
	if (parent && alive(parent) && parent->groupWatch)
		parent->groupWatch(&args);
}

/* Call the watches of an item whose data changed. */
static void notifyItem(Node *node)
{
	LiveClientWatchItemArgs args = { node->handle, LIVECLIENT_WATCHITEM_FLAG_DATA, NULL, 0 };
	LiveClientWatchTypedItemArgs typedArgs = { node->handle, NULL, node->size };
	uint8_t *copy = malloc(node->size);
	if (!copy)
		return;
	if (alive(node) && node->dataWatch)
		node->dataWatch(&args);
	memcpy(copy, node->data, node->size);
	args.watchFlag = LIVECLIENT_WATCHITEM_FLAG_COPYBUFFER;
	args.data = copy;
	args.size = node->size;
	if (alive(node) && node->copyWatch)
		node->copyWatch(&args);
	memcpy(copy, node->data, node->size);
	typedArgs.data = copy;
	if (alive(node) && node->typedWatch)
		node->typedWatch(&typedArgs);
	free(copy);
}

static void handleLine(uint32_t handle, char *line)
{
	Connection *connection = &s_connections[handle];
	char name[256], type[256];
	uint32_t id, parent, size, offset, dirty, i;
	unsigned value;
	int hex;
	Node *node, *parentNode;

	if (!strncmp(line, "type ", 5)) {
		learnType(handle, line);
	} else if (sscanf(line, "group %u %u %255s", &id, &parent, name) == 3 && (parentNode = findNode(connection, parent))) {
		if ((node = addNode(handle, id, parentNode->handle, name, 1, 0, 0)))
			notifyGroup(node, LiveActionCreate);
	} else if (sscanf(line, "item %u %u %255s %255s %u", &id, &parent, name, type, &size) == 5 && (parentNode = findNode(connection, parent))) {
		if ((node = addNode(handle, id, parentNode->handle, name, 0, findType(handle, type), size)))
			notifyGroup(node, LiveActionCreate);
	} else if (sscanf(line, "set %u %u %u %n", &id, &offset, &dirty, &hex) == 3 && (node = findNode(connection, id))) {
		for (i = offset; i < node->size && sscanf(line + hex + 2 * (i - offset), "%2x", &value) == 1; i++)
			node->data[i] = (uint8_t)value;
		if (dirty)
			notifyItem(node);
	} else if (sscanf(line, "destroy %u", &id) == 1 && (node = findNode(connection, id))) {
		notifyGroup(node, LiveActionDestroy);
		node->deleted = 1;
		clearWatches(node);
	} else if (!strcmp(line, "ready")) {
		connection->ready = 1;
	}
}

/* Read what the device sent; blocking, or not, and again when a signal interrupts it. Returns what recv returned. */
static ssize_t receive(Connection *connection, int flags)
{
	ssize_t n;
	if (connection->capacity - connection->length < 4096) {
		char *in = realloc(connection->in, connection->capacity * 2 + 4096);
		if (!in)
			return -1;
		connection->in = in;
		connection->capacity = connection->capacity * 2 + 4096;
	}
	do
		n = recv(connection->fd, connection->in + connection->length, connection->capacity - connection->length - 1, flags);
	while (n < 0 && errno == EINTR);
	if (n > 0)
		connection->length += (size_t)n;
	return n;
}

/* Handle each whole line received, until the connection is closed. */
static void handleLines(uint32_t handle)
{
	Connection *connection = &s_connections[handle];
	char *end;
	while (connection->fd >= 0 && (end = memchr(connection->in, '\n', connection->length))) {
		size_t length = (size_t)(end - connection->in);
		char *line = strndup(connection->in, length);
		memmove(connection->in, end + 1, connection->length - length - 1);
		connection->length -= length + 1;
		if (line)
			handleLine(handle, line);
		free(line);
	}
}

static int sendAll(int fd, const char *data, size_t length)
{
	while (length) {
		ssize_t n = send(fd, data, length, MSG_NOSIGNAL);
		if (n <= 0)
			return 0;
		data += n;
		length -= (size_t)n;
	}
	return 1;
}

/* Write to the client's copy of an item, and send the write to the device. */
static int32_t writeItem(Node *node, uint32_t offset, const void *data, uint32_t size, uint32_t flags, const char *entryPoint)
{
	Connection *connection = &s_connections[node->connection];
	char *line = malloc(2 * (size_t)size + 64), *p;
	uint32_t i;
	int sent;
	if (!line)
		return fail(LIVECLIENT_ERROR_OUT_OF_MEMORY, entryPoint, "no memory for a write of %u bytes", size);
	memcpy(node->data + offset, data, size);
	p = line + sprintf(line, "write %u %u %u ", node->id, offset, flags & LIVECLIENT_SEND_FLAG_DIRTY);
	for (i = 0; i < size; i++)
		p += sprintf(p, "%02x", ((const uint8_t *)data)[i]);
	*p++ = '\n';
	sent = sendAll(connection->fd, line, (size_t)(p - line));
	free(line);
	if (!sent)
		return fail(LIVECLIENT_ERROR_NOT_CONNECTED, entryPoint, "could not send to %s:%u: %s", connection->info.hostName,
			connection->info.port, strerror(errno));
	return LIVECLIENT_OK;
}

static int32_t getRange(uint32_t item, uint32_t offset, uint32_t size, void *buffer, const char *entryPoint, Node **node)
{
	CHECK(getNode(item, ITEM_NODE, entryPoint, node));
	if ((uint64_t)offset + size > (*node)->size || (size && !buffer))
		return fail(LIVECLIENT_ERROR_INVALID_ARGUMENT, entryPoint, "%u bytes at offset %u are not within item \"%s\" of %u bytes",
			size, offset, (*node)->name, (*node)->size);
	return LIVECLIENT_OK;
}

/* The bytes of elements first to first + count - 1 of a field of a typed item. */
static int32_t getFieldRange(uint32_t item, uint32_t field, uint32_t first, uint32_t count, const char *entryPoint,
	Node **node, uint32_t *offset, uint32_t *size)
{
	Type *type = NULL;
	Field *f = NULL;
	uint32_t i;
	CHECK(getNode(item, ITEM_NODE, entryPoint, node));
	CHECK(getField(field, entryPoint, &f));
	type = &s_types[(*node)->type];
	for (i = 0; i < type->fieldCount && type->fields[i] != field; i++)
		;
	if (!(*node)->type || i == type->fieldCount)
		return fail(LIVECLIENT_ERROR_INVALID_ARGUMENT, entryPoint, "item \"%s\" has no field %u", (*node)->name, field);
	if ((uint64_t)first + count > f->count)
		return fail(LIVECLIENT_ERROR_INVALID_ARGUMENT, entryPoint, "elements %u to %u are not within field \"%s\" of %u",
			first, first + count - 1, f->name, f->count);
	*offset = f->offset + first * s_livePrimitives[f->primitive].size;
	*size = count * s_livePrimitives[f->primitive].size;
	return LIVECLIENT_OK;
}

static int32_t getTypedItem(uint32_t item, const char *entryPoint, Node **node)
{
	CHECK(getNode(item, ITEM_NODE, entryPoint, node));
	if (!(*node)->type)
		return fail(LIVECLIENT_ERROR_INVALID_ARGUMENT, entryPoint, "item \"%s\" has no type", (*node)->name);
	return LIVECLIENT_OK;
}

int32_t liveClientInitialize(void)
{
	if (s_initialized)
		return fail(LIVECLIENT_ERROR_ALREADY_INITIALIZED, __func__, "the live client is initialized already");
	s_initialized = 1;
	return LIVECLIENT_OK;
}

int32_t liveClientSetErrorCallback(LiveClientErrorCallback callback, void *userData)
{
	s_errorCallback = callback;
	s_errorUserData = userData;
	return LIVECLIENT_OK;
}

int32_t liveClientConnect(LiveClientConnectionConfig *config, uint32_t *handle)
{
	struct addrinfo hints = { 0 }, *addresses, *a;
	struct timeval timeout = { 10, 0 };
	Connection *connection = NULL;
	char port[16];
	int fd = -1, error;
	size_t length;
	char *hello;

	if (!s_initialized)
		return fail(LIVECLIENT_ERROR_UNINITIALIZED, __func__, "liveClientInitialize was not called");
	if (!config || !config->hostName || !handle)
		return fail(LIVECLIENT_ERROR_INVALID_ARGUMENT, __func__, "no configuration, host name or handle");
	if (s_connectionCount + 1 >= MAX_CONNECTIONS)
		return fail(LIVECLIENT_ERROR_INSUFFICIENT_CAPACITY, __func__, "no more than %d connections", MAX_CONNECTIONS - 1);

	snprintf(port, sizeof port, "%u", config->port);
	hints.ai_socktype = SOCK_STREAM;
	if ((error = getaddrinfo(config->hostName, port, &hints, &addresses)))
		return fail(LIVECLIENT_ERROR_COULD_NOT_CONNECT, __func__, "could not resolve %s: %s", config->hostName, gai_strerror(error));
	for (a = addresses; a && fd < 0; a = a->ai_next) {
		fd = socket(a->ai_family, a->ai_socktype, a->ai_protocol);
		if (fd >= 0 && connect(fd, a->ai_addr, a->ai_addrlen) < 0) {
			error = errno;
			close(fd);
			fd = -1;
		}
	}
	freeaddrinfo(addresses);
	if (fd < 0)
		return fail(LIVECLIENT_ERROR_COULD_NOT_CONNECT, __func__, "could not connect to %s:%u: %s", config->hostName, config->port,
			strerror(error));

	*handle = ++s_connectionCount;
	connection = &s_connections[*handle];
	connection->fd = fd;
	connection->callback = config->disconnectCallback;
	connection->firstNode = s_nodeCount;
	snprintf(connection->info.hostName, sizeof connection->info.hostName, "%s", config->hostName);
	connection->info.port = config->port;
	if (!addNode(*handle, 0, 0, "", 1, 0, 0)) {
		closeConnection(*handle);
		return fail(LIVECLIENT_ERROR_INSUFFICIENT_CAPACITY, __func__, "no more than %d nodes", MAX_NODES - 1);
	}

	/* Say who we are, then take the device's types, tree and data. */
	length = strlen(config->description ? config->description : "") + 8;
	hello = malloc(length);
	if (hello)
		snprintf(hello, length, "hello %s\n", config->description ? config->description : "");
	setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &timeout, sizeof timeout);
	if (!hello || !sendAll(fd, hello, strlen(hello)))
		connection->ready = -1;
	free(hello);
	while (!connection->ready && receive(connection, 0) > 0)
		handleLines(*handle);
	if (connection->ready != 1) {
		connection->notified = 1;
		closeConnection(*handle);
		return fail(LIVECLIENT_ERROR_COULD_NOT_CONNECT, __func__, "%s:%u did not send its tree", config->hostName, config->port);
	}
	return LIVECLIENT_OK;
}

int32_t liveClientDisconnect(uint32_t handle)
{
	if (handle == 0 || handle > s_connectionCount)
		return fail(LIVECLIENT_ERROR_INVALID_ARGUMENT, __func__, "%u is not a connection handle", handle);
	closeConnection(handle);
	return LIVECLIENT_OK;
}

int32_t liveClientUpdate(uint32_t handle)
{
	Connection *connection = NULL;
	ssize_t n;
	CHECK(getConnection(handle, __func__, &connection));
	while ((n = receive(connection, MSG_DONTWAIT)) > 0)
		handleLines(handle);
	if (connection->fd >= 0 && (n == 0 || (errno != EAGAIN && errno != EWOULDBLOCK)))
		closeConnection(handle);
	return LIVECLIENT_OK;
}

int32_t liveClientGetConnectionInfo(uint32_t handle, LiveConnectionInfo *info)
{
	Connection *connection = NULL;
	CHECK(getConnection(handle, __func__, &connection));
	*info = connection->info;
	return LIVECLIENT_OK;
}

int32_t liveClientGetRootGroup(uint32_t handle, uint32_t *group)
{
	Connection *connection = NULL;
	CHECK(getConnection(handle, __func__, &connection));
	*group = connection->firstNode;
	return LIVECLIENT_OK;
}

int32_t liveClientGetNodeName(uint32_t handle, char *buffer, uint32_t bufferLength, uint32_t *length)
{
	Node *node = NULL;
	CHECK(getNode(handle, ANY_NODE, __func__, &node));
	copyName(node->name, buffer, bufferLength, length);
	return LIVECLIENT_OK;
}

int32_t liveClientEnumerate(uint32_t group, LiveClientEnumerateCallback callback)
{
	Node *node = NULL;
	uint32_t h;
	CHECK(getNode(group, GROUP_NODE, __func__, &node));
	for (h = group + 1; h < s_nodeCount && alive(node); h++) {
		Node *child = s_nodes[h];
		LiveClientEnumerateArgs args = { h, child->group ? 0 : child->size };
		if (child->parent == group && !child->deleted && !callback(&args))
			break;
	}
	return LIVECLIENT_OK;
}

int32_t liveClientWatchGroup(uint32_t group, uint32_t flags, LiveClientWatchGroupCallback callback)
{
	Node *node = NULL;
	CHECK(getNode(group, GROUP_NODE, __func__, &node));
	if (flags != LIVECLIENT_WATCHGROUP_FLAG_CHILDREN)
		return fail(LIVECLIENT_ERROR_INVALID_ARGUMENT, __func__, "%#x is not a group watch flag", flags);
	node->groupWatch = callback;
	return LIVECLIENT_OK;
}

int32_t liveClientUnwatchGroup(uint32_t group, uint32_t flags)
{
	return liveClientWatchGroup(group, flags, NULL);
}

int32_t liveClientSendData(uint32_t item, uint32_t offset, void *data, uint32_t size, uint32_t flags)
{
	Node *node = NULL;
	CHECK(getRange(item, offset, size, data, __func__, &node));
	return writeItem(node, offset, data, size, flags, __func__);
}

int32_t liveClientReceiveData(uint32_t item, uint32_t offset, void *buffer, uint32_t size)
{
	Node *node = NULL;
	CHECK(getRange(item, offset, size, buffer, __func__, &node));
	memcpy(buffer, node->data + offset, size);
	return LIVECLIENT_OK;
}

int32_t liveClientWatchItem(uint32_t item, uint32_t flags, LiveClientWatchItemCallback callback)
{
	Node *node = NULL;
	CHECK(getNode(item, ITEM_NODE, __func__, &node));
	if (flags == LIVECLIENT_WATCHITEM_FLAG_DATA)
		node->dataWatch = callback;
	else if (flags == LIVECLIENT_WATCHITEM_FLAG_COPYBUFFER)
		node->copyWatch = callback;
	else
		return fail(LIVECLIENT_ERROR_INVALID_ARGUMENT, __func__, "%#x is not an item watch flag", flags);
	return LIVECLIENT_OK;
}

int32_t liveClientUnwatchItem(uint32_t item, uint32_t flags)
{
	return liveClientWatchItem(item, flags, NULL);
}

int32_t liveClientTypedInitialize(void)
{
	if (s_typedInitialized)
		return fail(LIVECLIENT_ERROR_ALREADY_INITIALIZED, __func__, "the typed live client is initialized already");
	s_typedInitialized = 1;
	return LIVECLIENT_OK;
}

int32_t liveClientGetItemType(uint32_t item, uint32_t *type)
{
	Node *node = NULL;
	if (!s_typedInitialized)
		return fail(LIVECLIENT_ERROR_UNINITIALIZED, __func__, "liveClientTypedInitialize was not called");
	CHECK(getNode(item, ITEM_NODE, __func__, &node));
	*type = node->type;
	return LIVECLIENT_OK;
}

int32_t liveClientGetTypeNameLength(uint32_t handle, uint32_t *length)
{
	return liveClientGetTypeName(handle, NULL, 0, length);
}

int32_t liveClientGetTypeName(uint32_t handle, char *buffer, uint32_t bufferLength, uint32_t *length)
{
	Type *type = NULL;
	CHECK(getType(handle, __func__, &type));
	copyName(handle <= 12 ? s_livePrimitives[handle].name : type->name, buffer, bufferLength, length);
	return LIVECLIENT_OK;
}

int32_t liveClientGetTypeSize(uint32_t handle, uint32_t *size)
{
	Type *type = NULL;
	CHECK(getType(handle, __func__, &type));
	*size = handle <= 12 ? s_livePrimitives[handle].size : type->size;
	return LIVECLIENT_OK;
}

int32_t liveClientGetTypeFieldCount(uint32_t handle, uint32_t *count)
{
	Type *type = NULL;
	CHECK(getType(handle, __func__, &type));
	*count = type->fieldCount;
	return LIVECLIENT_OK;
}

int32_t liveClientGetTypeField(uint32_t handle, uint32_t index, uint32_t *field)
{
	Type *type = NULL;
	CHECK(getType(handle, __func__, &type));
	if (index >= type->fieldCount)
		return fail(LIVECLIENT_ERROR_INVALID_ARGUMENT, __func__, "type \"%s\" has %u fields, not %u", type->name, type->fieldCount,
			index + 1);
	*field = type->fields[index];
	return LIVECLIENT_OK;
}

int32_t liveClientGetFieldNameLength(uint32_t handle, uint32_t *length)
{
	return liveClientGetFieldName(handle, NULL, 0, length);
}

int32_t liveClientGetFieldName(uint32_t handle, char *buffer, uint32_t bufferLength, uint32_t *length)
{
	Field *field = NULL;
	CHECK(getField(handle, __func__, &field));
	copyName(field->name, buffer, bufferLength, length);
	return LIVECLIENT_OK;
}

int32_t liveClientGetFieldPrimitive(uint32_t handle, uint32_t *primitive)
{
	Field *field = NULL;
	CHECK(getField(handle, __func__, &field));
	*primitive = field->primitive;
	return LIVECLIENT_OK;
}

int32_t liveClientGetFieldArrayCount(uint32_t handle, uint32_t *count)
{
	Field *field = NULL;
	CHECK(getField(handle, __func__, &field));
	*count = field->count;
	return LIVECLIENT_OK;
}

int32_t liveClientReceiveTypedItem(uint32_t item, void *buffer)
{
	Node *node = NULL;
	CHECK(getTypedItem(item, __func__, &node));
	memcpy(buffer, node->data, node->size);
	return LIVECLIENT_OK;
}

int32_t liveClientSendTypedItem(uint32_t item, void *data, uint32_t flags)
{
	Node *node = NULL;
	CHECK(getTypedItem(item, __func__, &node));
	return writeItem(node, 0, data, node->size, flags, __func__);
}

int32_t liveClientReceiveTypedItemField(uint32_t item, uint32_t field, void *buffer)
{
	return liveClientReceiveTypedItemArrayField(item, field, 0, 1, buffer);
}

int32_t liveClientSendTypedItemField(uint32_t item, uint32_t field, void *data, uint32_t flags)
{
	return liveClientSendTypedItemArrayField(item, field, 0, 1, data, flags);
}

int32_t liveClientReceiveTypedItemArrayField(uint32_t item, uint32_t field, uint32_t first, uint32_t count, void *buffer)
{
	Node *node = NULL;
	uint32_t offset, size;
	CHECK(getFieldRange(item, field, first, count, __func__, &node, &offset, &size));
	memcpy(buffer, node->data + offset, size);
	return LIVECLIENT_OK;
}

int32_t liveClientSendTypedItemArrayField(uint32_t item, uint32_t field, uint32_t first, uint32_t count, void *data, uint32_t flags)
{
	Node *node = NULL;
	uint32_t offset, size;
	CHECK(getFieldRange(item, field, first, count, __func__, &node, &offset, &size));
	return writeItem(node, offset, data, size, flags, __func__);
}

int32_t liveClientWatchTypedItem(uint32_t item, LiveClientWatchTypedItemCallback callback)
{
	Node *node = NULL;
	CHECK(getTypedItem(item, __func__, &node));
	node->typedWatch = callback;
	return LIVECLIENT_OK;
}

int32_t liveClientUnwatchTypedItem(uint32_t item)
{
	return liveClientWatchTypedItem(item, NULL);
}

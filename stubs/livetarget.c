/*
 * Stand-in for the program running on the devkit: it holds a tree of groups and items with their
 * data and serves it to stubs/liveclient (the stand-in for the native live client library) over
 * their own line-based protocol, described in liveclient.c.
 *
 * livetarget PORT TREEFILE listens on 127.0.0.1:PORT (0: any free port), prints "listening PORT",
 * loads TREEFILE, then reads the same lines from standard input:
 *   type NAME FIELD:PRIM[COUNT] ...   group PATH   item PATH TYPE   item PATH SIZE
 *   set PATH HEX   destroy PATH   quit   # a comment
 */
#define _GNU_SOURCE
#include "liveclient.h"

#include <arpa/inet.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define MAX_NODES 4096
#define MAX_TYPES 256
#define MAX_CLIENTS 64

typedef struct Node {
	int alive, group;
	uint32_t parent, size;
	char name[256], type[256];
	uint8_t *data;
} Node;

typedef struct Type {
	char name[256], *line;
	uint32_t size;
} Type;

typedef struct Client {
	int fd, ready;
	char *in;
	size_t length, capacity;
} Client;

static Node s_nodes[MAX_NODES];
static uint32_t s_nodeCount = 1;
static Type s_types[MAX_TYPES];
static uint32_t s_typeCount;
static Client s_clients[MAX_CLIENTS];

static void sendTo(int client, const char *line)
{
	size_t length = strlen(line);
	const char *p = line;
	while (s_clients[client].fd >= 0 && length) {
		ssize_t n = send(s_clients[client].fd, p, length, MSG_NOSIGNAL);
		if (n <= 0) {
			printf("client %d disconnected\n", client);
			close(s_clients[client].fd);
			s_clients[client].fd = -1;
		} else {
			p += n;
			length -= (size_t)n;
		}
	}
}

static void broadcast(const char *line)
{
	int c;
	for (c = 0; c < MAX_CLIENTS; c++)
		if (s_clients[c].ready)
			sendTo(c, line);
}

/* The line that tells a client of node id: its creation, or its data. */
static char *describe(uint32_t id, int data, uint32_t offset, uint32_t size, int dirty)
{
	Node *node = &s_nodes[id];
	char *line = malloc(2 * (size_t)size + 1024), *p;
	uint32_t i;
	if (!line)
		exit(1);
	if (data) {
		p = line + sprintf(line, "set %u %u %d ", id, offset, dirty);
		for (i = 0; i < size; i++)
			p += sprintf(p, "%02x", node->data[offset + i]);
		strcpy(p, "\n");
	} else if (node->group) {
		sprintf(line, "group %u %u %s\n", id, node->parent, node->name);
	} else {
		sprintf(line, "item %u %u %s %s %u\n", id, node->parent, node->name, node->type, node->size);
	}
	return line;
}

static void tell(int client, uint32_t id, int data, uint32_t offset, uint32_t size, int dirty)
{
	char *line = describe(id, data, offset, size, dirty);
	if (client < 0)
		broadcast(line);
	else
		sendTo(client, line);
	free(line);
}

/* The live node at path, or 0 (the root) for "" and "/"; -1 when there is none. */
static long find(const char *path)
{
	uint32_t current = 0, id;
	char name[256];
	int n;
	while (*path == '/')
		path++;
	while (*path) {
		if (sscanf(path, "%255[^/]%n", name, &n) != 1)
			return -1;
		for (id = 1; id < s_nodeCount && !(s_nodes[id].alive && s_nodes[id].parent == current && !strcmp(s_nodes[id].name, name)); id++)
			;
		if (id == s_nodeCount)
			return -1;
		current = id;
		for (path += n; *path == '/'; path++)
			;
	}
	return current;
}

static void destroy(uint32_t id)
{
	uint32_t child;
	char line[64];
	for (child = 1; child < s_nodeCount; child++)
		if (s_nodes[child].alive && s_nodes[child].parent == id)
			destroy(child);
	s_nodes[id].alive = 0;
	sprintf(line, "destroy %u\n", id);
	broadcast(line);
}

static uint32_t primitiveSize(const char *name)
{
	uint32_t t;
	for (t = 1; t <= 12; t++)
		if (!strcmp(s_livePrimitives[t].name, name))
			return s_livePrimitives[t].size;
	return 0;
}

static uint32_t typeSize(const char *name)
{
	uint32_t t, size = primitiveSize(name);
	for (t = 0; !size && t < s_typeCount; t++)
		if (!strcmp(s_types[t].name, name))
			size = s_types[t].size;
	return size;
}

static void declareType(char *line)
{
	Type *type = &s_types[s_typeCount];
	char copy[4096], *save, *token, *primitive, *count;
	uint32_t size;
	snprintf(copy, sizeof copy, "%s", line);
	if (s_typeCount == MAX_TYPES || !strtok_r(copy, " \t", &save) || !(token = strtok_r(NULL, " \t", &save)) || typeSize(token)) {
		fprintf(stderr, "cannot declare: %s\n", line);
		return;
	}
	snprintf(type->name, sizeof type->name, "%s", token);
	type->size = 0;
	while ((token = strtok_r(NULL, " \t", &save))) {
		primitive = strchr(token, ':');
		count = primitive ? strchr(primitive, '[') : NULL;
		if (count)
			*count++ = 0;
		if (!primitive || !(size = primitiveSize(primitive + 1)) || (count && atoi(count) < 1)) {
			fprintf(stderr, "bad field %s in: %s\n", token, line);
			return;
		}
		type->size += size * (count ? (uint32_t)atoi(count) : 1);
	}
	type->line = strdup(line);
	s_typeCount++;
	broadcast(type->line);
	broadcast("\n");
}

static void create(const char *path, const char *type)
{
	const char *slash = strrchr(path, '/');
	char parentPath[4096];
	long parent;
	Node *node;
	snprintf(parentPath, sizeof parentPath, "%.*s", slash ? (int)(slash - path) : 0, path);
	parent = find(parentPath);
	if (!slash || !slash[1] || parent < 0 || !s_nodes[parent].group || find(path) >= 0 || s_nodeCount == MAX_NODES) {
		fprintf(stderr, "cannot create %s\n", path);
		return;
	}
	node = &s_nodes[s_nodeCount];
	node->alive = 1;
	node->parent = (uint32_t)parent;
	snprintf(node->name, sizeof node->name, "%s", slash + 1);
	if (!type) {
		node->group = 1;
	} else {
		node->size = typeSize(type);
		snprintf(node->type, sizeof node->type, "%s", node->size ? type : "-");
		if (!node->size && (node->size = (uint32_t)atoi(type)) == 0) {
			fprintf(stderr, "no such type or size: %s\n", type);
			node->alive = 0;
			return;
		}
		node->data = calloc(node->size, 1);
	}
	tell(-1, s_nodeCount++, 0, 0, 0, 0);
}

static void set(const char *path, const char *hex)
{
	long id = find(path);
	uint32_t i;
	unsigned value;
	if (id <= 0 || s_nodes[id].group) {
		fprintf(stderr, "no item %s\n", path);
		return;
	}
	for (i = 0; i < s_nodes[id].size && sscanf(hex + 2 * i, "%2x", &value) == 1; i++)
		s_nodes[id].data[i] = (uint8_t)value;
	tell(-1, (uint32_t)id, 1, 0, i, 1);
}

static void quit(void)
{
	int c;
	for (c = 0; c < MAX_CLIENTS; c++)
		if (s_clients[c].fd >= 0)
			close(s_clients[c].fd);
	exit(0);
}

/* One line of the tree file or of standard input. */
static void command(char *line)
{
	char word[16], path[4096], argument[8192];
	int n;
	long id;
	line[strcspn(line, "#\r\n")] = 0;
	n = sscanf(line, "%15s %4095s %8191s", word, path, argument);
	if (n < 1)
		return;
	if (!strcmp(word, "type"))
		declareType(line);
	else if (!strcmp(word, "group") && n == 2)
		create(path, NULL);
	else if (!strcmp(word, "item") && n == 3)
		create(path, argument);
	else if (!strcmp(word, "set") && n == 3)
		set(path, argument);
	else if (!strcmp(word, "destroy") && n == 2 && (id = find(path)) > 0)
		destroy((uint32_t)id);
	else if (!strcmp(word, "quit"))
		quit();
	else
		fprintf(stderr, "cannot do: %s\n", line);
}

/* A line from a client: its hello, then its writes. */
static void request(int client, char *line)
{
	uint32_t id, offset, i;
	unsigned value, dirty;
	int hex;
	uint32_t t;
	if (!s_clients[client].ready && !strncmp(line, "hello", 5)) {
		printf("client %d connected: %s\n", client, line[5] ? line + 6 : "");
		for (t = 0; t < s_typeCount; t++) {
			sendTo(client, s_types[t].line);
			sendTo(client, "\n");
		}
		for (id = 1; id < s_nodeCount; id++) {
			if (s_nodes[id].alive)
				tell(client, id, 0, 0, 0, 0);
			if (s_nodes[id].alive && !s_nodes[id].group)
				tell(client, id, 1, 0, s_nodes[id].size, 0);
		}
		sendTo(client, "ready\n");
		s_clients[client].ready = 1;
	} else if (sscanf(line, "write %u %u %u %n", &id, &offset, &dirty, &hex) == 3 && id > 0 && id < s_nodeCount &&
		s_nodes[id].alive && !s_nodes[id].group && offset <= s_nodes[id].size) {
		for (i = offset; i < s_nodes[id].size && sscanf(line + hex + 2 * (i - offset), "%2x", &value) == 1; i++)
			s_nodes[id].data[i] = (uint8_t)value;
		tell(-1, id, 1, offset, i - offset, dirty != 0);
	}
}

static Client s_input;

/* Read from a client, or standard input (client -1), and handle each whole line. */
static void readLines(int client)
{
	Client *c = client < 0 ? &s_input : &s_clients[client];
	char *end;
	ssize_t n;
	if (c->capacity - c->length < 4096) {
		c->capacity = c->capacity * 2 + 4096;
		if (!(c->in = realloc(c->in, c->capacity)))
			exit(1);
	}
	n = read(c->fd, c->in + c->length, c->capacity - c->length - 1);
	if (n <= 0 && client < 0)
		quit();
	if (n <= 0) {
		printf("client %d disconnected\n", client);
		close(c->fd);
		c->fd = -1;
		c->ready = 0;
		c->length = 0;
		return;
	}
	c->length += (size_t)n;
	while (c->fd >= 0 && (end = memchr(c->in, '\n', c->length))) {
		*end = 0;
		if (client < 0)
			command(c->in);
		else
			request(client, c->in);
		c->length -= (size_t)(end + 1 - c->in);
		memmove(c->in, end + 1, c->length);
	}
}

int main(int argc, char **argv)
{
	struct sockaddr_in address = { 0 };
	socklen_t length = sizeof address;
	struct pollfd fds[MAX_CLIENTS + 2];
	char line[16384];
	FILE *tree;
	int listener, c, one = 1;

	if (argc != 3) {
		fprintf(stderr, "usage: livetarget PORT TREEFILE\n");
		return 2;
	}
	setvbuf(stdout, NULL, _IOLBF, 0);
	for (c = 0; c < MAX_CLIENTS; c++)
		s_clients[c].fd = -1;
	s_nodes[0].alive = s_nodes[0].group = 1;

	address.sin_family = AF_INET;
	address.sin_port = htons((uint16_t)atoi(argv[1]));
	address.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
	listener = socket(AF_INET, SOCK_STREAM, 0);
	setsockopt(listener, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
	if (listener < 0 || bind(listener, (struct sockaddr *)&address, sizeof address) < 0 || listen(listener, 16) < 0 ||
		getsockname(listener, (struct sockaddr *)&address, &length) < 0) {
		perror("livetarget");
		return 1;
	}
	printf("listening %u\n", ntohs(address.sin_port));

	if (!(tree = fopen(argv[2], "r"))) {
		perror(argv[2]);
		return 1;
	}
	while (fgets(line, sizeof line, tree))
		command(line);
	fclose(tree);

	for (;;) {
		fds[0].fd = 0;
		fds[1].fd = listener;
		for (c = 0; c < MAX_CLIENTS; c++)
			fds[c + 2].fd = s_clients[c].fd;
		for (c = 0; c < MAX_CLIENTS + 2; c++)
			fds[c].events = POLLIN;
		if (poll(fds, MAX_CLIENTS + 2, -1) < 0)
			continue;
		if (fds[0].revents)
			readLines(-1);
		if (fds[1].revents) {
			int fd = accept(listener, NULL, NULL);
			for (c = 0; c < MAX_CLIENTS && s_clients[c].fd >= 0; c++)
				;
			if (c < MAX_CLIENTS) {
				s_clients[c].fd = fd;
				s_clients[c].ready = 0;
				s_clients[c].length = 0;
			}
			else if (fd >= 0)
				close(fd);
		}
		for (c = 0; c < MAX_CLIENTS; c++)
			if (fds[c + 2].fd >= 0 && fds[c + 2].revents && s_clients[c].fd == fds[c + 2].fd)
				readLines(c);
	}
}

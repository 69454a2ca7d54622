/*
 * STAND-IN for the vendor's USB bridge driver library (SiUSBXp.dll / SiUSBXp3.dll) and for the
 * radio dongle behind it; no vendor code. Built as one shared library (see build.sh) that Mono
 * loads for both names. It exports the SI_* calls the App makes. Behind them each dongle speaks
 * the frame format SensorSession reads and writes: 0xBF, link, length high (2 bits), length low,
 * payload, link ^ 0xFF; text control lines travel on link 255 (the host may also send bare text).
 * The dongle answers "#BT?" with "BT?", a pairing request "#DETAIL<addr>?" with the same line
 * (asking for the PIN), "#DETAIL<addr><pin>" with "#CONNECT <link> RFCOMM 1 <addr>" and then
 * streams the recording on that link; "#DEVICECOUNT<n>" with "#DEVICECOUNT <count>" and one
 * "#DEVICECOUNT <addr> <i>" line per sensor in reach, "#ADDR<addr>" with "#ADDR <addr> NAME <name>",
 * "#DD <link>" ends that link's stream.
 * Setting (environment, read at the first call):
 *   SIUSBXP_DONGLES    serial numbers of the attached dongles, separated by ',' (device index = position)
 *   SIUSBXP_SENSORS    sensors in reach, separated by ';', each "serial|address|name[|pin]"
 *                      (serial = the dongle that reaches it; no pin = any pin is taken)
 *   SIUSBXP_RECORDING  a SEM recording file streamed on a sensor's link once it is paired
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define SI_SUCCESS 0x00
#define SI_INVALID_HANDLE 0x01
#define SI_DEVICE_NOT_FOUND 0xFF
#define MAX_ITEMS 16
#define CHUNK 256

typedef struct { char serial[64], addr[64], name[128], pin[16]; } sensor_t;
typedef struct { int sensor, active; size_t pos; } link_t;
typedef struct {
	int dongle;
	unsigned char *out; size_t out_len, out_cap;
	char line[512]; size_t line_len;
	link_t links[8]; int nlinks;
	struct timespec last_chunk;
} handle_t;

static char dongles[MAX_ITEMS][64];
static int ndongles;
static sensor_t sensors[MAX_ITEMS];
static int nsensors;
static unsigned char *recording;
static size_t recording_len;
static uint32_t read_timeout = 1000, write_timeout = 1000;
static pthread_once_t once = PTHREAD_ONCE_INIT;

static void load_setting(void)
{
	char buf[4096], *save, *item;
	const char *v = getenv("SIUSBXP_DONGLES");
	snprintf(buf, sizeof buf, "%s", v ? v : "");
	for (item = strtok_r(buf, ",", &save); item && ndongles < MAX_ITEMS; item = strtok_r(NULL, ",", &save))
		snprintf(dongles[ndongles++], 64, "%s", item);
	v = getenv("SIUSBXP_SENSORS");
	snprintf(buf, sizeof buf, "%s", v ? v : "");
	for (item = strtok_r(buf, ";", &save); item && nsensors < MAX_ITEMS; item = strtok_r(NULL, ";", &save)) {
		sensor_t *s = &sensors[nsensors++];
		char *f[4] = { s->serial, s->addr, s->name, s->pin }, *fsave, *field = strtok_r(item, "|", &fsave);
		size_t size[4] = { 64, 64, 128, 16 };
		for (int i = 0; i < 4 && field; i++, field = strtok_r(NULL, "|", &fsave))
			snprintf(f[i], size[i], "%s", field);
	}
	v = getenv("SIUSBXP_RECORDING");
	FILE *file = v ? fopen(v, "rb") : NULL;
	if (file) {
		fseek(file, 0, SEEK_END);
		recording_len = (size_t)ftell(file);
		fseek(file, 0, SEEK_SET);
		recording = malloc(recording_len ? recording_len : 1);
		recording_len = fread(recording, 1, recording_len, file);
		fclose(file);
	}
}

static void setting(void) { pthread_once(&once, load_setting); }

/* Queues one frame for the host to read. */
static void send_frame(handle_t *h, int link, const void *payload, size_t len)
{
	if (h->out_len + len + 5 > h->out_cap) {
		h->out_cap = (h->out_len + len + 5) * 2;
		h->out = realloc(h->out, h->out_cap);
	}
	unsigned char *p = h->out + h->out_len;
	p[0] = 0xBF; p[1] = (unsigned char)link; p[2] = (unsigned char)(len >> 8); p[3] = (unsigned char)len;
	memcpy(p + 4, payload, len);
	p[4 + len] = (unsigned char)(link ^ 0xFF);
	h->out_len += len + 5;
}

static void send_line(handle_t *h, const char *text)
{
	char buf[300];
	int n = snprintf(buf, sizeof buf, "%s\r\n", text);
	send_frame(h, 255, buf, (size_t)n);
}

/* The sensor with this address that this dongle reaches, or -1. */
static int find_sensor(handle_t *h, const char *addr, size_t len)
{
	for (int i = 0; i < nsensors; i++)
		if (!strcmp(sensors[i].serial, dongles[h->dongle]) && strlen(sensors[i].addr) == len && !strncasecmp(sensors[i].addr, addr, len))
			return i;
	return -1;
}

static int linked(handle_t *h, int sensor)
{
	for (int i = 0; i < h->nlinks; i++)
		if (h->links[i].active && h->links[i].sensor == sensor) return 1;
	return 0;
}

static void control_line(handle_t *h, const char *text)
{
	char reply[300];
	if (!strcmp(text, "#BT?")) {
		send_line(h, "BT?");
	} else if (!strncmp(text, "#DETAIL", 7)) {
		const char *rest = text + 7;
		for (int i = 0; i < nsensors; i++) {
			size_t alen = strlen(sensors[i].addr);
			if (find_sensor(h, rest, alen) != i || linked(h, i)) continue;
			if (!strcmp(rest + alen, "?")) {
				send_line(h, text);
			} else if ((!sensors[i].pin[0] || !strcmp(rest + alen, sensors[i].pin)) && h->nlinks < 8) {
				link_t *l = &h->links[h->nlinks++];
				l->sensor = i; l->active = 1; l->pos = 0;
				snprintf(reply, sizeof reply, "#CONNECT %d RFCOMM 1 %s", h->nlinks, sensors[i].addr);
				send_line(h, reply);
			}
		}
	} else if (!strncmp(text, "#DEVICECOUNT", 12)) {
		int count = 0;
		for (int i = 0; i < nsensors; i++) count += !strcmp(sensors[i].serial, dongles[h->dongle]);
		snprintf(reply, sizeof reply, "#DEVICECOUNT %d", count);
		send_line(h, reply);
		for (int i = 0, n = 0; i < nsensors; i++)
			if (!strcmp(sensors[i].serial, dongles[h->dongle])) {
				snprintf(reply, sizeof reply, "#DEVICECOUNT %s %d", sensors[i].addr, n++);
				send_line(h, reply);
			}
	} else if (!strncmp(text, "#ADDR", 5)) {
		int i = find_sensor(h, text + 5, strlen(text + 5));
		if (i >= 0) {
			snprintf(reply, sizeof reply, "#ADDR %s NAME %s", sensors[i].addr, sensors[i].name);
			send_line(h, reply);
		}
	} else if (!strncmp(text, "#DD ", 4)) {
		int link = atoi(text + 4);
		if (link >= 1 && link <= h->nlinks) h->links[link - 1].active = 0;
	}
}

/* Splits control text into CR/LF-ended lines. */
static void control_text(handle_t *h, const unsigned char *p, size_t len)
{
	for (size_t i = 0; i < len; i++) {
		if (p[i] == '\r' || p[i] == '\n') {
			h->line[h->line_len] = 0;
			if (h->line_len) control_line(h, h->line);
			h->line_len = 0;
		} else if (h->line_len < sizeof h->line - 1) {
			h->line[h->line_len++] = (char)p[i];
		}
	}
}

/* Streams the next piece of the recording on each active link, one piece per 5 ms. */
static void stream(handle_t *h)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	if (h->out_len || (now.tv_sec - h->last_chunk.tv_sec) * 1000000000L + (now.tv_nsec - h->last_chunk.tv_nsec) < 5000000L) return;
	h->last_chunk = now;
	for (int i = 0; i < h->nlinks; i++) {
		link_t *l = &h->links[i];
		if (!l->active || l->pos >= recording_len) continue;
		size_t n = recording_len - l->pos < CHUNK ? recording_len - l->pos : CHUNK;
		send_frame(h, i + 1, recording + l->pos, n);
		l->pos += n;
	}
}

int SI_GetNumDevices(uint32_t *count) { setting(); *count = (uint32_t)ndongles; return SI_SUCCESS; }

int SI_GetProductString(uint32_t index, char *product, uint32_t flags)
{
	setting();
	if (index >= (uint32_t)ndongles) return SI_DEVICE_NOT_FOUND;
	strcpy(product, flags == 0 ? dongles[index] : "Stand-in USB dongle");
	return SI_SUCCESS;
}

int SI_Open(uint32_t index, void **handle)
{
	setting();
	if (index >= (uint32_t)ndongles) return SI_DEVICE_NOT_FOUND;
	handle_t *h = calloc(1, sizeof *h);
	h->dongle = (int)index;
	*handle = h;
	return SI_SUCCESS;
}

int SI_Close(void *handle)
{
	handle_t *h = handle;
	if (!h) return SI_INVALID_HANDLE;
	free(h->out);
	free(h);
	return SI_SUCCESS;
}

int SI_ResetDevice(void *handle) { return handle ? SI_SUCCESS : SI_INVALID_HANDLE; }

int SI_Read(void *handle, unsigned char *buffer, uint32_t size, uint32_t *read, void *overlapped)
{
	handle_t *h = handle;
	if (!h) return SI_INVALID_HANDLE;
	size_t n = h->out_len < size ? h->out_len : size;
	memcpy(buffer, h->out, n);
	memmove(h->out, h->out + n, h->out_len - n);
	h->out_len -= n;
	*read = (uint32_t)n;
	return SI_SUCCESS;
}

/* Host bytes: frames to link 255 carry control text, frames to a sensor link are taken in and
 * dropped, anything outside a frame is bare control text. */
int SI_Write(void *handle, const unsigned char *buffer, uint32_t size, uint32_t *written, void *overlapped)
{
	handle_t *h = handle;
	if (!h) return SI_INVALID_HANDLE;
	size_t i = 0;
	while (i < size) {
		size_t len = i + 4 < size ? ((size_t)(buffer[i + 2] & 3) << 8) + buffer[i + 3] : 0;
		if (buffer[i] == 0xBF && i + 4 + len < size && buffer[i + 4 + len] == (buffer[i + 1] ^ 0xFF)) {
			if (buffer[i + 1] == 255) {
				control_text(h, buffer + i + 4, len);
				control_text(h, (const unsigned char *)"\n", 1);
			}
			i += len + 5;
		} else {
			control_text(h, buffer + i++, 1);
		}
	}
	*written = size;
	return SI_SUCCESS;
}

int SI_FlushBuffers(void *handle, unsigned char tx, unsigned char rx)
{
	handle_t *h = handle;
	if (!h) return SI_INVALID_HANDLE;
	if (rx) h->out_len = 0;
	return SI_SUCCESS;
}

int SI_SetTimeouts(uint32_t read, uint32_t write) { read_timeout = read; write_timeout = write; return SI_SUCCESS; }

int SI_GetTimeouts(uint32_t *read, uint32_t *write) { *read = read_timeout; *write = write_timeout; return SI_SUCCESS; }

int SI_CheckRXQueue(void *handle, uint32_t *queued, uint32_t *status)
{
	handle_t *h = handle;
	if (!h) return SI_INVALID_HANDLE;
	stream(h);
	*queued = (uint32_t)h->out_len;
	*status = h->out_len ? 0x02 : 0x00;
	return SI_SUCCESS;
}

int SI_SetBaudRate(void *handle, uint32_t rate) { return handle ? SI_SUCCESS : SI_INVALID_HANDLE; }

int SI_SetLineControl(void *handle, uint16_t control) { return handle ? SI_SUCCESS : SI_INVALID_HANDLE; }

int SI_SetFlowControl(void *handle, unsigned char cts, unsigned char rts, unsigned char dtr, unsigned char dsr, unsigned char dcd, int xonxoff)
{
	return handle ? SI_SUCCESS : SI_INVALID_HANDLE;
}

int SI_GetDeviceProductString(void *handle, unsigned char *buffer, unsigned char *length, int ascii)
{
	handle_t *h = handle;
	if (!h) return SI_INVALID_HANDLE;
	*length = (unsigned char)strlen(dongles[h->dongle]);
	memcpy(buffer, dongles[h->dongle], *length);
	return SI_SUCCESS;
}

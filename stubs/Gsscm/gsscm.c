/*
 * Stand-in for Gsscm.dll, the native helper that reaches the cameras for mCamView.
 * It serves mCamView's UDP protocol on 127.0.0.1 and answers from a camera file named by the
 * GSSCM_CAMERAS environment variable (see cameras.txt); no camera is really reached.
 * Each request is logged as one line on standard error.
 */
#include <arpa/inet.h>
#include <ifaddrs.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

enum { SYN_REQ = 1, PLAY_REQ = 3, PLAY_REP = 4, STOP_REQ = 9, MOTOR_MOVING_CONTROL_REQ = 32,
       GET_3GPP_REQ = 49, GET_3GPP_REP = 50, SET_3GPP_REQ = 51, SET_3GPP_REP = 52,
       GET_IP_ADDR_INFO = 0xC2, LOCAL_IP_IND = 0xC3, WAN_IP_IND = 0xC4,
       CLOSE_REQ = 240, CLOSE_CHANNEL_IND = 242, CLOSE_CHANNEL_CONF = 243 };
enum { VAR_WINDOW_NO = 1, VAR_IPC_ID = 2, VAR_IPC_PASSWD = 3, VAR_RESOLUTION_X = 4,
       VAR_RESOLUTION_Y = 5, VAR_BIT_RATE = 6, VAR_QUALITY = 7, VAR_PORT_NO = 8,
       VAR_RESPONSE_CODE = 9, VAR_FAILED_REASON = 10, VAR_ADMIN_ACCOUNT = 0x0E,
       VAR_ADMIN_PASSWD = 0x0F, VAR_MIC_ENABLE = 0x12, VAR_AUTO_SELECT = 0x13,
       VAR_MOVING_DIRECTION = 0x29, VAR_MOVING_SPEED = 0x2A, VAR_TGPP_DISABLE = 0x45,
       VAR_MOBILE_LAN_IP = 0xC4, VAR_MOBILE_WAN_IP = 0xC5, VAR_NAT_TYPE = 0xC6, VAR_END = 0xFE };
enum { REASON_PASSWORD = 1, REASON_FAILED = 3, REASON_NOT_FOUND = 10 };

#define MAX_CAMS 64
#define MAX_WINDOWS 256

struct camera {
    char id[16], password[32], admin[32], admin_password[32];
    int reachable, disabled, bandwidth, auto_select, res_x, res_y, fps, mic;
};

static struct camera cams[MAX_CAMS];
static int cam_count;
static char wan_ip[64] = "Unknown";
static int nat_type = 255;
static int streaming[MAX_WINDOWS]; /* camera index + 1 per window, 0 when idle */
static int sock = -1;
static struct sockaddr_in viewer;

/* A request's variables, as read from its TLVs. */
struct request {
    int window, speed, direction, disabled, bandwidth, auto_select, res_x, res_y, fps, mic;
    char id[64], password[64], admin[64], admin_password[64];
    unsigned char port[2];
};

static void load_cameras(void)
{
    const char *path = getenv("GSSCM_CAMERAS");
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[512];
    if (!f) {
        fprintf(stderr, "Gsscm: no camera file (GSSCM_CAMERAS=%s)\n", path ? path : "");
        return;
    }
    while (fgets(line, sizeof line, f)) {
        struct camera *c = &cams[cam_count];
        if (sscanf(line, "wan %63s", wan_ip) == 1 || sscanf(line, "nat %d", &nat_type) == 1)
            continue;
        if (cam_count < MAX_CAMS &&
            sscanf(line, "cam %15s %31s %31s %31s %d %d %d %d %d %d %d %d", c->id, c->password,
                   c->admin, c->admin_password, &c->reachable, &c->disabled, &c->bandwidth,
                   &c->auto_select, &c->res_x, &c->res_y, &c->fps, &c->mic) == 12)
            cam_count++;
    }
    fclose(f);
    fprintf(stderr, "Gsscm: %d cameras from %s\n", cam_count, path);
}

static struct camera *find_camera(const char *id)
{
    for (int i = 0; i < cam_count; i++)
        if (strcmp(cams[i].id, id) == 0)
            return &cams[i];
    return NULL;
}

/* Numbers in requests are high byte first; strings are zero-terminated. */
static void parse_request(const unsigned char *p, int n, struct request *r)
{
    int length = p[2] * 256 + p[3];
    int end = 4 + length < n ? 4 + length : n;
    memset(r, 0, sizeof *r);
    r->window = -1;
    for (int i = 6; i + 1 < end && p[i] != VAR_END; i += 2 + p[i + 1]) {
        const unsigned char *v = p + i + 2;
        int len = p[i + 1], number = 0;
        char *text = NULL;
        if (i + 2 + len > end)
            break;
        for (int k = 0; k < len && k < 4; k++)
            number = number * 256 + v[k];
        switch (p[i]) {
        case VAR_WINDOW_NO: r->window = v[0]; break;
        case VAR_IPC_ID: text = r->id; break;
        case VAR_IPC_PASSWD: text = r->password; break;
        case VAR_ADMIN_ACCOUNT: text = r->admin; break;
        case VAR_ADMIN_PASSWD: text = r->admin_password; break;
        case VAR_PORT_NO: if (len == 2) memcpy(r->port, v, 2); break;
        case VAR_MOVING_SPEED: r->speed = number; break;
        case VAR_MOVING_DIRECTION: r->direction = number; break;
        case VAR_TGPP_DISABLE: r->disabled = number; break;
        case VAR_BIT_RATE: r->bandwidth = number; break;
        case VAR_AUTO_SELECT: r->auto_select = number; break;
        case VAR_RESOLUTION_X: r->res_x = number; break;
        case VAR_RESOLUTION_Y: r->res_y = number; break;
        case VAR_QUALITY: r->fps = number; break;
        case VAR_MIC_ENABLE: r->mic = number; break;
        }
        if (text) {
            int k = 0;
            while (k < len && k < 63 && v[k])
                text[k] = (char)v[k], k++;
            text[k] = 0;
        }
    }
}

/* Reply builder: A0 0A | length (high first) | version 1 | OP | TLVs | VAR_END. */
struct reply { unsigned char data[1024]; int size; };

static void begin(struct reply *m, int op)
{
    m->data[0] = 0xA0; m->data[1] = 0x0A; m->data[4] = 1; m->data[5] = (unsigned char)op;
    m->size = 6;
}

static void put(struct reply *m, int type, const void *value, int len)
{
    m->data[m->size++] = (unsigned char)type;
    m->data[m->size++] = (unsigned char)len;
    memcpy(m->data + m->size, value, len);
    m->size += len;
}

static void put_byte(struct reply *m, int type, int value)
{
    unsigned char b = (unsigned char)value;
    put(m, type, &b, 1);
}

static void put_string(struct reply *m, int type, const char *s)
{
    put(m, type, s, (int)strlen(s) + 1);
}

static void send_reply(struct reply *m)
{
    int length = m->size - 4 + 1;
    m->data[m->size++] = VAR_END;
    m->data[2] = (unsigned char)(length >> 8);
    m->data[3] = (unsigned char)length;
    sendto(sock, m->data, m->size, 0, (struct sockaddr *)&viewer, sizeof viewer);
}

static void send_failure(int op, int window, const char *id, int reason)
{
    struct reply m;
    begin(&m, op);
    put_byte(&m, VAR_WINDOW_NO, window);
    if (id)
        put_string(&m, VAR_IPC_ID, id);
    put_byte(&m, VAR_RESPONSE_CODE, 1);
    put_byte(&m, VAR_FAILED_REASON, reason);
    send_reply(&m);
}

static void local_ip(char *out, size_t size)
{
    struct ifaddrs *list, *a;
    snprintf(out, size, "127.0.0.1");
    if (getifaddrs(&list) != 0)
        return;
    for (a = list; a; a = a->ifa_next) {
        struct sockaddr_in *in = (struct sockaddr_in *)a->ifa_addr;
        if (in && in->sin_family == AF_INET && ntohl(in->sin_addr.s_addr) >> 24 != 127) {
            inet_ntop(AF_INET, &in->sin_addr, out, (socklen_t)size);
            break;
        }
    }
    freeifaddrs(list);
}

static void play(struct request *r)
{
    struct camera *c = find_camera(r->id);
    struct reply m;
    fprintf(stderr, "Gsscm: PLAY_REQ window=%d camid=%s password=%s\n", r->window, r->id, r->password);
    if (r->window < 0 || r->window >= MAX_WINDOWS)
        return;
    if (!c) {
        send_failure(PLAY_REP, r->window, r->id, REASON_NOT_FOUND);
    } else if (strcmp(c->password, r->password) != 0) {
        send_failure(PLAY_REP, r->window, r->id, REASON_PASSWORD);
    } else if (!c->reachable) {
        begin(&m, CLOSE_CHANNEL_IND);
        put_byte(&m, VAR_WINDOW_NO, r->window);
        send_reply(&m);
    } else {
        streaming[r->window] = (int)(c - cams) + 1;
        begin(&m, PLAY_REP);
        put_byte(&m, VAR_WINDOW_NO, r->window);
        put_string(&m, VAR_IPC_ID, c->id);
        put_byte(&m, VAR_RESPONSE_CODE, 0);
        send_reply(&m);
        fprintf(stderr, "Gsscm: window %d streams %s\n", r->window, c->id);
    }
}

/* Resolutions go low byte first and the bit rate high byte first, as the viewer reads them. */
static void get_settings(struct request *r)
{
    struct camera *c = find_camera(r->id);
    struct reply m;
    unsigned char x[2], y[2], rate[2];
    fprintf(stderr, "Gsscm: GET_3GPP_SETTINGS_REQ window=%d camid=%s\n", r->window, r->id);
    if (!c || !c->reachable) {
        send_failure(GET_3GPP_REP, r->window, NULL, c ? REASON_FAILED : REASON_NOT_FOUND);
        return;
    }
    x[0] = (unsigned char)c->res_x; x[1] = (unsigned char)(c->res_x >> 8);
    y[0] = (unsigned char)c->res_y; y[1] = (unsigned char)(c->res_y >> 8);
    rate[0] = (unsigned char)(c->bandwidth >> 8); rate[1] = (unsigned char)c->bandwidth;
    begin(&m, GET_3GPP_REP);
    put_byte(&m, VAR_RESPONSE_CODE, 0);
    put_byte(&m, VAR_WINDOW_NO, r->window);
    put_byte(&m, VAR_TGPP_DISABLE, c->disabled);
    put(&m, VAR_BIT_RATE, rate, 2);
    put_byte(&m, VAR_AUTO_SELECT, c->auto_select);
    put(&m, VAR_RESOLUTION_X, x, 2);
    put(&m, VAR_RESOLUTION_Y, y, 2);
    put_byte(&m, VAR_QUALITY, c->fps);
    put_byte(&m, VAR_MIC_ENABLE, c->mic);
    send_reply(&m);
}

static void set_settings(struct request *r)
{
    struct camera *c = find_camera(r->id);
    struct reply m;
    fprintf(stderr, "Gsscm: SET_3GPP_SETTINGS_REQ window=%d camid=%s admin=%s disabled=%d bandwidth=%d "
            "auto_select=%d resolution=%dx%d fps=%d mic=%d\n", r->window, r->id, r->admin,
            r->disabled, r->bandwidth, r->auto_select, r->res_x, r->res_y, r->fps, r->mic);
    if (!c) {
        send_failure(SET_3GPP_REP, r->window, NULL, REASON_NOT_FOUND);
    } else if (!c->reachable) {
        send_failure(SET_3GPP_REP, r->window, NULL, REASON_FAILED);
    } else if (strcmp(c->admin, r->admin) != 0 || strcmp(c->admin_password, r->admin_password) != 0) {
        send_failure(SET_3GPP_REP, r->window, NULL, REASON_PASSWORD);
    } else {
        c->disabled = r->disabled;
        c->bandwidth = r->bandwidth;
        c->auto_select = r->auto_select;
        c->res_x = r->res_x;
        c->res_y = r->res_y;
        c->fps = r->fps;
        if (c->mic != 255)
            c->mic = r->mic;
        begin(&m, SET_3GPP_REP);
        put_byte(&m, VAR_RESPONSE_CODE, 0);
        put_byte(&m, VAR_WINDOW_NO, r->window);
        send_reply(&m);
    }
}

static void ip_addresses(void)
{
    char lan[64];
    struct reply m;
    local_ip(lan, sizeof lan);
    fprintf(stderr, "Gsscm: GET_IP_ADDR_INFO lan=%s wan=%s nat=%d\n", lan, wan_ip, nat_type);
    begin(&m, LOCAL_IP_IND);
    put_string(&m, VAR_MOBILE_LAN_IP, lan);
    put_byte(&m, VAR_NAT_TYPE, nat_type);
    send_reply(&m);
    begin(&m, WAN_IP_IND);
    put_string(&m, VAR_MOBILE_WAN_IP, wan_ip);
    send_reply(&m);
}

static void motor(struct request *r)
{
    static const char *names[] = { "up", "down", "left", "right" };
    int cam = r->window >= 0 && r->window < MAX_WINDOWS ? streaming[r->window] : 0;
    const char *name = r->direction >= 6 && r->direction <= 9 ? names[r->direction - 6] : "?";
    if (cam)
        fprintf(stderr, "Gsscm: MOTOR_MOVING_CONTROL_REQ camid=%s direction=%d (%s) speed=%d\n",
                cams[cam - 1].id, r->direction, name, r->speed);
    else
        fprintf(stderr, "Gsscm: MOTOR_MOVING_CONTROL_REQ window=%d streams nothing\n", r->window);
}

static void handle(const unsigned char *p, int n)
{
    struct request r;
    if (n < 7 || p[0] != 0xA0 || p[1] != 0x0A || p[4] != 1)
        return;
    parse_request(p, n, &r);
    switch (p[5]) {
    case SYN_REQ:
        memcpy(&viewer.sin_port, r.port, 2); /* host order, as BitConverter wrote it */
        viewer.sin_port = htons(viewer.sin_port);
        fprintf(stderr, "Gsscm: SYN_REQ port=%d\n", ntohs(viewer.sin_port));
        break;
    case PLAY_REQ: play(&r); break;
    case STOP_REQ:
        fprintf(stderr, "Gsscm: STOP_REQ window=%d\n", r.window);
        if (r.window >= 0 && r.window < MAX_WINDOWS)
            streaming[r.window] = 0;
        break;
    case CLOSE_REQ:
        fprintf(stderr, "Gsscm: CLOSE_REQ\n");
        memset(streaming, 0, sizeof streaming);
        break;
    case CLOSE_CHANNEL_CONF: fprintf(stderr, "Gsscm: CLOSE_CHANNEL_CONF\n"); break;
    case GET_3GPP_REQ: get_settings(&r); break;
    case SET_3GPP_REQ: set_settings(&r); break;
    case GET_IP_ADDR_INFO: ip_addresses(); break;
    case MOTOR_MOVING_CONTROL_REQ: motor(&r); break;
    default: fprintf(stderr, "Gsscm: OP %d ignored\n", p[5]); break;
    }
}

static void *serve(void *unused)
{
    unsigned char buffer[2048];
    (void)unused;
    for (;;) {
        ssize_t n = recv(sock, buffer, sizeof buffer, 0);
        if (n > 0)
            handle(buffer, (int)n);
    }
    return NULL;
}

int Run(unsigned short port)
{
    struct sockaddr_in address;
    pthread_t thread;
    setvbuf(stderr, NULL, _IOLBF, 0);
    load_cameras();
    memset(&address, 0, sizeof address);
    address.sin_family = AF_INET;
    address.sin_port = htons(port);
    address.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    viewer = address;
    sock = socket(AF_INET, SOCK_DGRAM, 0);
    if (sock < 0 || bind(sock, (struct sockaddr *)&address, sizeof address) != 0) {
        perror("Gsscm: bind");
        return 1;
    }
    pthread_create(&thread, NULL, serve, NULL);
    pthread_detach(thread);
    fprintf(stderr, "Gsscm: listening on 127.0.0.1:%d\n", port);
    return 0;
}

/*
 * Stand-in for DeviceAPI.dll, the handheld's barcode engines and RFID readers, so that CeAssistant
 * runs under Mono on Linux. It is built by gcc as libDeviceAPI.so beside CeAssistant.exe.
 *
 * What lies in front of the reader comes from the text file named by $CE_FIELD, re-read at each
 * read, one "kind=value" line a kind (a kind that is absent is not in the field):
 *   barcode=TEXT                  the barcode (its bytes as they stand in the file)
 *   14443A=ATQA UID [SAK]         a 14443A card, hex: 0400 S50, 0200 S70, 4400 Ultralight (SAK 00)
 *   15693=UID                     hex
 *   lfid=HEX  hitag=HEX  em4450=HEX
 *   fdx=COUNTRY NATIONALID        animal tags, decimal
 *   hdx=COUNTRY NATIONALID
 *   lfversion=TEXT                the 125K module's hardware version
 *   uhf=EPC                       hex
 * A module answers only while powered (its init until its free). Card memory (Mifare blocks and
 * keys, Ultralight pages, the UHF EPC bank) lives in the process and starts anew when another card
 * comes into the field, so a write can be read back.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_FIELD 4096

static int field(const char *kind, char *out)
{
    const char *path = getenv("CE_FIELD");
    static char text[65536];
    size_t n, klen = strlen(kind);
    char *line;
    FILE *f;
    if (!path || !(f = fopen(path, "rb"))) return -1;
    n = fread(text, 1, sizeof(text) - 1, f);
    fclose(f);
    text[n] = 0;
    for (line = text; line < text + n; ) {
        char *end = memchr(line, '\n', text + n - line);
        size_t len;
        if (!end) end = text + n;
        len = end - line;
        if (len > 0 && line[len - 1] == '\r') len--;
        if (len > klen && memcmp(line, kind, klen) == 0 && line[klen] == '=') {
            len -= klen + 1;
            if (len >= MAX_FIELD) len = MAX_FIELD - 1;
            memcpy(out, line + klen + 1, len);
            out[len] = 0;
            return (int)len;
        }
        line = end + 1;
    }
    return -1;
}

/* Hex digits to bytes; spaces end the number. Returns the byte count, -1 on bad hex. */
static int hex(const char *s, unsigned char *out, int max)
{
    int n = 0;
    while (*s == ' ') s++;
    for (; s[0] && s[0] != ' '; s += 2) {
        unsigned int b;
        if (!s[1] || s[1] == ' ' || n == max || sscanf(s, "%2x", &b) != 1) return -1;
        out[n++] = (unsigned char)b;
    }
    return n;
}

static const char *next_word(const char *s)
{
    while (*s == ' ') s++;
    while (*s && *s != ' ') s++;
    while (*s == ' ') s++;
    return s;
}

/* Reads a hex tag of the kind into buf as a length byte then the data. */
static int read_hex_tag(const char *kind, unsigned char *buf)
{
    char text[MAX_FIELD];
    int n;
    if (field(kind, text) < 0 || (n = hex(text, buf + 1, 254)) <= 0) return -1;
    buf[0] = (unsigned char)n;
    return 0;
}

/* ================= 1D / 2D barcode engines ================= */
static int power_1d, power_2d;

static int read_barcode(unsigned char *buf, int max)
{
    char text[MAX_FIELD];
    int n = field("barcode", text);
    if (n <= 0) return 0;
    if (n > max) n = max;
    memcpy(buf, text, n);
    return n;
}

int Barcode1D_init(void) { power_1d = 1; return 1; }
void Barcode1D_free(void) { power_1d = 0; }
void Barcode1D_scan_stop(void) { }
int Barcode1D_scan(unsigned char *buf) { return power_1d ? read_barcode(buf, 2048) : 0; }

int Barcode2D_init(void) { power_2d = 1; return 1; }
void Barcode2D_free(void) { power_2d = 0; }
void Barcode2D_scan_stop(void) { }
int Barcode2D_scan(unsigned char *buf, int len) { return power_2d ? read_barcode(buf, len) : 0; }

/* ================= soft-decoding 2D engine ================= */
static int soft_init, soft_scan_mode;
static unsigned char soft_types[64];
static int soft_type_count;

int SoftDecoding_Init(void) { soft_init = 1; soft_scan_mode = 0; return 1; }
int SoftDecoding_Deinit(void) { int was = soft_init; soft_init = soft_scan_mode = 0; return was; }
int SoftDecoding_Select_ScanMode(void) { if (soft_init) soft_scan_mode = 1; return soft_init; }
void SoftDecoding_Scan_Stop(void) { }

int SoftDecoding_BarcodeType_OnOff(const unsigned char *parameter, int size)
{
    if (!soft_init || size <= 0) return 0;
    soft_type_count = size > 64 ? 64 : size;
    memcpy(soft_types, parameter, soft_type_count);
    return 1;
}

/* Writes a frame of two leading bytes (the data length, little-endian) and the barcode, zero-padded
 * to bufSize bytes; ReadDataSize[0] is the size read: the two leading bytes and the barcode. */
int SoftDecoding_Scan(unsigned int timeout, unsigned char *data, unsigned int bufSize, unsigned int *readSize)
{
    int i, on = soft_type_count == 0, n;
    (void)timeout;
    for (i = 0; i < soft_type_count; i++) on |= soft_types[i];
    if (!soft_scan_mode || !on) return 0;
    memset(data, 0, bufSize + 2);
    n = read_barcode(data + 2, bufSize - 1);
    if (n <= 0) return 0;
    data[0] = n & 0xff;
    data[1] = (n >> 8) & 0xff;
    readSize[0] = n + 2;
    return 1;
}

/* ================= ISO14443A ================= */
static int power_14443a;
static unsigned char m1[256][16];
static unsigned char ul[16][4];
static char card_uid[64] = "";
static int auth_sector = -1;

typedef struct { unsigned char atqa[2], uid[10], sak; int uid_len; } card14443;

static int card_in_field(card14443 *c)
{
    char text[MAX_FIELD], id[sizeof(card_uid)];
    const char *uid;
    unsigned char sak[1];
    int i;
    if (!power_14443a || field("14443A", text) < 0 || hex(text, c->atqa, 2) != 2) return 0;
    uid = next_word(text);
    if ((c->uid_len = hex(uid, c->uid, 10)) <= 0) return 0;
    c->sak = hex(next_word(uid), sak, 1) == 1 ? sak[0] : 0;
    snprintf(id, sizeof(id), "%.*s", (int)strcspn(uid, " "), uid);
    if (strcmp(card_uid, id) != 0) {
        /* another card: fresh memory with the transport keys FFFFFFFFFFFF */
        strcpy(card_uid, id);
        memset(m1, 0, sizeof(m1));
        memset(ul, 0, sizeof(ul));
        for (i = 0; i < 256; i++)
            if ((i < 128 && i % 4 == 3) || (i >= 128 && i % 16 == 15))
                memcpy(m1[i], "\xff\xff\xff\xff\xff\xff\xff\x07\x80\x69\xff\xff\xff\xff\xff\xff", 16);
        memcpy(m1[0], c->uid, c->uid_len);
        memcpy(ul, c->uid, c->uid_len > 8 ? 8 : c->uid_len);
        auth_sector = -1;
    }
    return 1;
}

static int is_ultralight(const card14443 *c) { return c->atqa[0] == 0x44 && c->atqa[1] == 0 && c->sak == 0; }
static int block_count(const card14443 *c) { return c->atqa[0] == 0x04 ? 64 : 256; }
static int sector_of(int block) { return block < 128 ? block / 4 : 32 + (block - 128) / 16; }
static int trailer_of(int sector) { return sector < 32 ? sector * 4 + 3 : 128 + (sector - 32) * 16 + 15; }

int RF_ISO14443A_init(void) { power_14443a = 1; return 1; }
int RF_ISO14443A_free(void) { int was = power_14443a; power_14443a = 0; auth_sector = -1; return was; }
int RF_ModeSwitch(int mode) { return power_14443a && mode == 0 ? 0 : -1; }

/* pszData: [0] count of the bytes after it, [1..2] card type, [3] UID length, UID, then SAK. */
int RF_ISO14443A_request_Ex(int mode, unsigned char *data)
{
    card14443 c;
    (void)mode;
    if (!card_in_field(&c)) return -1;
    data[0] = (unsigned char)(4 + c.uid_len);
    data[1] = c.atqa[0];
    data[2] = c.atqa[1];
    data[3] = (unsigned char)c.uid_len;
    memcpy(data + 4, c.uid, c.uid_len);
    data[4 + c.uid_len] = c.sak;
    return 0;
}

int RF_ISO14443A_authentication(int mode, int block, const unsigned char *key, int keyLen)
{
    card14443 c;
    int sector;
    if (!card_in_field(&c) || is_ultralight(&c) || block < 0 || block >= block_count(&c) || keyLen != 6) return -15;
    sector = sector_of(block);
    if (memcmp(m1[trailer_of(sector)] + (mode == 0 ? 0 : 10), key, 6) != 0) { auth_sector = -1; return -1; }
    auth_sector = sector;
    return 0;
}

/* pszData: [0] byte count, then the data (16 bytes; 4 Ultralight pages from the page asked). */
int RF_ISO14443A_read(int block, unsigned char *data)
{
    card14443 c;
    int i;
    if (!card_in_field(&c)) return -20;
    if (is_ultralight(&c)) {
        if (block < 0 || block > 15) return -16;
        for (i = 0; i < 4; i++) memcpy(data + 1 + 4 * i, ul[(block + i) % 16], 4);
    } else {
        if (block < 0 || block >= block_count(&c)) return -16;
        if (sector_of(block) != auth_sector) return -15;
        memcpy(data + 1, m1[block], 16);
    }
    data[0] = 16;
    return 0;
}

int RF_ISO14443A_write(int block, const unsigned char *data, int len)
{
    card14443 c;
    if (!card_in_field(&c) || is_ultralight(&c)) return -20;
    if (block <= 0 || block >= block_count(&c) || len != 16) return -16;
    if (sector_of(block) != auth_sector) return -15;
    memcpy(m1[block], data, 16);
    return 0;
}

int RF_ISO14443A_ul_write(int page, const unsigned char *data, int len)
{
    card14443 c;
    if (!card_in_field(&c) || !is_ultralight(&c)) return -20;
    if (page < 2 || page > 15 || len != 4) return -16; /* pages 0-1 hold the UID */
    memcpy(ul[page], data, 4);
    return 0;
}

/* ================= ISO15693 ================= */
static int power_15693;

int RF_ISO15693_init(void) { power_15693 = 1; return 1; }
int RF_ISO15693_free(void) { int was = power_15693; power_15693 = 0; return was; }

/* pszData: [0] UID length, then the UID. */
int RF_ISO15693_inventory(int mode, unsigned char *data)
{
    (void)mode;
    return power_15693 ? read_hex_tag("15693", data) : -1;
}

/* ================= LF 125K ================= */
static int power_lf;

int EM125k_init(void) { power_lf = 1; return 1; }
int EM125k_free(void) { int was = power_lf; power_lf = 0; return was; }

/* Animal tag: [1..8] national ID, [9..10] country, [11..12] reserved, little-endian. */
static int read_animal(const char *kind, unsigned char *buf)
{
    char text[MAX_FIELD];
    unsigned long long national;
    int country, i;
    if (field(kind, text) < 0 || sscanf(text, "%d %llu", &country, &national) != 2) return -1;
    buf[0] = 12;
    for (i = 0; i < 8; i++) buf[1 + i] = (unsigned char)(national >> (8 * i));
    buf[9] = country & 0xff;
    buf[10] = (country >> 8) & 0xff;
    buf[11] = buf[12] = 0;
    return 0;
}

/* Mode 0 an ID card, 1 an FDX animal tag, 2 an HDX animal tag. */
int EM125k_read(int mode, unsigned char *buf)
{
    if (!power_lf) return -1;
    if (mode == 0) return read_hex_tag("lfid", buf);
    if (mode == 1) return read_animal("fdx", buf);
    if (mode == 2) return read_animal("hdx", buf);
    return -1;
}

int EM125k_UID_REQ(int mode, unsigned char *buf)
{
    (void)mode;
    if (!power_lf) return -1;
    /* the caller's buffer holds 32 bytes */
    if (read_hex_tag("hitag", buf) != 0 || buf[0] > 31) return -1;
    return 0;
}

int EM125K_GetEm4450UID(unsigned char *buf) { return power_lf ? read_hex_tag("em4450", buf) : -1; }

int HardwareVersion_Ex(unsigned char *buf)
{
    char text[MAX_FIELD];
    int n;
    if (!power_lf || (n = field("lfversion", text)) <= 0) return -1;
    if (n > 254) n = 254;
    buf[0] = (unsigned char)n;
    memcpy(buf + 1, text, n);
    return 0;
}

/* ================= UHF ================= */
static int power_uhf, connected_uhf, serial_port;
static unsigned char epc_bank[68]; /* CRC word, PC word, EPC (up to 31 words) */
static int epc_bank_len;
static char tag_epc[MAX_FIELD] = "";

void SerialPortSwitch_Ex(unsigned char com) { serial_port = com; }
void UHFInit(void) { power_uhf = 1; }
void UHFFree(void) { power_uhf = connected_uhf = 0; }

int UHFOpenAndConnect(unsigned char *status)
{
    if (!power_uhf) return 0;
    if (status[0] == 0) status[0] = 5; /* asked for the baud rate: 115200 */
    connected_uhf = 1;
    return 1;
}

int UHFCloseAndDisconnect(void) { int was = connected_uhf; connected_uhf = 0; return was; }
int UHFStopGet(void) { return connected_uhf; }

/* The tag in the field; its EPC bank is loaded anew when another tag comes. */
static int uhf_tag(void)
{
    char text[MAX_FIELD];
    unsigned char epc[64];
    int n;
    if (!connected_uhf || field("uhf", text) < 0 || (n = hex(text, epc, 62)) <= 0 || n % 2) return 0;
    if (strcmp(text, tag_epc) != 0) {
        strcpy(tag_epc, text);
        memset(epc_bank, 0, sizeof(epc_bank));
        epc_bank[2] = (unsigned char)((n / 2) << 3); /* PC: EPC length in words, bits 15-11 */
        memcpy(epc_bank + 4, epc, n);
        epc_bank_len = 4 + n;
    }
    return 1;
}

/* uUii: the PC word then the EPC; uLenUii[0] its byte count. */
int UHFInventorySingle(int *len, unsigned char *uii)
{
    if (!uhf_tag()) return 0;
    len[0] = epc_bank_len - 2;
    memcpy(uii, epc_bank + 2, len[0]);
    return 1;
}

/* Writes uCnt words at word uPtr of the EPC bank (bank 1) of the tag in the field. */
int UHFWriteDataSingle(const unsigned char *pwd, unsigned char bank, int ptr, unsigned char cnt,
                       const unsigned char *data, unsigned char *uii, unsigned char *lenUii, unsigned char *error)
{
    static const unsigned char access_pwd[4];
    int end = 2 * (ptr + cnt);
    if (!uhf_tag()) { error[0] = 0x0b; return 0; }
    if (memcmp(pwd, access_pwd, 4) != 0) { error[0] = 0x04; return 0; }
    if (bank != 1 || ptr < 1 || cnt == 0 || end > (int)sizeof(epc_bank)) { error[0] = 0x03; return 0; }
    memcpy(epc_bank + 2 * ptr, data, 2 * cnt);
    if (ptr == 1) epc_bank_len = 4 + 2 * (epc_bank[2] >> 3); /* the PC word sets the EPC length */
    if (end > epc_bank_len) epc_bank_len = end;
    lenUii[0] = (unsigned char)(epc_bank_len - 2);
    memcpy(uii, epc_bank + 2, epc_bank_len - 2);
    error[0] = 0;
    return 1;
}

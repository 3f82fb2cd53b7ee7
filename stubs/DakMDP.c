/* Stand-in for the display vendor's DakMDP.dll and the MDP display drivers behind it, written from
   DakMdp's calls (App.cs). Nothing is sent: ports, drivers and segments are kept in memory. */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <arpa/inet.h>

enum { CLOSED, COMM, TCP, UDP };

typedef struct
{
    int number, columns, boundary;
    unsigned char segments[16];
} Driver;

typedef struct
{
    int kind, scale, destinationCount, driverCount;
    char destinations[8][16];
    Driver drivers[64];
} Port;

static Port *ports[65536];
static FILE *logFile;
static const unsigned char digitCodes[10] = { 0x3F, 0x06, 0x5B, 0x4F, 0x66, 0x6D, 0x7D, 0x07, 0x7F, 0x6F };

/* Logs the calling function's name and arguments while the log is open; returns 0, success. */
#define OK(format, ...) ok("%s " format, __func__, __VA_ARGS__)

static int ok(const char *format, ...)
{
    va_list args;
    if (logFile != NULL)
    {
        va_start(args, format);
        vfprintf(logFile, format, args);
        va_end(args);
        fputc('\n', logFile);
        fflush(logFile);
    }
    return 0;
}

static Port *findPort(int number, int create)
{
    if (number < 1 || number > 65535)
        return NULL;
    if (ports[number] == NULL && create)
    {
        ports[number] = calloc(1, sizeof(Port));
        ports[number]->scale = 100;
    }
    return ports[number];
}

static Port *openPort(int number)
{
    Port *p = findPort(number, 0);
    return (p != NULL && p->kind != CLOSED) ? p : NULL;
}

static Driver *findDriver(Port *p, int number)
{
    int i;
    for (i = 0; i < p->driverCount; i++)
        if (p->drivers[i].number == number)
            return &p->drivers[i];
    return NULL;
}

/* 0 when the port is open and holds the driver with that column, else the error code. */
static int cell(int port, int driver, int column, Driver **d)
{
    Port *p = openPort(port);
    if (p == NULL)
        return 20;
    *d = findDriver(p, driver);
    if (*d == NULL)
        return 30;
    return (column < 1 || column > (*d)->columns) ? 32 : 0;
}

/* 0 when the port is open and holds every driver of the range, else the error code. */
static int range(int port, int start, int count)
{
    int i;
    Port *p = openPort(port);
    if (p == NULL)
        return 20;
    if (count < 1)
        return 10;
    for (i = start; i < start + count; i++)
        if (findDriver(p, i) == NULL)
            return 30;
    return 0;
}

static int isFlag(int value)
{
    return value == 0 || value == 1;
}

static int digitCode(char c)
{
    if (c >= '0' && c <= '9')
        return digitCodes[c - '0'];
    return c == ' ' ? 0x00 : c == '-' ? 0x40 : -1;
}

static int charCode(char c)
{
    return (c >= 0x20 && c < 0x7F) ? c : -1;
}

static int openAs(int number, int kind, const char *name)
{
    Port *p = findPort(number, 1);
    if (p == NULL || p->kind != CLOSED)
        return 21;
    p->kind = kind;
    return ok("%s %d", name, number);
}

static int closeAs(int number, int kind, const char *name)
{
    Port *p = openPort(number);
    if (p == NULL)
        return 20;
    if (p->kind != kind)
        return 22;
    p->kind = CLOSED;
    p->destinationCount = 0;
    return ok("%s %d", name, number);
}

static int compareDrivers(const void *a, const void *b)
{
    return ((const Driver *)a)->number - ((const Driver *)b)->number;
}

int dakmdpAddDrivers(int nPort, int nStartDriver, int nCount, int nColumns, int nFixBoundary)
{
    int i;
    Port *p = findPort(nPort, 1);
    if (p == NULL || nCount < 1 || nColumns < 1 || nColumns > 16 || !isFlag(nFixBoundary) || p->driverCount + nCount > 64)
        return 10;
    for (i = nStartDriver; i < nStartDriver + nCount; i++)
        if (findDriver(p, i) != NULL)
            return 31;
    for (i = 0; i < nCount; i++)
    {
        Driver *d = &p->drivers[p->driverCount++];
        d->number = nStartDriver + i;
        d->columns = nColumns;
        d->boundary = nFixBoundary;
    }
    qsort(p->drivers, p->driverCount, sizeof(Driver), compareDrivers);
    return OK("%d %d %d %d %d", nPort, nStartDriver, nCount, nColumns, nFixBoundary);
}

int dakmdpOpenComm(int nPort) { return openAs(nPort, COMM, __func__); }
int dakmdpCloseComm(int nPort) { return closeAs(nPort, COMM, __func__); }
int dakmdpOpenTCPPort(int nPort) { return openAs(nPort, TCP, __func__); }
int dakmdpCloseTCPPort(int nPort) { return closeAs(nPort, TCP, __func__); }
int dakmdpOpenUDPPort(int nPort) { return openAs(nPort, UDP, __func__); }
int dakmdpCloseUDPPort(int nPort) { return closeAs(nPort, UDP, __func__); }

int dakmdpCloseAllComm(void)
{
    int i;
    for (i = 1; i < 65536; i++)
        if (ports[i] != NULL && ports[i]->kind == COMM)
            ports[i]->kind = CLOSED;
    return ok("%s", __func__);
}

int dakmdpAddTCPDestination(int nPort, const char *szDestination)
{
    struct in_addr address;
    Port *p = openPort(nPort);
    if (p == NULL || p->kind != TCP)
        return 20;
    if (inet_pton(AF_INET, szDestination, &address) != 1 || p->destinationCount == 8)
        return 10;
    strcpy(p->destinations[p->destinationCount++], szDestination);
    return OK("%d %s", nPort, szDestination);
}

int dakmdpSetAllDriversOff(int nPort)
{
    int i;
    Port *p = openPort(nPort);
    if (p == NULL)
        return 20;
    for (i = 0; i < p->driverCount; i++)
        memset(p->drivers[i].segments, 0, 16);
    return OK("%d", nPort);
}

int dakmdpSetDriverOff(int nPort, int nStartDriver, int nCount)
{
    int i, r = range(nPort, nStartDriver, nCount);
    if (r != 0)
        return r;
    for (i = nStartDriver; i < nStartDriver + nCount; i++)
        memset(findDriver(openPort(nPort), i)->segments, 0, 16);
    return OK("%d %d %d", nPort, nStartDriver, nCount);
}

int dakmdpSetSegment(int nPort, int nDriver, int nColumn, int nSegment, int nOn)
{
    Driver *d;
    int r = cell(nPort, nDriver, nColumn, &d);
    if (r != 0)
        return r;
    if (nSegment < 0 || nSegment > 7 || !isFlag(nOn))
        return 10;
    if (nOn)
        d->segments[nColumn - 1] |= 1 << nSegment;
    else
        d->segments[nColumn - 1] &= ~(1 << nSegment);
    return OK("%d %d %d %d %d", nPort, nDriver, nColumn, nSegment, nOn);
}

int dakmdpSetColumn(int nPort, int nDriver, int nColumn, int nCount, int nOn)
{
    Driver *d;
    int r = cell(nPort, nDriver, nColumn, &d);
    if (r != 0)
        return r;
    if (nCount < 1 || !isFlag(nOn))
        return 10;
    if (nColumn + nCount - 1 > d->columns)
        return 32;
    memset(d->segments + nColumn - 1, nOn ? 0xFF : 0x00, nCount);
    return OK("%d %d %d %d %d", nPort, nDriver, nColumn, nCount, nOn);
}

int dakmdpSetColumnSegments(int nPort, int nDriver, int nColumn, unsigned char cSegments)
{
    Driver *d;
    int r = cell(nPort, nDriver, nColumn, &d);
    if (r != 0)
        return r;
    d->segments[nColumn - 1] = cSegments;
    return OK("%d %d %d %d", nPort, nDriver, nColumn, cSegments);
}

int dakmdpRunTestPattern(int nPort, int nTestType)
{
    int i, c;
    Port *p = openPort(nPort);
    if (p == NULL)
        return 20;
    if (!isFlag(nTestType))
        return 12;
    for (i = 0; i < p->driverCount; i++)
        for (c = 0; c < p->drivers[i].columns; c++)
            p->drivers[i].segments[c] = nTestType == 0 ? 0xFF : digitCodes[c % 10];
    return OK("%d %d", nPort, nTestType);
}

int dakmdpSetHorn(int nPort, int nOn, int nDuration)
{
    if (openPort(nPort) == NULL)
        return 20;
    if (!isFlag(nOn) || nDuration < 0)
        return 10;
    return OK("%d %d %d", nPort, nOn, nDuration);
}

/* Hold, dimming, dim limit and colour of a range of drivers: nothing to store, only checked and logged. */
static int driverSetting(const char *name, int nPort, int nStartDriver, int nCount, int value, int valid)
{
    int r = range(nPort, nStartDriver, nCount);
    if (r != 0)
        return r;
    if (!valid)
        return 10;
    return ok("%s %d %d %d %d", name, nPort, nStartDriver, nCount, value);
}

int dakmdpSetHold(int nPort, int nStartDriver, int nCount, int nHold) { return driverSetting(__func__, nPort, nStartDriver, nCount, nHold, isFlag(nHold)); }

static int dimLevel(const char *name, int nPort, int nStartDriver, int nCount, int nLevel)
{
    Port *p = openPort(nPort);
    return driverSetting(name, nPort, nStartDriver, nCount, nLevel, p != NULL && nLevel >= 0 && nLevel <= p->scale);
}

int dakmdpSetDimming(int nPort, int nStartDriver, int nCount, int nBright) { return dimLevel(__func__, nPort, nStartDriver, nCount, nBright); }
int dakmdpSetDimLimit(int nPort, int nStartDriver, int nCount, int nLimit) { return dimLevel(__func__, nPort, nStartDriver, nCount, nLimit); }

int dakmdpSetColor(int nPort, int nStartDriver, int nCount, unsigned char byColor) { return driverSetting(__func__, nPort, nStartDriver, nCount, byColor, 1); }

/* Dim scale, autodim and break options of a port: checked and logged. */
static int portSetting(const char *name, int nPort, int value, int valid)
{
    Port *p = openPort(nPort);
    if (p == NULL)
        return 20;
    if (!valid)
        return 10;
    return ok("%s %d %d", name, nPort, value);
}

int dakmdpSetDimScale(int nPort, int nScale)
{
    int r = portSetting(__func__, nPort, nScale, nScale >= 1);
    if (r == 0)
        openPort(nPort)->scale = nScale;
    return r;
}

int dakmdpSetAutodim(int nPort, int nDim) { return portSetting(__func__, nPort, nDim, isFlag(nDim)); }
int dakmdpSetBreakOptions(int nPort, int nBlank) { return portSetting(__func__, nPort, nBlank, isFlag(nBlank)); }

static int setCode(const char *name, int nPort, int nDriver, int nColumn, char c, int code)
{
    Driver *d;
    int r = cell(nPort, nDriver, nColumn, &d);
    if (r != 0)
        return r;
    if (code < 0)
        return 10;
    d->segments[nColumn - 1] = code;
    return ok("%s %d %d %d %c", name, nPort, nDriver, nColumn, c);
}

int dakmdpSetDigit(int nPort, int nDriver, int nColumn, char cDigit) { return setCode(__func__, nPort, nDriver, nColumn, cDigit, digitCode(cDigit)); }
int dakmdpSetAlpha(int nPort, int nDriver, int nColumn, char cAlpha) { return setCode(__func__, nPort, nDriver, nColumn, cAlpha, charCode(cAlpha)); }

int dakmdpSetMatrix(int nPort, int nDriver, int nColumn, int nFont, char cData)
{
    if (!isFlag(nFont))
        return 11;
    return setCode(__func__, nPort, nDriver, nColumn, cData, charCode(cData));
}

/* One character a column; past a driver's last column on into the next driver when its boundary is free (0). */
static int setString(const char *name, int nPort, int nDriver, int nColumn, const char *text, int (*code)(char))
{
    Driver *d;
    int i, driver = nDriver, column = nColumn, r;
    if ((r = cell(nPort, nDriver, nColumn, &d)) != 0)
        return r;
    for (i = 0; text[i] != '\0'; i++)
    {
        if (code(text[i]) < 0)
            return 10;
        if (column > d->columns)
        {
            if (d->boundary == 1)
                return 32;
            d = findDriver(openPort(nPort), ++driver);
            if (d == NULL)
                return 30;
            column = 1;
        }
        d->segments[column++ - 1] = code(text[i]);
    }
    return ok("%s %d %d %d %s", name, nPort, nDriver, nColumn, text);
}

int dakmdpSetDigitString(int nPort, int nDriver, int nColumn, const char *szDigit) { return setString(__func__, nPort, nDriver, nColumn, szDigit, digitCode); }
int dakmdpSetAlphaString(int nPort, int nDriver, int nColumn, const char *szAlpha) { return setString(__func__, nPort, nDriver, nColumn, szAlpha, charCode); }

/* The text stays between nColumn and the driver's last column; centred, the odd free column is on the right. */
int dakmdpSetMatrixString(int nPort, int nDriver, int nColumn, int nFont, const char *szData, char cJustification)
{
    Driver *d;
    int i, space, length = strlen(szData), r;
    if ((r = cell(nPort, nDriver, nColumn, &d)) != 0)
        return r;
    if (!isFlag(nFont))
        return 11;
    space = d->columns - nColumn + 1;
    if (length > space)
        return 32;
    for (i = 0; i < length; i++)
        if (charCode(szData[i]) < 0)
            return 10;
    if (cJustification != 'L' && cJustification != 'C' && cJustification != 'R')
        return 10;
    memset(d->segments + nColumn - 1, ' ', space);
    memcpy(d->segments + nColumn - 1 + (cJustification == 'L' ? 0 : cJustification == 'C' ? (space - length) / 2 : space - length), szData, length);
    return OK("%d %d %d %d %s %c", nPort, nDriver, nColumn, nFont, szData, cJustification);
}

int dakmdpV15SendRTD(int nPort, int nDriver, const char *szData)
{
    Driver *d;
    int r = cell(nPort, nDriver, 1, &d);
    if (r != 0)
        return r;
    if (szData[0] == '\0')
        return 10;
    return OK("%d %d %s", nPort, nDriver, szData);
}

/* The tennis RTD layout is the vendor's: this only pads the MDP text with spaces into the caller's buffer. */
int dakmdpConvertMdpToRtdTennis(const unsigned char *szMdpBuffer, unsigned char *szRtdBuffer, int nRtdBuffSize)
{
    int length = strlen((const char *)szMdpBuffer);
    if (nRtdBuffSize < 1 || length > nRtdBuffSize)
        return 10;
    memset(szRtdBuffer, ' ', nRtdBuffSize);
    memcpy(szRtdBuffer, szMdpBuffer, length);
    return OK("%s %d", szMdpBuffer, nRtdBuffSize);
}

int dakmdpCreateLog(int nDoLogging)
{
    if (!isFlag(nDoLogging))
        return 10;
    if (nDoLogging == 0 && logFile != NULL)
    {
        fclose(logFile);
        logFile = NULL;
    }
    if (nDoLogging == 1 && logFile == NULL)
    {
        logFile = fopen("DakMDP.log", "a");
        if (logFile == NULL)
            return 40;
    }
    return OK("%d", nDoLogging);
}

int dakmdpDumpBuffer(int nPort)
{
    int i, c;
    Port *p = openPort(nPort);
    if (p == NULL)
        return 20;
    if (logFile == NULL)
        return 40;
    for (i = 0; i < p->driverCount; i++)
    {
        fprintf(logFile, "port %d driver %d:", nPort, p->drivers[i].number);
        for (c = 0; c < p->drivers[i].columns; c++)
            fprintf(logFile, " %02X", p->drivers[i].segments[c]);
        fputc('\n', logFile);
    }
    return OK("%d", nPort);
}

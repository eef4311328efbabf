/* Stand-in for Windows' Simple MAPI (mapi32.dll): MAPISendMail writes the new message as a MIME
   .eml file (its subject, then each attachment base64-encoded under its file name) into the
   folder that the environment variable MAPI_OUTBOX names. It answers MAPI_E_FAILURE when that is
   unset or cannot be written. No window is shown, whatever the flags. Attachments are read during
   the call. Types follow Windows (ULONG is 32 bits). */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SUCCESS_SUCCESS 0
#define MAPI_E_FAILURE 2
#define MAPI_E_ATTACHMENT_NOT_FOUND 11
#define BOUNDARY "=_mapi32_stand_in"

typedef struct
{
    uint32_t ulReserved, flFlags, nPosition;
    char *lpszPathName, *lpszFileName;
    void *lpFileType;
} MapiFileDesc;

typedef struct
{
    uint32_t ulReserved;
    char *lpszSubject, *lpszNoteText, *lpszMessageType, *lpszDateReceived, *lpszConversationID;
    uint32_t flFlags;
    void *lpOriginator;
    uint32_t nRecipCount;
    void *lpRecips;
    uint32_t nFileCount;
    MapiFileDesc *lpFiles;
} MapiMessage;

static uint32_t attach(FILE *eml, const MapiFileDesc *file)
{
    static const char digits[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    const char *name = file->lpszFileName;
    unsigned char b[57];
    size_t n, i;
    FILE *in = fopen(file->lpszPathName, "rb");

    if (in == NULL)
        return MAPI_E_ATTACHMENT_NOT_FOUND;
    if (name == NULL)
        name = strrchr(file->lpszPathName, '/') ? strrchr(file->lpszPathName, '/') + 1 : file->lpszPathName;
    fprintf(eml, "--" BOUNDARY "\r\nContent-Type: application/octet-stream; name=\"%s\"\r\n"
        "Content-Transfer-Encoding: base64\r\nContent-Disposition: attachment; filename=\"%s\"\r\n\r\n", name, name);
    while ((n = fread(b, 1, sizeof b, in)) > 0)
    {
        for (i = 0; i < n; i += 3)
        {
            unsigned long v = (unsigned long)b[i] << 16 | (i + 1 < n ? b[i + 1] << 8 : 0) | (i + 2 < n ? b[i + 2] : 0);
            fputc(digits[v >> 18 & 63], eml);
            fputc(digits[v >> 12 & 63], eml);
            fputc(i + 1 < n ? digits[v >> 6 & 63] : '=', eml);
            fputc(i + 2 < n ? digits[v & 63] : '=', eml);
        }
        fputs("\r\n", eml);
    }
    n = ferror(in);
    fclose(in);
    return n ? MAPI_E_FAILURE : SUCCESS_SUCCESS;
}

uint32_t MAPISendMail(uintptr_t session, uintptr_t uiParam, MapiMessage *message, uint32_t flags, uint32_t reserved)
{
    const char *outbox = getenv("MAPI_OUTBOX");
    char path[4096];
    uint32_t i, result = SUCCESS_SUCCESS;
    FILE *eml;
    int fd;

    if (outbox == NULL || snprintf(path, sizeof path, "%s/XXXXXX.eml", outbox) >= (int)sizeof path)
        return MAPI_E_FAILURE;
    if ((fd = mkstemps(path, 4)) < 0)
        return MAPI_E_FAILURE;
    if ((eml = fdopen(fd, "w")) == NULL)
    {
        remove(path);
        return MAPI_E_FAILURE;
    }
    fprintf(eml, "Subject: %s\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"" BOUNDARY "\"\r\n\r\n"
        "--" BOUNDARY "\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n%s\r\n",
        message->lpszSubject ? message->lpszSubject : "", message->lpszNoteText ? message->lpszNoteText : "");
    for (i = 0; i < message->nFileCount && result == SUCCESS_SUCCESS; i++)
        result = attach(eml, &message->lpFiles[i]);
    fputs("--" BOUNDARY "--\r\n", eml);
    if (fclose(eml) != 0 && result == SUCCESS_SUCCESS)
        result = MAPI_E_FAILURE;
    if (result != SUCCESS_SUCCESS)
        remove(path);
    return result;
}

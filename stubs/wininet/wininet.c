/*
 * Stand-in for the Windows libraries wininet.dll and Kernel32 (FormatMessage only), which
 * FileTransferFTP and FileTransferHTTP (003, IO/FileTransfer) P/Invoke. Mono loads it as
 * libwininet.so through the <dllmap> entries in BRABEVIOProcessCommon.dll.config. It has only the
 * functions those classes call, and hands the FTP and HTTP work to libcurl.
 * On Mono/Linux CharSet.Auto marshals strings and StringBuilders as UTF-8 char*, and
 * SetLastError=true reads errno, so the Win32 error codes go to errno.
 * Local file names may use '\' as a folder separator, as on Windows.
 */
#include <curl/curl.h>
#include <ctype.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_WRITE_FAULT 29
#define ERROR_FILE_EXISTS 80
#define ERROR_INTERNET_TIMEOUT 12002
#define ERROR_INTERNET_EXTENDED_ERROR 12003
#define ERROR_INTERNET_INTERNAL_ERROR 12004
#define ERROR_INTERNET_NAME_NOT_RESOLVED 12007
#define ERROR_INTERNET_LOGIN_FAILURE 12015
#define ERROR_INTERNET_INCORRECT_HANDLE_TYPE 12018
#define ERROR_INTERNET_CANNOT_CONNECT 12029
#define ERROR_HTTP_HEADER_NOT_FOUND 12150
#define INTERNET_OPEN_TYPE_DIRECT 1
#define INTERNET_OPEN_TYPE_PROXY 3
#define INTERNET_SERVICE_HTTP 3
#define INTERNET_FLAG_PASSIVE 0x08000000
#define FTP_TRANSFER_TYPE_ASCII 1
#define HTTP_QUERY_STATUS_CODE 19
#define HTTP_QUERY_FLAG_NUMBER 0x20000000

enum { SESSION = 1, CONNECTION, FILEHANDLE, HTTPCONNECTION, REQUEST };

typedef struct Handle
{
	int kind;
	char *proxy, *bypass;		/* session and connection: NULL = environment settings */
	char base[512];				/* connection: ftp://host[:port] or http://host[:port] */
	char *user, *password;
	int passive, http;
	char cwd[2048];				/* FTP current directory */
	CURL *curl;
	char error[CURL_ERROR_SIZE];
	struct Handle *connection;	/* request: its HTTP connection, whose libcurl handle sends it */
	char *url;					/* request: URL of the object */
	FILE *body;					/* request: what the server sent, for InternetReadFile */
	long status;				/* request: HTTP status code */
} Handle;

/* The last server response (the whole last FTP reply, or the HTTP status line) of this thread */
static __thread char response[8192];
static __thread int inReply, responseLines;

static char *Copy(const char *s)
{
	return s ? strdup(s) : NULL;
}

/* Server reply lines reach libcurl's debug callback as CURLINFO_HEADER_IN */
static int OnResponse(CURL *curl, curl_infotype type, char *line, size_t len, void *data)
{
	Handle *c = data;
	int code = len > 3 && isdigit((unsigned char) line[0]) && isdigit((unsigned char) line[1]) && isdigit((unsigned char) line[2]);
	if (type != CURLINFO_HEADER_IN || (c->http ? strncmp(line, "HTTP/", 5) != 0 : !code && !inReply))
		return 0;
	if (!inReply)
		response[0] = 0, responseLines++;
	strncat(response, line, len < sizeof response - strlen(response) - 1 ? len : sizeof response - strlen(response) - 1);
	inReply = !c->http && !(code && line[3] == ' ');
	return 0;
}

/* URL of a remote name: FTP names are taken from the current directory unless absolute */
static void Url(Handle *c, const char *name, int directory, char *url, size_t size)
{
	char path[4096];
	if (c->http || name[0] == '/')
		snprintf(path, sizeof path, "%s", name);
	else
		snprintf(path, sizeof path, "%s%s%s", c->cwd, c->cwd[strlen(c->cwd) - 1] == '/' ? "" : "/", name);
	size_t n = snprintf(url, size, "%s/", c->base);
	const char *p = path;
	if (c->http)
		while (*p == '/') p++;
	for (; *p && n + 4 < size; p++)
	{
		/* An FTP path starting with '/' is absolute: libcurl takes "%2F" as the root */
		if (isalnum((unsigned char) *p) || strchr("-._~", *p) || (*p == '/' && p != path))
			url[n++] = *p;
		else
			n += snprintf(url + n, size - n, "%%%02X", (unsigned char) *p);
	}
	url[n] = 0;
	if (directory && n + 1 < size && url[n - 1] != '/')
		strcat(url, "/");
}

/* What a request without a file to write receives (e.g. the Content-Length lines of a bodiless
   FTP request) is dropped, not written to stdout as libcurl's default does */
static size_t Discard(char *data, size_t size, size_t count, void *user)
{
	return size * count;
}

static void Prepare(Handle *c, const char *url)
{
	curl_easy_reset(c->curl);
	curl_easy_setopt(c->curl, CURLOPT_URL, url);
	curl_easy_setopt(c->curl, CURLOPT_VERBOSE, 1L);
	curl_easy_setopt(c->curl, CURLOPT_DEBUGFUNCTION, OnResponse);
	curl_easy_setopt(c->curl, CURLOPT_DEBUGDATA, c);
	curl_easy_setopt(c->curl, CURLOPT_ERRORBUFFER, c->error);
	curl_easy_setopt(c->curl, CURLOPT_WRITEFUNCTION, Discard);
	if (c->user) curl_easy_setopt(c->curl, CURLOPT_USERNAME, c->user);
	if (c->password) curl_easy_setopt(c->curl, CURLOPT_PASSWORD, c->password);
	if (!c->passive) curl_easy_setopt(c->curl, CURLOPT_FTPPORT, "-");
	if (c->proxy) curl_easy_setopt(c->curl, CURLOPT_PROXY, c->proxy);
	if (c->bypass) curl_easy_setopt(c->curl, CURLOPT_NOPROXY, c->bypass);
	c->error[0] = 0;
}

/* Runs the prepared request; on failure sets the Win32 error and, when the server sent no
   reply, keeps libcurl's text as the last response */
static int Perform(Handle *c)
{
	responseLines = inReply = 0;
	CURLcode rc = curl_easy_perform(c->curl);
	if (rc == CURLE_OK)
		return errno = 0, 1;
	if (responseLines == 0)
		snprintf(response, sizeof response, "%s", c->error[0] ? c->error : curl_easy_strerror(rc));
	switch (rc)
	{
	case CURLE_COULDNT_RESOLVE_HOST: case CURLE_COULDNT_RESOLVE_PROXY: errno = ERROR_INTERNET_NAME_NOT_RESOLVED; break;
	case CURLE_COULDNT_CONNECT: errno = ERROR_INTERNET_CANNOT_CONNECT; break;
	case CURLE_OPERATION_TIMEDOUT: errno = ERROR_INTERNET_TIMEOUT; break;
	case CURLE_LOGIN_DENIED: errno = ERROR_INTERNET_LOGIN_FAILURE; break;
	case CURLE_READ_ERROR: errno = ERROR_FILE_NOT_FOUND; break;
	case CURLE_WRITE_ERROR: errno = ERROR_WRITE_FAULT; break;
	default: errno = responseLines ? ERROR_INTERNET_EXTENDED_ERROR : ERROR_INTERNET_INTERNAL_ERROR; break;
	}
	return 0;
}

/* As in wininet, an Ftp call refuses an HTTP connection and an Http call an FTP one */
static Handle *Check(void *h, int kind)
{
	if (h == NULL || ((Handle *) h)->kind < SESSION || ((Handle *) h)->kind > REQUEST)
		return errno = ERROR_INVALID_HANDLE, NULL;
	if (((Handle *) h)->kind != kind)
		return errno = ERROR_INTERNET_INCORRECT_HANDLE_TYPE, NULL;
	return h;
}

/* A local name as Windows reads it: '\' separates folders */
static char *LocalName(const char *name)
{
	char *local = strdup(name);
	for (char *p = local; *p; p++)
		if (*p == '\\') *p = '/';
	return local;
}

void *InternetOpen(const char *agent, unsigned int accessType, const char *proxy, const char *proxyBypass, unsigned int flags)
{
	Handle *s = calloc(1, sizeof(Handle));
	s->kind = SESSION;
	if (accessType == INTERNET_OPEN_TYPE_PROXY)
		s->proxy = Copy(proxy), s->bypass = Copy(proxyBypass);
	else if (accessType == INTERNET_OPEN_TYPE_DIRECT)
		s->proxy = strdup("");
	errno = 0;
	return s;
}

/* An FTP connection logs on at once, as wininet's does; an HTTP one only keeps the server */
void *InternetConnect(void *session, const char *server, unsigned int port, const char *user, const char *password, unsigned int service, unsigned int flags, unsigned int context)
{
	Handle *s = Check(session, SESSION);
	if (s == NULL || server == NULL)
		return NULL;
	Handle *c = calloc(1, sizeof(Handle));
	c->http = service == INTERNET_SERVICE_HTTP;
	c->kind = c->http ? HTTPCONNECTION : CONNECTION;
	if (port)
		snprintf(c->base, sizeof c->base, "%s://%s:%u", c->http ? "http" : "ftp", server, port);
	else
		snprintf(c->base, sizeof c->base, "%s://%s", c->http ? "http" : "ftp", server);
	c->user = Copy(user), c->password = Copy(password);
	c->proxy = Copy(s->proxy), c->bypass = Copy(s->bypass);
	c->passive = (flags & INTERNET_FLAG_PASSIVE) != 0;
	c->curl = curl_easy_init();
	strcpy(c->cwd, "/");
	if (c->http)
		return errno = 0, c;
	char url[4096];
	snprintf(url, sizeof url, "%s/", c->base);
	Prepare(c, url);
	curl_easy_setopt(c->curl, CURLOPT_NOBODY, 1L);
	if (!Perform(c))
	{
		int error = errno;
		curl_easy_cleanup(c->curl);
		free(c->user), free(c->password), free(c->proxy), free(c->bypass), free(c);
		return errno = error, NULL;
	}
	char *entry = NULL;
	if (curl_easy_getinfo(c->curl, CURLINFO_FTP_ENTRY_PATH, &entry) == CURLE_OK && entry)
		snprintf(c->cwd, sizeof c->cwd, "%s", entry);
	return c;
}

int InternetCloseHandle(void *handle)
{
	Handle *h = handle;
	if (h == NULL || h->kind < SESSION || h->kind > REQUEST)
		return errno = ERROR_INVALID_HANDLE, 0;
	if (h->curl)
		curl_easy_cleanup(h->curl);
	if (h->body)
		fclose(h->body);
	free(h->user), free(h->password), free(h->proxy), free(h->bypass), free(h->url);
	h->kind = 0;
	free(h);
	return 1;
}

int InternetGetLastResponseInfo(int *error, char *buffer, int *length)
{
	*error = atoi(response);
	snprintf(buffer, *length, "%s", response);
	*length = strlen(buffer);
	return 1;
}

int FtpGetFile(void *connection, const char *remoteFile, const char *newFile, int failIfExists, unsigned int attributes, unsigned int flags, unsigned int context)
{
	Handle *c = Check(connection, CONNECTION);
	if (c == NULL)
		return 0;
	char *local = LocalName(newFile), url[4096];
	if (failIfExists && access(local, F_OK) == 0)
		return free(local), errno = ERROR_FILE_EXISTS, 0;
	FILE *f = fopen(local, "wb");
	if (f == NULL)
		return free(local), errno = ERROR_FILE_NOT_FOUND, 0;
	Url(c, remoteFile, 0, url, sizeof url);
	Prepare(c, url);
	curl_easy_setopt(c->curl, CURLOPT_WRITEFUNCTION, fwrite);
	curl_easy_setopt(c->curl, CURLOPT_WRITEDATA, f);
	curl_easy_setopt(c->curl, CURLOPT_TRANSFERTEXT, (long) ((flags & 3) == FTP_TRANSFER_TYPE_ASCII));
	int ok = Perform(c), error = errno;
	fclose(f);
	if (!ok)
		unlink(local);
	free(local);
	return errno = error, ok;
}

int FtpPutFile(void *connection, const char *localFile, const char *newRemoteFile, unsigned int flags, unsigned int context)
{
	Handle *c = Check(connection, CONNECTION);
	if (c == NULL)
		return 0;
	char *local = LocalName(localFile), url[4096];
	FILE *f = fopen(local, "rb");
	free(local);
	if (f == NULL)
		return errno = ERROR_FILE_NOT_FOUND, 0;
	fseek(f, 0, SEEK_END);
	long size = ftell(f);
	rewind(f);
	Url(c, newRemoteFile, 0, url, sizeof url);
	Prepare(c, url);
	curl_easy_setopt(c->curl, CURLOPT_UPLOAD, 1L);
	curl_easy_setopt(c->curl, CURLOPT_READDATA, f);
	curl_easy_setopt(c->curl, CURLOPT_INFILESIZE_LARGE, (curl_off_t) size);
	curl_easy_setopt(c->curl, CURLOPT_TRANSFERTEXT, (long) ((flags & 3) == FTP_TRANSFER_TYPE_ASCII));
	int ok = Perform(c), error = errno;
	fclose(f);
	return errno = error, ok;
}

int FtpDeleteFile(void *connection, const char *fileName)
{
	Handle *c = Check(connection, CONNECTION);
	if (c == NULL)
		return 0;
	char url[4096], command[4200], *path;
	Url(c, fileName, 0, url, sizeof url);
	/* DELE takes the path itself: the URL's path, unescaped, without the leading "/" */
	path = curl_easy_unescape(c->curl, url + strlen(c->base) + 1, 0, NULL);
	snprintf(command, sizeof command, "DELE %s", path);
	curl_free(path);
	struct curl_slist *quote = curl_slist_append(NULL, command);
	snprintf(url, sizeof url, "%s/", c->base);
	Prepare(c, url);
	curl_easy_setopt(c->curl, CURLOPT_NOBODY, 1L);
	curl_easy_setopt(c->curl, CURLOPT_QUOTE, quote);
	int ok = Perform(c), error = errno;
	curl_slist_free_all(quote);
	return errno = error, ok;
}

/* Answers a handle only when the remote file exists; the caller only probes with it */
void *FtpOpenFile(void *connection, const char *fileName, unsigned int access, unsigned int flags, unsigned int context)
{
	Handle *c = Check(connection, CONNECTION);
	if (c == NULL)
		return NULL;
	char url[4096];
	Url(c, fileName, 0, url, sizeof url);
	Prepare(c, url);
	curl_easy_setopt(c->curl, CURLOPT_NOBODY, 1L);
	if (!Perform(c))
		return NULL;
	Handle *f = calloc(1, sizeof(Handle));
	f->kind = FILEHANDLE;
	return f;
}

int FtpGetCurrentDirectory(void *connection, char *directory, unsigned int *length)
{
	Handle *c = Check(connection, CONNECTION);
	if (c == NULL)
		return 0;
	snprintf(directory, *length, "%s", c->cwd);
	*length = strlen(directory);
	return errno = 0, 1;
}

/* Succeeds, and becomes the current directory, only when the server can change to it */
int FtpSetCurrentDirectory(void *connection, const char *directory)
{
	Handle *c = Check(connection, CONNECTION);
	if (c == NULL)
		return 0;
	char url[4096], *path;
	Url(c, directory, 1, url, sizeof url);
	Prepare(c, url);
	curl_easy_setopt(c->curl, CURLOPT_NOBODY, 1L);
	if (!Perform(c))
		return 0;
	path = curl_easy_unescape(c->curl, url + strlen(c->base) + 1, 0, NULL);
	snprintf(c->cwd, sizeof c->cwd, "%s", path);
	curl_free(path);
	if (strlen(c->cwd) > 1)
		c->cwd[strlen(c->cwd) - 1] = 0;
	return 1;
}

/* A GET request on an HTTP connection; HttpSendRequest sends it */
void *HttpOpenRequest(void *connection, const char *verb, const char *objectName, const char *version, const char *referrer, const char **acceptTypes, unsigned int flags, unsigned int context)
{
	Handle *c = Check(connection, HTTPCONNECTION);
	if (c == NULL)
		return NULL;
	Handle *r = calloc(1, sizeof(Handle));
	r->kind = REQUEST;
	r->connection = c;
	r->url = malloc(4096);
	Url(c, objectName ? objectName : "/", 0, r->url, 4096);
	return errno = 0, r;
}

/* Succeeds whatever the status, as wininet's does (HttpQueryInfo gives it); keeps the body */
int HttpSendRequest(void *request, const char *headers, unsigned int headersLength, void *optional, unsigned int optionalLength)
{
	Handle *r = Check(request, REQUEST);
	if (r == NULL)
		return 0;
	Handle *c = r->connection;
	if (r->body)
		fclose(r->body);
	r->body = tmpfile();
	if (r->body == NULL)
		return errno = ERROR_WRITE_FAULT, 0;
	Prepare(c, r->url);
	curl_easy_setopt(c->curl, CURLOPT_WRITEFUNCTION, fwrite);
	curl_easy_setopt(c->curl, CURLOPT_WRITEDATA, r->body);
	int ok = Perform(c), error = errno;
	curl_easy_getinfo(c->curl, CURLINFO_RESPONSE_CODE, &r->status);
	rewind(r->body);
	return errno = error, ok;
}

/* Answers only the status code as a number */
int HttpQueryInfo(void *request, unsigned int infoLevel, unsigned int *buffer, unsigned int *length, unsigned int *index)
{
	Handle *r = Check(request, REQUEST);
	if (r == NULL)
		return 0;
	if (infoLevel != (HTTP_QUERY_STATUS_CODE | HTTP_QUERY_FLAG_NUMBER) || *length < sizeof *buffer)
		return errno = ERROR_HTTP_HEADER_NOT_FOUND, 0;
	*buffer = (unsigned int) r->status;
	*length = sizeof *buffer;
	return errno = 0, 1;
}

/* Reads on through the body of a sent request; 0 bytes read means its end */
int InternetReadFile(void *file, void *buffer, unsigned int toRead, unsigned int *read)
{
	Handle *r = Check(file, REQUEST);
	if (r == NULL)
		return 0;
	*read = r->body ? fread(buffer, 1, toRead, r->body) : 0;
	return errno = 0, 1;
}

/* Kernel32 FormatMessage (FORMAT_MESSAGE_FROM_SYSTEM): the text of the codes set above */
int FormatMessage(int flags, void *source, int messageId, int languageId, char *buffer, int size, void *arguments)
{
	static const struct { int id; const char *text; } messages[] = {
		{ 0, "The operation completed successfully." },
		{ ERROR_FILE_NOT_FOUND, "The system cannot find the file specified." },
		{ ERROR_INVALID_HANDLE, "The handle is invalid." },
		{ ERROR_WRITE_FAULT, "The system cannot write to the specified device." },
		{ ERROR_FILE_EXISTS, "The file exists." },
		{ ERROR_INTERNET_TIMEOUT, "The operation timed out." },
		{ ERROR_INTERNET_EXTENDED_ERROR, "The server returned extended information." },
		{ ERROR_INTERNET_INTERNAL_ERROR, "An internal error occurred." },
		{ ERROR_INTERNET_NAME_NOT_RESOLVED, "The server name or address could not be resolved." },
		{ ERROR_INTERNET_LOGIN_FAILURE, "The login attempt failed." },
		{ ERROR_INTERNET_INCORRECT_HANDLE_TYPE, "The type of handle supplied is incorrect for this operation." },
		{ ERROR_INTERNET_CANNOT_CONNECT, "A connection with the server could not be established." },
		{ ERROR_HTTP_HEADER_NOT_FOUND, "The requested header could not be located." },
	};
	for (size_t i = 0; i < sizeof messages / sizeof messages[0]; i++)
		if (messages[i].id == messageId)
			return snprintf(buffer, size, "%s", messages[i].text);
	return 0;
}

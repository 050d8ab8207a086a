/*
 * Stand-in for Windows' wintrust.dll, so that the library runs on Linux under Mono. It is no trust
 * provider of its own: WinVerifyTrust and the catalog calls hand the real work to osslsigncode.
 * Settings: WINTRUST_CAFILE, the CA file that signatures are verified against (else osslsigncode's
 * default); WINTRUST_CATROOT, the folder whose *.cat files are the catalogs looked through.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <iconv.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/wait.h>

typedef uint16_t WCHAR;
typedef uint32_t DWORD;
typedef int BOOL;

typedef struct {
	DWORD cbStruct;
	const WCHAR *pcwszFilePath;
	void *hFile;
	void *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct {
	DWORD cbStruct;
	DWORD dwCatalogVersion;
	const WCHAR *pcwszCatalogFilePath;
	const WCHAR *pcwszMemberTag;
	const WCHAR *pcwszMemberFilePath;
	void *hMemberFile;
	uint8_t *pbCalculatedFileHash;
	DWORD cbCalculatedFileHash;
	void *pcCatalogContext;
	void *hCatAdmin;
} WINTRUST_CATALOG_INFO;

typedef struct {
	DWORD cbStruct;
	void *pPolicyCallbackData;
	void *pSIPClientData;
	DWORD dwUIChoice;
	DWORD fdwRevocationChecks;
	DWORD dwUnionChoice;
	void *pInfo;
	DWORD dwStateAction;
	void *hWVTStateData;
	WCHAR *pwszURLReference;
	DWORD dwProvFlags;
	DWORD dwUIContext;
	void *pSignatureSettings;
} WINTRUST_DATA;

typedef struct {
	DWORD cbStruct;
	WCHAR wszCatalogFile[260];
} CATALOG_INFO;

#define WTD_REVOKE_NONE 0
#define WTD_CHOICE_FILE 1
#define TRUST_E_FAIL 0x800B010B

extern char **environ;

/* What osslsigncode prints, and the status Windows gives for it; the first that is found counts. */
static const struct { const char *text; DWORD status; } statuses[] = {
	{ "No signature found", 0x800B0100 },          /* TRUST_E_NOSIGNATURE */
	{ "MISMATCH", 0x80096010 },                    /* TRUST_E_BAD_DIGEST */
	{ "expired", 0x800B0101 },                     /* CERT_E_EXPIRED */
	{ "revoked", 0x800B010C },                     /* CERT_E_REVOKED */
	{ "self-signed", 0x800B0109 },                 /* CERT_E_UNTRUSTEDROOT */
	{ "unable to get local issuer", 0x800B0109 },  /* CERT_E_UNTRUSTEDROOT */
	{ "Failed to open file", 0x80092003 },         /* CRYPT_E_FILE_ERROR */
	{ "unsupported input file type", 0x800B0003 }, /* TRUST_E_SUBJECT_FORM_UNKNOWN */
};

/* Converts text between encodings into out, which stays terminated by two zero bytes. */
static void *convert(const char *to, const char *from, const void *in, size_t inSize, void *out, size_t outSize)
{
	char *source = (char *)in, *target = out;
	size_t left = outSize - 2;
	iconv_t cd = iconv_open(to, from);
	memset(out, 0, outSize);
	if (cd != (iconv_t)-1) {
		iconv(cd, &source, &inSize, &target, &left);
		iconv_close(cd);
	}
	return out;
}

static char *utf8(const WCHAR *text, char *out, size_t outSize)
{
	size_t length = 0;
	while (text && text[length])
		length++;
	return convert("UTF-8", "UTF-16LE", text, length * 2, out, outSize);
}

/* Runs osslsigncode with args; what it prints goes into output. Returns its exit code, -1 when it did not run. */
static int run(char *const args[], char *output, size_t outputSize)
{
	int fds[2], status, pid;
	size_t used = 0;
	ssize_t got;
	char chunk[4096];
	posix_spawn_file_actions_t actions;

	if (pipe(fds))
		return -1;
	posix_spawn_file_actions_init(&actions);
	posix_spawn_file_actions_adddup2(&actions, fds[1], 1);
	posix_spawn_file_actions_adddup2(&actions, fds[1], 2);
	posix_spawn_file_actions_addclose(&actions, fds[0]);
	status = posix_spawnp(&pid, "osslsigncode", &actions, NULL, args, environ);
	posix_spawn_file_actions_destroy(&actions);
	close(fds[1]);
	while (status == 0 && (got = read(fds[0], chunk, sizeof chunk)) > 0) {
		size_t copied = (size_t)got < outputSize - 1 - used ? (size_t)got : outputSize - 1 - used;
		memcpy(output + used, chunk, copied);
		used += copied;
	}
	output[used] = 0;
	close(fds[0]);
	if (status != 0 || waitpid(pid, &status, 0) < 0)
		return -1;
	return WIFEXITED(status) ? WEXITSTATUS(status) : -1;
}

DWORD WinVerifyTrust(void *hwnd, void *pgActionID, WINTRUST_DATA *data)
{
	char member[4096], catalog[4096], output[16384];
	char *args[12] = { "osslsigncode", "verify", "-in", member };
	int count = 4;
	const char *caFile = getenv("WINTRUST_CAFILE");
	size_t i;

	if (data->dwUnionChoice == WTD_CHOICE_FILE) {
		utf8(((WINTRUST_FILE_INFO *)data->pInfo)->pcwszFilePath, member, sizeof member);
	} else {
		WINTRUST_CATALOG_INFO *info = data->pInfo;
		utf8(info->pcwszMemberFilePath, member, sizeof member);
		args[count++] = "-catalog";
		args[count++] = utf8(info->pcwszCatalogFilePath, catalog, sizeof catalog);
	}
	if (caFile && *caFile) {
		args[count++] = "-CAfile";
		args[count++] = (char *)caFile;
	}
	if (data->fdwRevocationChecks == WTD_REVOKE_NONE)
		args[count++] = "-ignore-crl";

	switch (run(args, output, sizeof output)) {
	case 0:
		return 0; /* TRUST_E_SUCCESS */
	case -1:
		return TRUST_E_FAIL;
	}
	for (i = 0; i < sizeof statuses / sizeof statuses[0]; i++)
		if (strstr(output, statuses[i].text))
			return statuses[i].status;
	return TRUST_E_FAIL;
}

/* A catalog admin context is the name of its hash algorithm, as osslsigncode takes it. */
static BOOL acquire(void **context, const char *algorithm)
{
	*context = strdup(algorithm);
	return *context != NULL;
}

BOOL CryptCATAdminAcquireContext(void **context, void *subsystem, DWORD flags)
{
	return acquire(context, "sha1");
}

BOOL CryptCATAdminAcquireContext2(void **context, void *subsystem, const WCHAR *hashAlgorithm, void *strongHashPolicy, DWORD flags)
{
	char algorithm[32] = "sha1", *c;
	if (hashAlgorithm)
		utf8(hashAlgorithm, algorithm, sizeof algorithm);
	for (c = algorithm; *c; c++)
		*c = tolower((unsigned char)*c);
	return acquire(context, algorithm);
}

BOOL CryptCATAdminReleaseContext(void *context, DWORD flags)
{
	free(context);
	return 1;
}

/*
 * The file's Authenticode hash: osslsigncode extract-data writes DER whose digest is the OCTET STRING
 * just before the final empty SET. Only the size is given when hash is null.
 */
static BOOL calcHash(const char *algorithm, void *file, DWORD *size, uint8_t *hash)
{
	char link[64], path[4096], folder[] = "/tmp/wintrustXXXXXX", out[64], output[4096];
	char *args[] = { "osslsigncode", "extract-data", "-h", (char *)algorithm, "-in", path, "-out", out, NULL };
	uint8_t der[4096];
	size_t length = strcmp(algorithm, "sha1") ? 32 : 20, got = 0;
	ssize_t linked;
	FILE *f;
	int exitCode;

	snprintf(link, sizeof link, "/proc/self/fd/%d", (int)(intptr_t)file);
	linked = readlink(link, path, sizeof path - 1);
	if (linked < 0 || !mkdtemp(folder))
		return 0;
	path[linked] = 0;
	snprintf(out, sizeof out, "%s/data.der", folder);
	exitCode = run(args, output, sizeof output);
	if ((f = fopen(out, "rb"))) {
		got = fread(der, 1, sizeof der, f);
		fclose(f);
	}
	unlink(out);
	rmdir(folder);
	if (exitCode != 0 || got < length + 4 || der[got - 2] != 0x31 || der[got - 1] != 0 ||
	    der[got - length - 4] != 0x04 || der[got - length - 3] != length)
		return 0;
	if (hash)
		memcpy(hash, der + got - length - 2, length);
	*size = length;
	return 1;
}

BOOL CryptCATAdminCalcHashFromFileHandle(void *file, DWORD *size, uint8_t *hash, DWORD flags)
{
	return calcHash("sha1", file, size, hash);
}

BOOL CryptCATAdminCalcHashFromFileHandle2(void *context, void *file, DWORD *size, uint8_t *hash, DWORD flags)
{
	return calcHash(context, file, size, hash);
}

static int isCatalog(const struct dirent *entry)
{
	size_t length = strlen(entry->d_name);
	return length > 4 && strcmp(entry->d_name + length - 4, ".cat") == 0;
}

static int holds(const char *path, const uint8_t *hash, DWORD size)
{
	FILE *f = fopen(path, "rb");
	long length;
	char *bytes;
	int found = 0;

	if (!f)
		return 0;
	fseek(f, 0, SEEK_END);
	length = ftell(f);
	rewind(f);
	if (length > 0 && (bytes = malloc(length))) {
		found = fread(bytes, 1, length, f) == (size_t)length && memmem(bytes, length, hash, size);
		free(bytes);
	}
	fclose(f);
	return found;
}

/* A catalog info context is the path of the first catalog in WINTRUST_CATROOT that holds the hash. */
void *CryptCATAdminEnumCatalogFromHash(void *context, const uint8_t *hash, DWORD size, DWORD flags, void **previous)
{
	const char *root = getenv("WINTRUST_CATROOT");
	struct dirent **entries;
	char path[4096], *found = NULL;
	int count = root ? scandir(root, &entries, isCatalog, alphasort) : -1, i;

	for (i = 0; i < count; i++) {
		snprintf(path, sizeof path, "%s/%s", root, entries[i]->d_name);
		if (!found && holds(path, hash, size))
			found = strdup(path);
		free(entries[i]);
	}
	if (count >= 0)
		free(entries);
	return found;
}

BOOL CryptCATCatalogInfoFromContext(void *catalog, CATALOG_INFO *info, DWORD flags)
{
	convert("UTF-16LE", "UTF-8", catalog, strlen(catalog), info->wszCatalogFile, sizeof info->wszCatalogFile);
	return 1;
}

BOOL CryptCATAdminReleaseCatalogContext(void *context, void *catalog, DWORD flags)
{
	free(catalog);
	return 1;
}

/*
 * Stand-in for libOBDERAApi.dll, the native client of the maker's order-machine permission
 * server, which cannot be had. libOBDERAApi.OBDERAApi loads it and looks up these three exports. It is
 * a licence check and this stand-in always refuses: every FunOpenStart is answered, off the
 * caller's thread, through the registered callback with state 30 (no permission), the account
 * and password it was given and the ID (mc) it was asked for.
 */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

#define STATE_NO_PERMISSION 30

typedef void (*OnConnect)(int connstate, const char *cMsg, const char *sAccount, const char *sPass, const char *sBrokerNo);

struct logon
{
    char *account;
    char *pass;
    char *mc;
};

static OnConnect _onConnect;

static char *copy(const char *text)
{
    return strdup(text == NULL ? "" : text);
}

static void *answer(void *arg)
{
    struct logon *logon = arg;
    OnConnect callback = _onConnect;

    if (callback != NULL)
        callback(STATE_NO_PERMISSION, "no permission", logon->account, logon->pass, logon->mc);
    free(logon->account);
    free(logon->pass);
    free(logon->mc);
    free(logon);
    return NULL;
}

int FunRegistOnconnect(OnConnect callback)
{
    _onConnect = callback;
    return 1;
}

/* ip and port name the permission server; this stand-in answers without it. Returns 0 once the
 * answer is on its way, -1 when it cannot be sent. */
int FunOpenStart(const char *ip, const char *port, const char *id, const char *pass, const char *mc)
{
    pthread_t thread;
    struct logon *logon = malloc(sizeof *logon);

    (void)ip;
    (void)port;
    if (logon == NULL)
        return -1;
    logon->account = copy(id);
    logon->pass = copy(pass);
    logon->mc = copy(mc);
    if (pthread_create(&thread, NULL, answer, logon) != 0)
    {
        free(logon->account);
        free(logon->pass);
        free(logon->mc);
        free(logon);
        return -1;
    }
    pthread_detach(thread);
    return 0;
}

int FunCloseEnd(const char *mc)
{
    (void)mc;
    return 0;
}

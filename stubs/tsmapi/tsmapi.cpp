// tsmapi.cpp - a stand-in for the IBM TSM client API library tsmapi64.dll and the TSM server behind it,
// for running and testing this project without a TSM server. Built into libtsmapi64.so, which Mono loads
// for DllImport("tsmapi64.dll"). Written from the C# callers' side only (Melretro.IO/TSM): every
// struct mirrors its C# declaration as Mono marshals it (sequential, Pack 8, UTF-16 in CharSet.Unicode).
// The server's data lives in the folder $TSM_STUB_DIR: "nodes" (lines "NODENAME password"), "index"
// (filespaces and objects, one per line, rewritten on each change) and data/<object id> (object bytes).
#include <algorithm>
#include <cstdint>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <ctime>
#include <map>
#include <mutex>
#include <string>
#include <vector>
#include <fcntl.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <unistd.h>

typedef char16_t wch;
struct Struct64 { uint32_t hi, lo; };
struct Struct160 { uint32_t top, hi_hi, hi_lo, lo_hi, lo_lo; };
struct TsmDate { uint16_t year; uint8_t month, day, hour, minute, second; };
struct TsmApiVersion { int16_t stVersion, version, release, level, subLevel; int32_t unicode; };
struct TsmEnvSetup { uint16_t stVersion; wch dsmiDir[1280], dsmiConfig[1280], dsmiLog[1280]; const wch* argv; wch logName[256]; int32_t reserved1, reserved2; };
struct TsmInitIn {
    uint16_t stVersion; void* apiVersionExP;
    const wch *clientNodeNameP, *clientOwnerNameP, *clientPasswordP, *userNameP, *userPasswordP, *applicationTypeP, *configfile, *options, *dirDelimiter;
    int32_t useUnicode, bCrossPlatform, bService, bEncryptKeyEnabled; const wch* encryptionPasswordP; int32_t useTsmBuffers; uint8_t numTsmBuffers;
};
struct TsmInitOut { uint16_t stVersion; int16_t userNameAuthorities, infoRC; wch adsmServerName[65]; uint16_t serverVer, serverRel, serverLev, serverSubLev; };
struct TsmSessionInfo {
    uint16_t stVersion; wch serverHost[65]; uint16_t serverPort; TsmDate serverDate; wch serverType[33];
    uint16_t serverVer, serverRel, serverLev, serverSubLev; wch nodeType[17]; wch fsdelim, hldelim; uint8_t compression, archDel, backDel;
    uint32_t maxBytesPerTxn; uint16_t maxObjPerTxn; wch id[65], owner[65], confFile[1280]; uint8_t opNoTrace;
    wch domainName[31], policySetName[31]; TsmDate polActDate; wch dfltMCName[31]; uint16_t gpBackRetn, gpArchRetn; wch adsmServerName[65];
    int32_t archiveRetentionProtection;
};
struct UnixFilespaceAttrib { uint16_t fsInfoLength; char fsInfo[501]; };
struct DosFilespaceAttrib { char driveLetter; uint16_t fsInfoLength; char fsInfo[501]; };
union FilespaceAttributes { UnixFilespaceAttrib netwareFSAAttr, unixFSAttr; DosFilespaceAttrib dosFSAttr; };
struct RegFSData { uint16_t stVersion; const wch *fsName, *fsType; Struct64 occupancy, capacity; FilespaceAttributes fsAttr; };
struct ObjectName { wch fs[1025], hl[1025], ll[257]; uint8_t objType; wch dirDelimiter; };
struct ObjectNameTSM { wch fs[1025], hl[1025], ll[257]; uint8_t objType; };
struct ObjectAttributes { uint16_t stVersion; wch owner[65]; Struct64 sizeEstimate; int32_t objCompressed; uint16_t objInfoLength; const wch *objInfo, *mcNameP; int32_t compress1, compress2; };
struct ManagementClassBindingKey { uint16_t stVersion; wch mcName[31]; int32_t backup_cg_exists, archive_cg_exists; wch backup_copy_dest[31], archive_copy_dest[31]; };
struct DataBlk { uint16_t stVersion; uint32_t bufferLen, numBytes; uint8_t* bufferPtr; uint32_t numBytesCompressed; };
struct GetList { uint16_t stVersion; uint32_t numObjId; const Struct64* objId; void* partialObjData; };
struct QueryBackupData { uint16_t stVersion; const ObjectName* objName; const wch* owner; uint8_t objState; TsmDate pitDate; };
struct QueryArchiveData { uint16_t stVersion; const ObjectNameTSM* objName; const wch* owner; TsmDate insDateLowerBound, insDateUpperBound, expDateLowerBound, expDateUpperBound; const wch* descr; };
struct QryRespBackupData {
    uint16_t stVersion; ObjectName objName; uint32_t copyGroup; wch mcName[31], owner[65]; Struct64 objId, reserved; uint8_t mediaClass, objState;
    TsmDate insDate, expDate; uint16_t objInfolen; uint8_t objInfo[500]; Struct160 restoreOrderExt; Struct64 sizeEstimate, baseObjId;
    uint16_t baseObjInfolen; uint8_t baseObjInfo[500]; Struct160 baseRestoreOrder; uint32_t fsID; uint8_t compressType;
    int32_t isGroupLeader, isOpenGroup; uint8_t reserved1; int32_t reserved2; uint16_t reserved3; void* reserved4;
};
struct QryRespArchiveData {
    uint16_t stVersion; ObjectNameTSM objName; uint32_t copyGroup; wch mcName[31], owner[65]; Struct64 objId, reserved; uint8_t mediaClass;
    TsmDate insDate, expDate; wch descr[256]; uint16_t objInfolen; uint8_t objInfo[255]; Struct160 restoreOrderExt; Struct64 sizeEstimate;
    uint8_t compressType, retentionInitiated, objHeld, encryptionType; int32_t clientDeduplicated;
};
struct TsmDelBackup { uint16_t stVersion; void* objName; uint32_t copyGroup; };
struct TsmDelArchive { uint16_t stVersion; Struct64 objectId; };
struct TsmDelBackupId { uint16_t stVersion; Struct64 objectId; };
union TsmDeleteInfo { TsmDelBackup backupInfo; TsmDelArchive archiveInfo; TsmDelBackupId backupIDInfo; };
struct tsmObjList_t { uint16_t stVersion; uint32_t numObjId; const Struct64* objId; };
struct tsmRetentionEventIn_t { uint16_t stVersion; uint32_t tsmHandle; int32_t eventType; tsmObjList_t objList; };
struct tsmRetentionEventOut_t { uint16_t stVersion; };

// Marshal.SizeOf of the C# declarations under Mono 6.8 (64-bit).
static_assert(sizeof(TsmApiVersion) == 16 && sizeof(TsmEnvSetup) == 8216 && sizeof(TsmInitIn) == 120 && sizeof(TsmInitOut) == 144, "layout");
static_assert(sizeof(TsmSessionInfo) == 3420 && sizeof(RegFSData) == 552 && sizeof(ObjectName) == 4618 && sizeof(ObjectNameTSM) == 4616, "layout");
static_assert(sizeof(ObjectAttributes) == 176 && sizeof(ManagementClassBindingKey) == 196 && sizeof(DataBlk) == 32 && sizeof(GetList) == 24, "layout");
static_assert(sizeof(QueryBackupData) == 40 && sizeof(QueryArchiveData) == 64 && sizeof(QryRespBackupData) == 5952, "layout");
static_assert(sizeof(QryRespArchiveData) == 5656 && sizeof(TsmDeleteInfo) == 24 && sizeof(tsmRetentionEventIn_t) == 32, "layout");

// Return codes: 0, 2, 121, 137, 2062 and 2200 are the ones the C# callers test; the 9xx ones are this stand-in's.
enum : short {
    RC_OK = 0, RC_NO_MATCH = 2, RC_FINISHED = 121, RC_AUTH = 137, RC_FS_EXISTS = 2062, RC_MORE = 2200,
    RC_NULL = 901, RC_HANDLE = 902, RC_STATE = 903, RC_TYPE = 904, RC_HELD = 905, RC_NO_FS = 906, RC_DIR = 907, RC_BUF = 908
};

namespace {
const char* const MC = "DEFAULT";        // the one management class (and policy domain/set) of this server
const char* const SERVER = "TSMSTUB";

std::string u8(const wch* s, size_t max = (size_t)-1) {   // UTF-16 -> UTF-8
    std::string o;
    for (size_t i = 0; s && i < max && s[i]; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < max && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) o += char(c);
        else if (c < 0x800) { o += char(0xC0 | c >> 6); o += char(0x80 | (c & 63)); }
        else if (c < 0x10000) { o += char(0xE0 | c >> 12); o += char(0x80 | (c >> 6 & 63)); o += char(0x80 | (c & 63)); }
        else { o += char(0xF0 | c >> 18); o += char(0x80 | (c >> 12 & 63)); o += char(0x80 | (c >> 6 & 63)); o += char(0x80 | (c & 63)); }
    }
    return o;
}
void put16(wch* d, size_t n, const std::string& s) {      // UTF-8 -> inline UTF-16 array of n chars, cut to fit
    std::u16string o;
    for (size_t i = 0; i < s.size();) {
        uint32_t c = (uint8_t)s[i];
        int k = c < 0x80 ? 0 : c < 0xE0 ? 1 : c < 0xF0 ? 2 : 3;
        if (k) c &= 0x3F >> k;
        for (int j = 1; j <= k && i + j < s.size(); j++) c = c << 6 | (s[i + j] & 0x3F);
        i += k + 1;
        if (c >= 0x10000) { c -= 0x10000; o += wch(0xD800 + (c >> 10)); o += wch(0xDC00 + (c & 0x3FF)); }
        else o += wch(c);
    }
    size_t m = std::min(o.size(), n - 1);
    memcpy(d, o.data(), m * 2);
    d[m] = 0;
}
std::string upper(std::string s) { for (char& c : s) c = (char)toupper((unsigned char)c); return s; }
std::string trim(const std::string& s) {
    size_t a = s.find_first_not_of(" \t\r\n"), b = s.find_last_not_of(" \t\r\n");
    return a == std::string::npos ? "" : s.substr(a, b - a + 1);
}
bool wild(const char* p, const char* s) {                  // '*' matches any run of characters
    const char *star = nullptr, *ss = nullptr;
    while (*s) {
        if (*p == '*') { star = p++; ss = s; }
        else if (*p == *s) { p++; s++; }
        else if (star) { p = star + 1; s = ++ss; }
        else return false;
    }
    while (*p == '*') p++;
    return !*p;
}
uint64_t id64(Struct64 v) { return (uint64_t)v.hi << 32 | v.lo; }
Struct64 s64(uint64_t v) { return Struct64{(uint32_t)(v >> 32), (uint32_t)v}; }
TsmDate now() {
    time_t t = time(nullptr); struct tm tm; localtime_r(&t, &tm);
    return TsmDate{(uint16_t)(tm.tm_year + 1900), (uint8_t)(tm.tm_mon + 1), (uint8_t)tm.tm_mday, (uint8_t)tm.tm_hour, (uint8_t)tm.tm_min, (uint8_t)tm.tm_sec};
}
std::vector<std::string> lines(const std::string& path) {
    std::vector<std::string> v;
    FILE* f = fopen(path.c_str(), "r");
    if (!f) return v;
    char* l = nullptr; size_t cap = 0; ssize_t n;
    while ((n = getline(&l, &cap, f)) >= 0) v.push_back(std::string(l, n));
    free(l); fclose(f);
    return v;
}
// Key/value lines as OptionsFile reads them: key up to the first blank, upper-cased; the first value counts.
void readKeyValues(const std::string& path, std::map<std::string, std::string>& kv, bool keysUpper) {
    for (auto& raw : lines(path)) {
        std::string l = trim(raw);
        size_t sep = l.find_first_of(" \t");
        if (l.empty() || l[0] == '#' || sep == std::string::npos) continue;
        std::string k = keysUpper ? upper(l.substr(0, sep)) : l.substr(0, sep);
        if (!kv.count(k)) kv[k] = trim(l.substr(sep + 1));
    }
}

// ---- the server's store ----
struct Obj {
    uint64_t id = 0; char kind = 'B'; int state = 1; bool held = false; int objType = 1; TsmDate ins{}; uint64_t size = 0;
    std::string node, fs, hl, ll, owner, mc;
};
struct Store { std::string dir, sig; bool loaded = false; std::vector<Obj> objs; std::vector<std::pair<std::string, std::string>> fss; uint64_t next = 1; } S;

std::string esc(const std::string& s) {
    std::string o; char b[4];
    for (unsigned char c : s) { if (c < 0x20 || c == '%' || c == 0x7F) { snprintf(b, sizeof b, "%%%02X", c); o += b; } else o += (char)c; }
    return o;
}
std::string unesc(const std::string& s) {
    std::string o;
    for (size_t i = 0; i < s.size(); i++) {
        if (s[i] == '%' && i + 2 < s.size()) { o += (char)strtol(s.substr(i + 1, 2).c_str(), nullptr, 16); i += 2; }
        else o += s[i];
    }
    return o;
}
std::string indexPath() { return S.dir + "/index"; }
std::string dataPath(uint64_t id) { return S.dir + "/data/" + std::to_string(id); }
std::string signature(const std::string& dir) {
    struct stat st;
    if (stat((dir + "/index").c_str(), &st) != 0) return "none";
    return std::to_string(st.st_ino) + ":" + std::to_string(st.st_mtim.tv_sec) + ":" + std::to_string(st.st_mtim.tv_nsec) + ":" + std::to_string(st.st_size);
}
bool load() {
    S.objs.clear(); S.fss.clear(); S.next = 1;
    if (access(indexPath().c_str(), F_OK) != 0) return true;
    if (access(indexPath().c_str(), R_OK) != 0) return false;
    for (auto& raw : lines(indexPath())) {
        std::vector<std::string> v;
        std::string l = raw.substr(0, raw.find_last_not_of("\r\n") + 1);
        for (size_t a = 0, b;; a = b + 1) { b = l.find('\t', a); v.push_back(unesc(l.substr(a, b == std::string::npos ? b : b - a))); if (b == std::string::npos) break; }
        if (v[0] == "next" && v.size() >= 2) S.next = std::max<uint64_t>(S.next, strtoull(v[1].c_str(), nullptr, 10));
        else if (v[0] == "fs" && v.size() >= 3) S.fss.push_back({v[1], v[2]});
        else if (v[0] == "obj" && v.size() >= 13) {
            Obj o;
            o.id = strtoull(v[1].c_str(), nullptr, 10);
            o.kind = v[2] == "archive" ? 'A' : 'B';
            o.state = v[3] == "inactive" ? 2 : 1;
            o.held = v[3] == "held";
            o.objType = atoi(v[4].c_str());
            sscanf(v[5].c_str(), "%hu-%hhu-%hhu %hhu:%hhu:%hhu", &o.ins.year, &o.ins.month, &o.ins.day, &o.ins.hour, &o.ins.minute, &o.ins.second);
            o.size = strtoull(v[6].c_str(), nullptr, 10);
            o.node = v[7]; o.fs = v[8]; o.hl = v[9]; o.ll = v[10]; o.owner = v[11]; o.mc = v[12];
            S.next = std::max(S.next, o.id + 1);
            S.objs.push_back(o);
        }
    }
    std::sort(S.objs.begin(), S.objs.end(), [](const Obj& a, const Obj& b) { return a.id < b.id; });
    return true;
}
// Brings the store up to date with $TSM_STUB_DIR (re-read when the index changed, e.g. by another process).
bool refresh() {
    const char* d = getenv("TSM_STUB_DIR");
    if (!d || !*d) return false;
    std::string sig = signature(d);
    if (S.loaded && S.dir == d && S.sig == sig) return true;
    S.dir = d; S.sig = sig;
    S.loaded = load();
    return S.loaded;
}
bool save() {
    std::string tmp = S.dir + "/index.tmp";
    FILE* f = fopen(tmp.c_str(), "w");
    if (!f) return false;
    fprintf(f, "# TSM stand-in server data: next object id, filespaces, objects (id kind status objType inserted size node fs hl ll owner mc); bytes in data/<id>\n");
    fprintf(f, "next\t%llu\n", (unsigned long long)S.next);
    for (auto& p : S.fss) fprintf(f, "fs\t%s\t%s\n", esc(p.first).c_str(), esc(p.second).c_str());
    for (auto& o : S.objs)
        fprintf(f, "obj\t%llu\t%s\t%s\t%d\t%04u-%02u-%02u %02u:%02u:%02u\t%llu\t%s\t%s\t%s\t%s\t%s\t%s\n", (unsigned long long)o.id,
                o.kind == 'A' ? "archive" : "backup", o.kind == 'A' ? (o.held ? "held" : "archived") : (o.state == 1 ? "active" : "inactive"),
                o.objType, o.ins.year, o.ins.month, o.ins.day, o.ins.hour, o.ins.minute, o.ins.second, (unsigned long long)o.size,
                esc(o.node).c_str(), esc(o.fs).c_str(), esc(o.hl).c_str(), esc(o.ll).c_str(), esc(o.owner).c_str(), esc(o.mc).c_str());
    bool ok = fflush(f) == 0;
    ok = fclose(f) == 0 && ok && rename(tmp.c_str(), indexPath().c_str()) == 0;
    S.sig = ok ? signature(S.dir) : "";   // on failure the next sync re-reads the index
    return ok;
}
// Serialises changes of the store between processes sharing the folder.
struct DirLock {
    int fd;
    DirLock() {
        const char* d = getenv("TSM_STUB_DIR");
        std::string dir = d ? d : ".";
        mkdir(dir.c_str(), 0755);
        fd = open((dir + "/lock").c_str(), O_CREAT | O_RDWR, 0644);
        if (fd >= 0) flock(fd, LOCK_EX);
    }
    ~DirLock() { if (fd >= 0) close(fd); }
};
Obj* findObj(uint64_t id, char kind, const std::string& node) {
    for (auto& o : S.objs) if (o.id == id && o.kind == kind && o.node == node) return &o;
    return nullptr;
}
bool hasFs(const std::string& node, const std::string& fs) {
    for (auto& p : S.fss) if (p.first == node && p.second == fs) return true;
    return false;
}
uint32_t fsId(const std::string& node, const std::string& fs) {
    for (size_t i = 0; i < S.fss.size(); i++) if (S.fss[i].first == node && S.fss[i].second == fs) return (uint32_t)i + 1;
    return 0;
}

// ---- sessions ----
struct Sess {
    std::string node, owner, host, conf; uint16_t port = 1500;
    bool txn = false, sending = false, query = false, get = false;
    std::vector<Obj> newObjs; std::vector<std::string> newData; std::vector<uint64_t> dels;   // the open transaction
    Obj cur; std::string curData;                                                             // the object being sent
    std::vector<Obj> qres; size_t qpos = 0; int qtype = 0;                                    // the open query
    char gkind = 'B'; std::vector<uint64_t> gids; FILE* f = nullptr; uint64_t left = 0;       // the open get
};
std::mutex M;
std::map<uint32_t, Sess> sessions;
uint32_t nextHandle = 1;
std::string envConfig;   // the options file named by tsmSetUp

void endGet(Sess& s) { if (s.f) fclose(s.f); s.f = nullptr; s.get = false; s.gids.clear(); }
void endTxn(Sess& s) { s.txn = s.sending = false; s.newObjs.clear(); s.newData.clear(); s.dels.clear(); s.curData.clear(); }
short fill(Sess& s, DataBlk* b) {
    uint32_t n = (uint32_t)std::min<uint64_t>(b->bufferLen, s.left);
    if (n && !b->bufferPtr) return RC_NULL;
    if (n && fread(b->bufferPtr, 1, n, s.f) != n) return RC_DIR;
    b->numBytes = n;
    s.left -= n;
    return s.left ? RC_MORE : RC_FINISHED;
}
short commit(Sess& s) {
    if (s.newObjs.empty() && s.dels.empty()) return RC_OK;
    DirLock lock;
    if (!refresh()) return RC_DIR;
    for (uint64_t id : s.dels) { Obj* o = findObj(id, 'A', s.node); if (o && o->held) return RC_HELD; }
    mkdir((S.dir + "/data").c_str(), 0755);
    uint64_t next = S.next;
    std::vector<Obj> added;
    for (size_t i = 0; i < s.newObjs.size(); i++) {
        Obj o = s.newObjs[i];
        o.id = next++; o.ins = now(); o.size = s.newData[i].size();
        FILE* f = fopen(dataPath(o.id).c_str(), "wb");
        bool ok = f && fwrite(s.newData[i].data(), 1, o.size, f) == o.size;
        if (f) ok = fclose(f) == 0 && ok;
        if (!ok) { for (auto& a : added) unlink(dataPath(a.id).c_str()); unlink(dataPath(o.id).c_str()); return RC_DIR; }
        added.push_back(o);
    }
    for (auto& o : added) {
        if (o.kind == 'B')   // a new backup version makes the earlier active one inactive
            for (auto& e : S.objs) if (e.kind == 'B' && e.state == 1 && e.node == o.node && e.fs == o.fs && e.hl == o.hl && e.ll == o.ll) e.state = 2;
        S.objs.push_back(o);
    }
    std::vector<uint64_t> gone;
    S.objs.erase(std::remove_if(S.objs.begin(), S.objs.end(), [&](const Obj& o) {
        bool del = o.node == s.node && std::find(s.dels.begin(), s.dels.end(), o.id) != s.dels.end();
        if (del) gone.push_back(o.id);
        return del; }), S.objs.end());
    S.next = next;
    if (!save()) return RC_DIR;
    for (uint64_t id : gone) unlink(dataPath(id).c_str());
    return RC_OK;
}
}  // namespace

#define SESSION(h) std::lock_guard<std::mutex> lk(M); auto it = sessions.find(h); if (it == sessions.end()) return RC_HANDLE; Sess& s = it->second

extern "C" {

void tsmQueryApiVersionEx(TsmApiVersion* v) {
    if (v) { v->version = 8; v->release = 1; v->level = 0; v->subLevel = 0; v->unicode = 1; }
}

short tsmSetUp(int mtFlag, TsmEnvSetup* e) {
    (void)mtFlag;
    std::lock_guard<std::mutex> lk(M);
    const char* d = getenv("TSM_STUB_DIR");
    if (!d || !*d) return RC_DIR;
    envConfig = e ? u8(e->dsmiConfig, 1280) : "";
    return RC_OK;
}

short tsmCleanUp(int mtFlag) {
    (void)mtFlag;
    std::lock_guard<std::mutex> lk(M);
    for (auto& p : sessions) endGet(p.second);
    sessions.clear();
    envConfig.clear();
    return RC_OK;
}

short tsmRCMsg(uint32_t handle, short rc, wch* msg) {
    (void)handle;
    if (!msg) return RC_NULL;
    const char* t;
    switch (rc) {
    case RC_OK: t = "The call completed successfully."; break;
    case RC_NO_MATCH: t = "No object matches the query or the object id."; break;
    case RC_FINISHED: t = "The last of the data has been returned."; break;
    case RC_AUTH: t = "Authentication failed: unknown node or wrong password."; break;
    case RC_FS_EXISTS: t = "The filespace is already registered for this node."; break;
    case RC_MORE: t = "More data is waiting: call again to get it."; break;
    case RC_NULL: t = "A required argument is missing (null pointer)."; break;
    case RC_HANDLE: t = "Unknown or already terminated session handle."; break;
    case RC_STATE: t = "Call out of sequence: no transaction, send, query or get of that kind is open on this session."; break;
    case RC_TYPE: t = "Unsupported send, get, query, delete or event type."; break;
    case RC_HELD: t = "The archive object is held by a retention event and cannot be deleted."; break;
    case RC_NO_FS: t = "The filespace is not registered for this node."; break;
    case RC_DIR: t = "TSM_STUB_DIR is not set, or the server data in it cannot be read or written."; break;
    case RC_BUF: t = "The buffer is too small for a query response."; break;
    default: t = "Unknown return code."; break;
    }
    char b[200];
    snprintf(b, sizeof b, "ANS%04dE (RC%d) %s", rc, rc, t);
    put16(msg, sizeof b, b);
    return RC_OK;
}

short tsmInitEx(uint32_t* handleP, TsmInitIn* in, TsmInitOut* out) {
    if (!handleP || !in) return RC_NULL;
    *handleP = 0;
    std::lock_guard<std::mutex> lk(M);
    const char* d = getenv("TSM_STUB_DIR");
    if (!d || !*d) return RC_DIR;
    std::string conf = in->configfile && *in->configfile ? u8(in->configfile) : envConfig;
    std::map<std::string, std::string> opt, nodes, cmd;
    std::string o = u8(in->options);
    for (size_t a = 0, b; (a = o.find_first_not_of(" \t", a)) != std::string::npos; a = b) {   // "-key=value" init options
        b = o.find_first_of(" \t", a);
        std::string tok = o.substr(a, b == std::string::npos ? b : b - a);
        size_t eq = tok.find('=');
        if (tok[0] == '-' && eq != std::string::npos) cmd[upper(tok.substr(1, eq - 1))] = tok.substr(eq + 1);
    }
    if (!conf.empty()) readKeyValues(conf, opt, true);
    for (auto& p : cmd) opt[p.first] = p.second;
    readKeyValues(std::string(d) + "/nodes", nodes, false);
    auto find = [&](const std::string& n) -> const std::pair<const std::string, std::string>* {
        for (auto& p : nodes) if (upper(p.first) == upper(n)) return &p;
        return nullptr;
    };
    std::string user = u8(in->userNameP), pw = u8(in->userPasswordP), as = opt["ASNODE"];
    if (user.empty()) { user = u8(in->clientNodeNameP); pw = u8(in->clientPasswordP); }
    if (!user.empty()) {
        auto n = find(user);
        if (!n || n->second != pw) return RC_AUTH;
        user = n->first;
    } else if (upper(opt["PASSWORDACCESS"]) == "GENERATE") {   // a registered node is taken as it is
        auto n = find(as.empty() ? opt["NODENAME"] : as);
        if (!n) return RC_AUTH;
        user = n->first;
    } else {
        return RC_AUTH;
    }
    Sess s;
    s.node = user;
    if (!as.empty()) {   // the session acts for the -asnode= node
        auto n = find(as);
        if (!n) return RC_AUTH;
        s.node = n->first;
    }
    s.owner = in->clientOwnerNameP && *in->clientOwnerNameP ? u8(in->clientOwnerNameP) : user;
    s.host = opt["TCPSERVERADDRESS"].empty() ? "localhost" : opt["TCPSERVERADDRESS"];
    int port = atoi(opt["TCPPORT"].c_str());
    s.port = port > 0 && port < 65536 ? (uint16_t)port : 1500;
    s.conf = conf;
    uint32_t h = nextHandle++;
    sessions[h] = s;
    *handleP = h;
    if (out) {
        out->userNameAuthorities = 0; out->infoRC = 0;
        put16(out->adsmServerName, 65, SERVER);
        out->serverVer = 8; out->serverRel = 1; out->serverLev = 0; out->serverSubLev = 0;
    }
    return RC_OK;
}

short tsmQuerySessInfo(uint32_t h, TsmSessionInfo* i) {
    SESSION(h);
    if (!i) return RC_NULL;
    uint16_t v = i->stVersion;
    memset(i, 0, sizeof *i);
    i->stVersion = v;
    put16(i->serverHost, 65, s.host);
    i->serverPort = s.port;
    i->serverDate = i->polActDate = now();
    put16(i->serverType, 33, "TSM stand-in");
    i->serverVer = 8; i->serverRel = 1;
    put16(i->nodeType, 17, "Linux");
    i->fsdelim = i->hldelim = u'/';
    i->archDel = i->backDel = 1;
    i->maxBytesPerTxn = 25600; i->maxObjPerTxn = 4096;
    put16(i->id, 65, s.node);
    put16(i->owner, 65, s.owner);
    put16(i->confFile, 1280, s.conf);
    put16(i->domainName, 31, MC); put16(i->policySetName, 31, MC); put16(i->dfltMCName, 31, MC);
    i->gpBackRetn = 30; i->gpArchRetn = 365;
    put16(i->adsmServerName, 65, SERVER);
    return RC_OK;
}

short tsmTerminate(uint32_t h) {
    std::lock_guard<std::mutex> lk(M);
    auto it = sessions.find(h);
    if (it == sessions.end()) return RC_HANDLE;
    endGet(it->second);
    sessions.erase(it);
    return RC_OK;
}

short tsmRegisterFS(uint32_t h, RegFSData* r) {
    SESSION(h);
    if (!r || !r->fsName || !*r->fsName) return RC_NULL;
    std::string fs = u8(r->fsName);
    DirLock lock;
    if (!refresh()) return RC_DIR;
    if (hasFs(s.node, fs)) return RC_FS_EXISTS;
    S.fss.push_back({s.node, fs});
    return save() ? RC_OK : RC_DIR;
}

short tsmBeginTxn(uint32_t h) {
    SESSION(h);
    endTxn(s);   // a transaction left open by a failed caller is dropped
    s.txn = true;
    return RC_OK;
}

short tsmEndTxn(uint32_t h, uint8_t vote, uint16_t* reason) {
    SESSION(h);
    if (reason) *reason = 0;
    if (!s.txn) return RC_STATE;
    short rc = vote == 1 ? commit(s) : (short)RC_OK;   // any other vote drops what the transaction holds
    endTxn(s);
    if (rc && reason) *reason = (uint16_t)rc;
    return rc;
}

short tsmBindMC(uint32_t h, ObjectName* n, int sendType, ManagementClassBindingKey* k) {
    (void)sendType;
    SESSION(h);
    (void)s;
    if (!n || !k) return RC_NULL;
    put16(k->mcName, 31, MC);
    k->backup_cg_exists = k->archive_cg_exists = 1;
    put16(k->backup_copy_dest, 31, "BACKUPPOOL");
    put16(k->archive_copy_dest, 31, "ARCHIVEPOOL");
    return RC_OK;
}

short tsmSendObj(uint32_t h, int sendType, void* sendBuff, ObjectName* n, ObjectAttributes* a, DataBlk* d) {
    (void)sendBuff;
    SESSION(h);
    if (!n || (d && d->numBytes && !d->bufferPtr)) return RC_NULL;
    if (!s.txn || s.sending) return RC_STATE;
    if (sendType < 0 || sendType > 3) return RC_TYPE;   // Backup, Archive and their mount-wait forms
    if (!refresh()) return RC_DIR;
    Obj o;
    o.kind = sendType % 2 ? 'A' : 'B';
    o.node = s.node; o.fs = u8(n->fs, 1025); o.hl = u8(n->hl, 1025); o.ll = u8(n->ll, 257); o.objType = n->objType;
    if (!hasFs(o.node, o.fs)) return RC_NO_FS;
    if (a) { o.owner = u8(a->owner, 65); o.mc = u8(a->mcNameP); }
    if (o.mc.empty()) o.mc = MC;
    s.cur = o;
    s.curData.clear();
    if (d && d->numBytes) s.curData.append((const char*)d->bufferPtr, d->numBytes);
    s.sending = true;
    return RC_OK;
}

short tsmSendData(uint32_t h, DataBlk* d) {
    SESSION(h);
    if (!d || (d->numBytes && !d->bufferPtr)) return RC_NULL;
    if (!s.sending) return RC_STATE;
    s.curData.append((const char*)d->bufferPtr, d->numBytes);
    return RC_OK;
}

short tsmEndSendObj(uint32_t h) {
    SESSION(h);
    if (!s.sending) return RC_STATE;
    s.newObjs.push_back(s.cur);
    s.newData.push_back(std::move(s.curData));
    s.curData.clear();
    s.sending = false;
    return RC_OK;
}

short tsmDeleteObj(uint32_t h, int type, TsmDeleteInfo info) {
    SESSION(h);
    if (!s.txn) return RC_STATE;
    if (type != 0 && type != 2) return RC_TYPE;   // Archive and BackupId, by object id
    uint64_t id = id64(type == 0 ? info.archiveInfo.objectId : info.backupIDInfo.objectId);
    if (!refresh()) return RC_DIR;
    Obj* o = findObj(id, type == 0 ? 'A' : 'B', s.node);
    if (!o) return RC_NO_MATCH;
    if (o->held) return RC_HELD;
    s.dels.push_back(id);
    return RC_OK;
}

short tsmBeginQuery(uint32_t h, int queryType, void* buf) {
    SESSION(h);
    if (!buf) return RC_NULL;
    std::string fs, hl, ll, owner, descr;
    int type, states = 0xFF;
    char kind;
    if (queryType == 1) {   // Backup
        auto q = (const QueryBackupData*)buf;
        if (!q->objName) return RC_NULL;
        fs = u8(q->objName->fs, 1025); hl = u8(q->objName->hl, 1025); ll = u8(q->objName->ll, 257); type = q->objName->objType;
        owner = q->owner ? u8(q->owner) : ""; states = q->objState; kind = 'B';
    } else if (queryType == 0) {   // Archive
        auto q = (const QueryArchiveData*)buf;
        if (!q->objName) return RC_NULL;
        fs = u8(q->objName->fs, 1025); hl = u8(q->objName->hl, 1025); ll = u8(q->objName->ll, 257); type = q->objName->objType;
        owner = q->owner ? u8(q->owner) : ""; descr = q->descr ? u8(q->descr) : ""; kind = 'A';
    } else {
        return RC_TYPE;
    }
    if (!refresh()) return RC_DIR;
    s.query = true; s.qres.clear(); s.qpos = 0; s.qtype = queryType;
    for (auto& o : S.objs)
        if (o.kind == kind && o.node == s.node && o.objType == type && (kind == 'A' || (o.state & states)) && wild(fs.c_str(), o.fs.c_str()) &&
            wild(hl.c_str(), o.hl.c_str()) && wild(ll.c_str(), o.ll.c_str()) && (owner.empty() || wild(owner.c_str(), o.owner.c_str())) &&
            (descr.empty() || wild(descr.c_str(), "")))
            s.qres.push_back(o);
    return s.qres.empty() ? RC_NO_MATCH : RC_OK;
}

short tsmGetNextQObj(uint32_t h, DataBlk* b) {
    SESSION(h);
    if (!b) return RC_NULL;
    if (!s.query) return RC_STATE;
    if (s.qres.empty()) return RC_NO_MATCH;
    if (s.qpos >= s.qres.size()) return RC_FINISHED;   // the buffer keeps the last response
    if (!b->bufferPtr) return RC_NULL;
    const Obj& o = s.qres[s.qpos];
    Struct160 order{0, 0, 0, (uint32_t)(o.id >> 32), (uint32_t)o.id};
    if (s.qtype == 1) {
        if (b->bufferLen < sizeof(QryRespBackupData)) return RC_BUF;
        auto r = (QryRespBackupData*)b->bufferPtr;
        uint16_t v = r->stVersion;
        memset(r, 0, sizeof *r);
        r->stVersion = v;
        put16(r->objName.fs, 1025, o.fs); put16(r->objName.hl, 1025, o.hl); put16(r->objName.ll, 257, o.ll);
        r->objName.objType = (uint8_t)o.objType; r->objName.dirDelimiter = u'/';
        r->copyGroup = 1;
        put16(r->mcName, 31, o.mc); put16(r->owner, 65, o.owner);
        r->objId = s64(o.id); r->objState = (uint8_t)o.state; r->insDate = o.ins;
        r->restoreOrderExt = order; r->sizeEstimate = s64(o.size); r->fsID = fsId(o.node, o.fs);
        b->numBytes = sizeof *r;
    } else {
        if (b->bufferLen < sizeof(QryRespArchiveData)) return RC_BUF;
        auto r = (QryRespArchiveData*)b->bufferPtr;
        uint16_t v = r->stVersion;
        memset(r, 0, sizeof *r);
        r->stVersion = v;
        put16(r->objName.fs, 1025, o.fs); put16(r->objName.hl, 1025, o.hl); put16(r->objName.ll, 257, o.ll);
        r->objName.objType = (uint8_t)o.objType;
        r->copyGroup = 1;
        put16(r->mcName, 31, o.mc); put16(r->owner, 65, o.owner);
        r->objId = s64(o.id); r->insDate = o.ins;
        r->restoreOrderExt = order; r->sizeEstimate = s64(o.size); r->objHeld = o.held ? 1 : 0;
        b->numBytes = sizeof *r;
    }
    s.qpos++;
    return RC_MORE;
}

short tsmEndQuery(uint32_t h) {
    SESSION(h);
    if (!s.query) return RC_STATE;
    s.query = false; s.qres.clear();
    return RC_OK;
}

short tsmBeginGetData(uint32_t h, uint8_t mountWait, int getType, GetList* l) {
    (void)mountWait;
    SESSION(h);
    if (!l || (l->numObjId && !l->objId)) return RC_NULL;
    if (getType != 0 && getType != 1) return RC_TYPE;   // Backup, Archive
    endGet(s);   // a get left open by a failed caller is dropped
    s.get = true;
    s.gkind = getType ? 'A' : 'B';
    for (uint32_t i = 0; i < l->numObjId; i++) s.gids.push_back(id64(l->objId[i]));
    return RC_OK;
}

short tsmGetObj(uint32_t h, Struct64* objId, DataBlk* b) {
    SESSION(h);
    if (!objId || !b) return RC_NULL;
    if (!s.get || s.f) return RC_STATE;
    uint64_t id = id64(*objId);
    if (std::find(s.gids.begin(), s.gids.end(), id) == s.gids.end()) return RC_NO_MATCH;
    if (!refresh()) return RC_DIR;
    Obj* o = findObj(id, s.gkind, s.node);
    if (!o) return RC_NO_MATCH;
    s.f = fopen(dataPath(id).c_str(), "rb");
    if (!s.f) return RC_DIR;
    s.left = o->size;
    return fill(s, b);
}

short tsmGetData(uint32_t h, DataBlk* b) {
    SESSION(h);
    if (!b) return RC_NULL;
    if (!s.f) return RC_STATE;
    return fill(s, b);   // after the end: 121 with numBytes 0
}

short tsmEndGetObj(uint32_t h) {
    SESSION(h);
    if (!s.f) return RC_STATE;
    fclose(s.f);
    s.f = nullptr;
    return RC_OK;
}

short tsmEndGetData(uint32_t h) {
    SESSION(h);
    if (!s.get) return RC_STATE;
    endGet(s);
    return RC_OK;
}

short tsmRetentionEvent(tsmRetentionEventIn_t* in, tsmRetentionEventOut_t* out) {
    (void)out;
    if (!in) return RC_NULL;
    SESSION(in->tsmHandle);
    if (in->eventType != 1 && in->eventType != 2) return RC_TYPE;   // hold, release
    if (in->objList.numObjId && !in->objList.objId) return RC_NULL;
    DirLock lock;
    if (!refresh()) return RC_DIR;
    std::vector<Obj*> objs;
    for (uint32_t i = 0; i < in->objList.numObjId; i++) {
        Obj* o = findObj(id64(in->objList.objId[i]), 'A', s.node);
        if (!o) return RC_NO_MATCH;
        objs.push_back(o);
    }
    for (Obj* o : objs) o->held = in->eventType == 1;
    return save() ? RC_OK : RC_DIR;
}

}  // extern "C"

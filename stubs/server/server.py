# Local stand-in for the remote services the program talks to: the speech API
# (/v1/...), the voice catalogue, the per-machine key history and the licence
# server. Speech is made with espeak-ng and encoded to MP3 with lame.
# Usage: python3 server.py [PORT]   (or STUB_PORT=PORT; default 8765)
import base64, datetime, email.utils, json, os, re, subprocess, sys, tempfile, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
PORT = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("STUB_PORT", "8765"))
BASE = "http://127.0.0.1:%d" % PORT
with open(os.path.join(HERE, "keys.json")) as f:
    LIMITS = json.load(f)
VOICES_FILE = os.path.join(HERE, "voices.json")
with open(VOICES_FILE) as f:
    VOICES = {v["voice_id"]: v for v in json.load(f)}
VOICES_MTIME = int(os.path.getmtime(VOICES_FILE))
START = int(time.time())
RESET = START + 30 * 86400
LOCK = threading.Lock()
COUNT = {k: 0 for k in LIMITS}            # characters spoken per key
LAST_USED = {k: START for k in LIMITS}
DELETED = {k: set() for k in LIMITS}      # voices removed from each key's account
HISTORY_MTIME = START
SAMPLE = "Hello, this is a short sample of my voice."


def plain_text(s):
    s = re.sub(r"<[^>]+>", "", s or "")
    for a, b in (("&amp;", "&"), ("&lt;", "<"), ("&gt;", ">"), ("&quot;", '"'), ("&apos;", "'")):
        s = s.replace(a, b)
    return s.strip()


def iso(ts):
    return datetime.datetime.fromtimestamp(ts, datetime.timezone.utc).isoformat()


def speak(text, voice, speed=1.0, ssml=False):
    rate = max(80, min(450, int(175 * speed)))
    with tempfile.TemporaryDirectory() as d:
        wav, mp3 = os.path.join(d, "a.wav"), os.path.join(d, "a.mp3")
        cmd = ["espeak-ng", "-v", voice, "-s", str(rate), "-w", wav, "--stdin"]
        subprocess.run(cmd + (["-m"] if ssml else []), input=text.encode(), check=True)
        subprocess.run(["lame", "--quiet", wav, mp3], check=True)
        with open(mp3, "rb") as f:
            return f.read()


def subscription(key):
    return {"tier": "stub", "character_limit": LIMITS[key], "character_count": COUNT[key],
            "next_character_count_reset_unix": RESET}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, code, body=b"", ctype="application/json", last_mod=None):
        if not isinstance(body, bytes):
            body = json.dumps(body, separators=(",", ":")).encode()
        self.send_response(code)
        if last_mod is not None:
            self.send_header("Last-Modified", email.utils.formatdate(last_mod, usegmt=True))
        if code != 304:
            self.send_header("Content-Type", ctype)
            self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if self.command != "HEAD" and code != 304:
            self.wfile.write(body)

    def error(self, code, status, message):
        self.reply(code, {"detail": {"status": status, "message": message}})

    def conditional(self, body, last_mod):
        ims = self.headers.get("If-Modified-Since")
        if ims:
            try:
                if email.utils.parsedate_to_datetime(ims).timestamp() >= last_mod:
                    return self.reply(304, last_mod=last_mod)
            except (TypeError, ValueError):
                pass
        self.reply(200, body, last_mod=last_mod)

    def api_key(self):
        key = self.headers.get("xi-api-key")
        if key not in LIMITS:
            self.error(401, "invalid_api_key", "Missing or unknown API key.")
            return None
        return key

    def body(self):
        n = int(self.headers.get("Content-Length") or 0)
        return self.rfile.read(n) if n else b""

    def do_HEAD(self):
        self.do_GET()

    def do_GET(self):
        p = self.path.split("?")[0]
        if p == "/voices/voice_list.json":
            voices = [{"voice_id": v["voice_id"], "name": v["name"], "language": v["language"],
                       "gender": v["gender"], "preview_url": "%s/preview/%s.mp3" % (BASE, v["voice_id"]),
                       "description": v["description"]} for v in VOICES.values()]
            doc = {"version": "1.0", "last_updated": iso(VOICES_MTIME), "voices": voices}
            return self.conditional(json.dumps(doc, indent=2).encode(), VOICES_MTIME)
        m = re.fullmatch(r"/preview/([^/]+)\.mp3", p)
        if m:
            v = VOICES.get(m.group(1))
            if not v:
                return self.error(404, "voice_not_found", "No such voice.")
            return self.reply(200, speak(SAMPLE, v["espeak"]), "audio/mpeg")
        if re.fullmatch(r"/tts/api/[^/]+/api_history\.json", p):
            with LOCK:
                hist = [{"apiKey": k, "remainingChars": LIMITS[k] - COUNT[k], "resetDate": RESET,
                         "lastUsed": iso(LAST_USED[k])} for k in LIMITS]
                mod = HISTORY_MTIME
            return self.conditional(json.dumps(hist, indent=2).encode(), mod)
        if p in ("/v1/user", "/v1/user/subscription"):
            key = self.api_key()
            if key:
                with LOCK:
                    sub = subscription(key)
                if p == "/v1/user":
                    sub = {"user_id": "stub_user_" + key[-8:], "first_name": "Stub", "subscription": sub}
                self.reply(200, sub)
            return
        self.error(404, "not_found", "Unknown path.")

    def do_POST(self):
        global HISTORY_MTIME
        p, raw = self.path.split("?")[0], self.body()
        if p == "/tts/login":
            return self.reply(403, {"success": False,
                                    "message": "Licence refused: no valid licence for this machine."})
        m = re.fullmatch(r"/v1/text-to-speech/([^/]+)", p)
        if not m:
            return self.error(404, "not_found", "Unknown path.")
        key = self.api_key()
        if not key:
            return
        voice = VOICES.get(m.group(1))
        if not voice:
            return self.error(404, "voice_not_found", "A voice with that ID was not found.")
        try:
            req = json.loads(raw)
            text = req["text"]
            speed = float((req.get("voice_settings") or {}).get("speed", 1.0))
        except (ValueError, KeyError, TypeError, AttributeError):
            return self.error(400, "invalid_request", "Body must be JSON with a text field.")
        plain = plain_text(text)
        if not plain:
            return self.error(400, "empty_text", "Nothing to speak.")
        with LOCK:
            left = LIMITS[key] - COUNT[key]
            if len(plain) <= left:
                COUNT[key] += len(plain)   # reserved now, given back if synthesis fails
        if len(plain) > left:
            return self.error(401, "quota_exceeded", "This request needs %d characters but "
                              "only %d remain on this key." % (len(plain), left))
        try:
            audio = speak(text, voice["espeak"], speed, ssml=True)
        except (OSError, subprocess.CalledProcessError) as e:
            with LOCK:
                COUNT[key] -= len(plain)
            return self.error(500, "synthesis_failed", str(e))
        with LOCK:
            LAST_USED[key] = now = int(time.time())
            HISTORY_MTIME = max(now, HISTORY_MTIME + 1)   # each change gets a newer date
        self.reply(200, {"audio_base64": base64.b64encode(audio).decode(),
                         "characters": len(plain), "voice_id": voice["voice_id"]})

    def do_DELETE(self):
        self.body()
        m = re.fullmatch(r"/v1/voices/([^/]+)", self.path.split("?")[0])
        if not m:
            return self.error(404, "not_found", "Unknown path.")
        key = self.api_key()
        if not key:
            return
        vid = m.group(1)
        with LOCK:
            gone = vid not in VOICES or vid in DELETED[key]
            DELETED[key].add(vid)
        if gone:
            return self.error(400, "voice_does_not_exist", "A voice with ID %s does not exist." % vid)
        self.reply(200, {"status": "ok"})


if __name__ == "__main__":
    print("Serving on %s" % BASE, file=sys.stderr)
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()

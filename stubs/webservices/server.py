#!/usr/bin/env python3
"""Stand-in for the web services the program calls: the video search feed, thumbnails, video info,
video streams and the MP3 service. It works on the small catalog in catalog.json, is reached as an
HTTP proxy (http_proxy and https_proxy point at it) and answers https through CONNECT with a
certificate for the host, signed by a CA it makes in its state folder.

    python3 server.py [--port 8642] [--rate 262144] [--state DIR]

--rate is the bytes per second at which a stream or an MP3 is sent.
"""
import argparse, hashlib, json, os, socket, ssl, struct, subprocess, sys, threading, time, zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, unquote, urlsplit
from xml.sax.saxutils import escape, quoteattr

HERE = os.path.dirname(os.path.abspath(__file__))
CATALOG = {v["id"]: v for v in json.load(open(os.path.join(HERE, "catalog.json")))}
SECRET = "stand-in"
CHUNK = 16384
args = None
cert_lock = threading.Lock()


def mp3_hash(video_id):
    return hashlib.sha1((SECRET + video_id).encode()).hexdigest()[:32]


def stream_bytes(key, start, end):
    """The bytes start..end-1 of a stream: the same for the same key on every request."""
    out, block = bytearray(), start // 32
    while block * 32 < end:
        out += hashlib.sha256(("%s:%d" % (key, block)).encode()).digest()
        block += 1
    return bytes(out[start % 32:start % 32 + end - start])


def thumbnail(video_id, frame):
    """An 80x60 PNG: a colour of the video with a band that moves with the frame."""
    r, g, b = hashlib.md5(video_id.encode()).digest()[:3]
    rows = []
    for y in range(60):
        band = frame * 15 <= y < frame * 15 + 15
        pixel = bytes((255 - r, 255 - g, 255 - b)) if band else bytes((r, g, b))
        rows.append(b"\x00" + pixel * 80)
    chunk = lambda kind, data: struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", 80, 60, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(b"".join(rows))) + chunk(b"IEND", b""))


def search_feed(query, start, count):
    words = query.lower().split()
    hits = [v for v in CATALOG.values() if all(w in (v["title"] + " " + v["description"]).lower() for w in words)]
    entries = []
    for v in hits[start - 1:start - 1 + count]:
        thumbs = "".join("<media:thumbnail url=%s width='80' height='60'/>" % quoteattr("http://i.ytimg.com/vi/%s/%d.png" % (v["id"], n)) for n in range(5))
        contents = ("<media:content url=%s yt:format='5' type='application/x-shockwave-flash'/>" % quoteattr("http://www.youtube.com/v/" + v["id"])
                    + "<media:content url=%s yt:format='6' type='video/3gpp'/>" % quoteattr("rtsp://v1.cache.example/%s/0/0/video.3gp" % v["id"]))
        entries.append("<entry><id>tag:youtube.com,2008:video:%s</id><title>%s</title><media:group><media:description type='plain'>%s</media:description>%s%s<yt:duration seconds='%d'/></media:group></entry>"
                       % (v["id"], escape(v["title"]), escape(v["description"]), contents, thumbs, v["seconds"]))
    return ("<?xml version='1.0' encoding='UTF-8'?><feed xmlns='http://www.w3.org/2005/Atom' xmlns:media='http://search.yahoo.com/mrss/' "
            "xmlns:yt='http://gdata.youtube.com/schemas/2007'><title>Videos matching: %s</title>%s</feed>" % (escape(query), "".join(entries)))


def video_info(video_id):
    v = CATALOG.get(video_id)
    if v is None:
        return "status=fail&errorcode=150&reason=" + quote("This video is unavailable.")
    entries = []
    for itag in v["formats"]:
        url = "http://r1.googlevideo.com/videoplayback?id=%s&itag=%s&sig=%s" % (v["id"], itag, hashlib.sha1((v["id"] + itag).encode()).hexdigest()[:16])
        entries.append("url=%s&fallback_host=tc.v1.cache.example&itag=%s" % (quote(url, safe=""), itag))
    return "status=ok&title=%s&url_encoded_fmt_stream_map=%s" % (quote(v["title"]), quote(",".join(entries), safe=""))


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    tls_host = None

    def log_message(self, format, *values):
        sys.stderr.write("web services stand-in: %s\n" % (format % values))

    def head(self, code, kind, length, headers=()):
        """The response line and headers; every connection closes after its response."""
        self.send_response(code)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(length))
        self.send_header("Connection", "close")
        self.send_header("Proxy-Connection", "close")
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.close_connection = True

    def send(self, code, body, kind="text/plain", headers=()):
        data = body.encode() if isinstance(body, str) else body
        self.head(code, kind, len(data), headers)
        self.wfile.write(data)

    def do_CONNECT(self):
        host = self.path.split(":")[0]
        self.send_response(200, "Connection established")
        self.end_headers()
        self.wfile.flush()
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(*host_certificate(host))
        try:
            self.connection = context.wrap_socket(self.connection, server_side=True)
        except (ssl.SSLError, OSError) as e:
            self.log_message("TLS to %s failed: %s", host, e)
            self.close_connection = True
            return
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb")
        self.tls_host = host
        self.close_connection = False
        while not self.close_connection:
            self.handle_one_request()

    def do_GET(self):
        url = urlsplit(self.path)
        host = self.tls_host or url.hostname or self.headers.get("Host", "").split(":")[0]
        query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        route = (host, url.path)
        try:
            if route == ("gdata.youtube.com", "/feeds/api/videos"):
                self.send(200, search_feed(query.get("q", ""), max(1, int(query.get("start-index", "1"))), int(query.get("max-results", "25"))), "application/atom+xml")
            elif host == "i.ytimg.com" and url.path.startswith("/vi/"):
                _, _, video_id, name = url.path.split("/")
                if video_id not in CATALOG:
                    return self.send(404, "no such video")
                self.send(200, thumbnail(video_id, int(name.split(".")[0]) % 4), "image/png")
            elif route == ("www.youtube.com", "/get_video_info"):
                self.send(200, video_info(query.get("video_id", "")), "application/x-www-form-urlencoded")
            elif route == ("r1.googlevideo.com", "/videoplayback"):
                v = CATALOG.get(query.get("id"))
                if v is None or query.get("itag") not in v["formats"]:
                    return self.send(404, "no such stream")
                self.stream("%s:%s" % (v["id"], query["itag"]), v["formats"][query["itag"]], "video/mp4")
            elif route == ("www.youtube-mp3.org", "/api/pushItem/"):
                self.send(200, query.get("item", "").rsplit("%3D", 1)[-1] if query.get("item") else "")
            elif route == ("www.youtube-mp3.org", "/api/itemInfo/"):
                v = CATALOG.get(query.get("video_id"))
                if v is None:
                    return self.send(200, 'info = { "status" : "fail" };')
                self.send(200, 'info = { "title" : %s,  "length" : "%d",  "status" : "serving",  "h" : "%s" };' % (json.dumps(v["title"]), v["seconds"], mp3_hash(v["id"])))
            elif route == ("www.youtube-mp3.org", "/get"):
                v = CATALOG.get(query.get("video_id"))
                if v is None or query.get("h") != mp3_hash(v["id"]):
                    return self.send(403, "wrong hash")
                self.stream("%s:mp3" % v["id"], v["mp3"], "audio/mpeg")
            else:
                self.send(404, "unknown service %s%s" % (host, url.path))
        except (ConnectionError, ssl.SSLError, BrokenPipeError):
            self.close_connection = True

    def stream(self, key, size, kind):
        """Sends the stream from the Range start at the set rate."""
        start = 0
        spec = self.headers.get("Range", "")
        if spec.startswith("bytes="):
            start = int(spec[6:].split("-")[0] or 0)
        if start >= size:
            return self.send(416, "", headers=[("Content-Range", "bytes */%d" % size)])
        self.head(206 if spec else 200, kind, size - start, [("Content-Range", "bytes %d-%d/%d" % (start, size - 1, size))] if spec else [])
        position = start
        while position < size:
            end = min(size, position + CHUNK)
            self.wfile.write(stream_bytes(key, position, end))
            self.wfile.flush()
            position = end
            time.sleep(CHUNK / args.rate)


def host_certificate(host):
    """The certificate and key for host, signed by the state folder's CA (made on first use)."""
    with cert_lock:
        crt, key = os.path.join(args.state, host + ".crt"), os.path.join(args.state, host + ".key")
        if not os.path.exists(crt):
            run = lambda *cmd: subprocess.run(cmd, check=True, capture_output=True)
            run("openssl", "req", "-newkey", "rsa:2048", "-nodes", "-keyout", key, "-out", crt + ".csr", "-subj", "/CN=" + host)
            ext = crt + ".ext"
            open(ext, "w").write("subjectAltName=DNS:%s\nbasicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\n" % host)
            run("openssl", "x509", "-req", "-in", crt + ".csr", "-CA", os.path.join(args.state, "ca.crt"), "-CAkey", os.path.join(args.state, "ca.key"),
                "-CAcreateserial", "-days", "825", "-sha256", "-extfile", ext, "-out", crt)
        return crt, key


def main():
    global args
    parser = argparse.ArgumentParser(description=__doc__.split("\n")[0])
    parser.add_argument("--port", type=int, default=int(os.environ.get("WEBSERVICES_PORT", 8642)))
    parser.add_argument("--rate", type=int, default=int(os.environ.get("WEBSERVICES_RATE", 262144)))
    parser.add_argument("--state", default=os.path.join(HERE, "state"))
    args = parser.parse_args()
    os.makedirs(args.state, exist_ok=True)
    if not os.path.exists(os.path.join(args.state, "ca.crt")):
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650", "-subj", "/CN=EltaDor web services stand-in CA",
                        "-keyout", os.path.join(args.state, "ca.key"), "-out", os.path.join(args.state, "ca.crt")], check=True, capture_output=True)
    host_certificate("gdata.youtube.com")
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.daemon_threads = True
    print("web services stand-in on 127.0.0.1:%d, CA %s" % (args.port, os.path.join(args.state, "ca.crt")), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

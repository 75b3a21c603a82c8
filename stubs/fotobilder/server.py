# Stand-in for the LiveJournal pictures server (FotoBilder "simple" interface), which can't be had
# here: lets FBDotNet's FBClient run. Modes GetChallenges, GetGals, CreateGals and UploadPic for one
# user; X-FB-Auth is "crp:challenge:md5(challenge + md5(password))" with each challenge used once.
# Galleries and pictures are kept in memory; pictures are served back at the URL UploadPic answers.
# Usage: python3 server.py --port P --user U --password W
import argparse, hashlib, secrets, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import quote, unquote, urlsplit
from xml.sax.saxutils import escape

md5 = lambda b: hashlib.md5(b).hexdigest()
lock = threading.Lock()
challenges, galleries, pictures = set(), {}, {}  # galleries: id -> [name, date]; pictures: path -> bytes


class FBError(Exception):
    pass


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, code, body, ctype="text/xml"):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        path = urlsplit(self.path).path
        if path in pictures:
            return self.answer(200, pictures[path], "image/jpeg")
        if path.startswith("/gallery/"):  # the gallery's page: its pictures' URLs, one a line
            with lock:
                urls = [self.base() + p for p in pictures if p.startswith("/pic/%s/" % path[9:])]
            return self.answer(200, "\n".join(urls).encode(), "text/plain")
        if path != "/interface/simple":
            return self.answer(404, b"not found", "text/plain")
        self.simple(b"")

    def do_PUT(self):
        self.simple(self.rfile.read(int(self.headers.get("Content-Length") or 0)))

    def simple(self, body):
        h = self.headers
        mode = h.get("X-FB-Mode", "")
        try:
            if h.get("X-FB-User") != args.user:
                raise FBError(103, "Unknown user")
            if mode == "GetChallenges":
                new = [secrets.token_hex(16) for _ in range(int(h.get("X-FB-GetChallenges.Qty", "1")))]
                with lock:
                    challenges.update(new)
                inner = "".join("<Challenge>%s</Challenge>" % c for c in new)
            else:
                self.check_auth(h.get("X-FB-Auth"))
                if mode not in ("GetGals", "CreateGals", "UploadPic"):
                    raise FBError(202, "Invalid mode")
                inner = getattr(self, mode.lower())(h, body)
            xml = "<%sResponse>%s</%sResponse>" % (mode, inner, mode)
        except FBError as e:
            xml = '<Error code="%d">%s</Error>' % (e.args[0], escape(e.args[1]))
        self.answer(200, ('<?xml version="1.0" encoding="UTF-8"?>\n<FBResponse>%s</FBResponse>' % xml).encode())

    def check_auth(self, auth):
        parts = (auth or "").split(":")
        if len(parts) != 3 or parts[0] != "crp":
            raise FBError(301, "No auth specified")
        with lock:
            known = parts[1] in challenges
            challenges.discard(parts[1])
        if not known or parts[2] != md5((parts[1] + md5(args.password.encode())).encode()):
            raise FBError(302, "Invalid auth")

    def base(self):
        return "http://127.0.0.1:%d" % args.port

    def getgals(self, h, body):
        with lock:
            gals = sorted(galleries.items())
        return "".join('<Gal id="%d" sortorder="%d"><Name>%s</Name><Sec>255</Sec><Date>%s</Date>'
                       '<TimeUpdate>%s</TimeUpdate><URL>%s/gallery/%d</URL></Gal>'
                       % (i, i, escape(n), d, d, self.base(), i) for i, (n, d) in gals)

    def creategals(self, h, body):
        out = ""
        for k in range(int(h.get("X-FB-CreateGals.Gallery._size", "0"))):
            name = unquote(h.get("X-FB-CreateGals.Gallery.%d.GalName" % k) or "")
            if not name:
                raise FBError(212, "Missing required argument: GalName")
            with lock:
                i = len(galleries) + 1
                galleries[i] = [name, time.strftime("%Y-%m-%d %H:%M:%S")]
            out += "<Gallery><GalID>%d</GalID><GalName>%s</GalName><GalURL>%s/gallery/%d</GalURL></Gallery>" % (
                i, escape(name), self.base(), i)
        return out

    def uploadpic(self, h, body):
        if h.get("X-FB-UploadPic.ImageLength") != str(len(body)):
            raise FBError(213, "Invalid image for upload: length does not match")
        if h.get("X-FB-UploadPic.MD5") != md5(body):
            raise FBError(213, "Invalid image for upload: MD5 does not match")
        gal = int(h.get("X-FB-UploadPic.Gallery.0.GalID", "0"))
        if gal and gal not in galleries:
            raise FBError(211, "Invalid argument: GalID")
        name = h.get("X-FB-UploadPic.Meta.Filename") or "picture"
        with lock:
            i = len(pictures) + 1
            path = "/pic/%d/%d/%s" % (gal, i, quote(name))
            pictures[path] = body
        return "<PicID>%d</PicID><URL>%s%s</URL>" % (i, self.base(), path)


p = argparse.ArgumentParser()
p.add_argument("--port", type=int, required=True)
p.add_argument("--user", required=True)
p.add_argument("--password", required=True)
args = p.parse_args()
ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()

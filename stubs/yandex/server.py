"""Stand-in for the Yandex.Fotki API (http://api-fotki.yandex.ru) and Yandex's OAuth 2 pages, which
the service no longer offers: lets YandexAPI and AOAuthNET.OAuth2 run in tests.

Serves the service document as JSON at /api/me/, the album list as Atom pages of at most `limit`
entries linked by rel="next", album creation from a posted Atom entry (under the album that its
rel="album" link names), JPEG upload to an album's photos link (the file is kept under --root and
served at its f:img link) and an album's photo list.
/authorize grants a code at once and shows it; /token trades it for a token, which every API call
needs in "Authorization: OAuth <token>". Reached through http_proxy, so it accepts absolute-URI
request lines. --albums N starts with albums "Album 1".."Album N", album i nested in album i // 3.
"""
import argparse, json, os, re, secrets, time
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs
from xml.sax.saxutils import escape

ATOM, FOTKI = "http://www.w3.org/2005/Atom", "yandex:fotki"
codes, tokens, albums, photos = {}, set(), {}, {}


def now():
    return time.strftime("%Y-%m-%dT%H:%M:%SZ", time.gmtime())


def add_album(title, summary="", parent=None):
    aid = str(len(albums) + 1)
    albums[aid] = {"title": title, "summary": summary, "parent": parent, "updated": now(), "photos": []}
    return aid


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, status, body, ctype="application/atom+xml; charset=utf-8"):
        data = body.encode() if isinstance(body, str) else body
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def route(self):
        url = urlsplit(self.path)
        self.base = "http://" + (url.netloc or self.headers.get("Host", ""))
        self.api = self.base + "/api/users/me/"
        length = int(self.headers.get("Content-Length") or 0)
        self.body = self.rfile.read(length) if length else b""
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path == "/authorize":
            return self.authorize(query)
        if url.path == "/token":
            return self.token({k: v[0] for k, v in parse_qs(self.body.decode()).items()})
        m = re.fullmatch(r"/get/(\d+)/orig", url.path)
        if m and m.group(1) in photos:
            with open(photos[m.group(1)]["file"], "rb") as f:
                return self.reply(200, f.read(), "image/jpeg")
        auth = self.headers.get("Authorization", "")
        if not auth.startswith("OAuth ") or auth[6:] not in tokens:
            return self.reply(401, "Unauthorized: no valid OAuth token", "text/plain")
        if url.path == "/api/me/":
            return self.service_document()
        if url.path == "/api/users/me/albums/":
            return self.albums(query)
        m = re.fullmatch(r"/api/users/me/album/(\d+)/photos/", url.path)
        if m and m.group(1) in albums:
            return self.photos(m.group(1), query)
        self.reply(404, "Not found: " + url.path, "text/plain")

    do_GET = do_POST = route

    def authorize(self, query):
        if query.get("response_type") != "code" or not query.get("client_id"):
            return self.reply(400, "response_type=code and client_id are needed", "text/plain")
        code = str(secrets.randbelow(9000000) + 1000000)
        codes[code] = query["client_id"]
        self.reply(200, "<html><body>Confirmation code: <b id='code'>%s</b></body></html>" % code, "text/html")

    def token(self, form):
        code = form.get("code")
        if form.get("grant_type") != "authorization_code" or codes.pop(code, None) != form.get("client_id"):
            return self.reply(400, json.dumps({"error": "invalid_grant"}), "application/json")
        token = secrets.token_hex(16)
        tokens.add(token)
        self.reply(200, json.dumps({"access_token": token, "token_type": "bearer", "expires_in": 31536000}), "application/json")

    def service_document(self):
        if "json" not in self.headers.get("Accept", ""):
            return self.reply(406, "Only application/json is served here", "text/plain")
        coll = {name: {"href": self.api + path, "accept": "application/atom+xml; type=entry"}
                for name, path in (("album-list", "albums/"), ("photo-list", "photos/"), ("tag-list", "tags/"))}
        self.reply(200, json.dumps({"collections": coll}), "application/json")

    def album_entry(self, aid):
        a = albums[aid]
        link = self.api + "album/" + aid + "/"
        parent = '<link href="%salbum/%s/" rel="album"/>' % (self.api, a["parent"]) if a["parent"] else ""
        return ('<entry xmlns="%s" xmlns:f="%s"><id>urn:yandex:fotki:me:album:%s</id><title>%s</title>'
                '<summary>%s</summary><updated>%s</updated><link href="%s" rel="self"/><link href="%sphotos/" rel="photos"/>%s'
                '<f:image-count value="%d"/></entry>') % (ATOM, FOTKI, aid, escape(a["title"]), escape(a["summary"]),
                                                         a["updated"], link, link, parent, len(a["photos"]))

    def photo_entry(self, pid):
        p = photos[pid]
        return ('<entry xmlns="%s" xmlns:f="%s"><id>urn:yandex:fotki:me:photo:%s</id><title>%s</title>'
                '<published>%s</published><updated>%s</updated><link href="%sphoto/%s/" rel="self"/>'
                '<link href="%salbum/%s/" rel="album"/><f:img size="orig" href="%s/get/%s/orig"/></entry>') % (
            ATOM, FOTKI, pid, escape(p["title"]), p["published"], p["published"], self.api, pid, self.api, p["album"], self.base, pid)

    def feed(self, url, ids, entry, query):
        limit, offset = int(query.get("limit", 100)), int(query.get("offset", 0))
        page = ids[offset:offset + limit]
        nxt = '<link href="%s?limit=%d&amp;offset=%d" rel="next"/>' % (url, limit, offset + limit) if offset + limit < len(ids) else ""
        entries = "".join(entry(i) for i in page)
        self.reply(200, '<feed xmlns="%s"><id>%s</id><updated>%s</updated><link href="%s" rel="self"/>%s%s</feed>'
                   % (ATOM, url, now(), url, nxt, entries))

    def albums(self, query):
        if self.command == "GET":
            return self.feed(self.api + "albums/", list(albums), self.album_entry, query)
        try:
            entry = ET.fromstring(self.body)
        except ET.ParseError as e:
            return self.reply(400, "Bad Atom entry: %s" % e, "text/plain")
        title = entry.findtext("{%s}title" % ATOM, "").strip()
        if not title:
            return self.reply(400, "An album needs a title", "text/plain")
        link = entry.find("{%s}link[@rel='album']" % ATOM)
        parent = re.fullmatch(re.escape(self.api) + r"album/(\d+)/", link.get("href", "")) if link is not None else None
        if link is not None and (parent is None or parent.group(1) not in albums):
            return self.reply(400, "No such parent album", "text/plain")
        aid = add_album(title, entry.findtext("{%s}summary" % ATOM, "").strip(), parent and parent.group(1))
        self.reply(201, self.album_entry(aid))

    def photos(self, aid, query):
        if self.command == "GET":
            return self.feed(self.api + "album/" + aid + "/photos/", albums[aid]["photos"], self.photo_entry, query)
        if not self.headers.get("Content-Type", "").startswith("image/jpeg") or not self.body.startswith(b"\xff\xd8"):
            return self.reply(415, "Unsupported media: the photo must be a JPEG image", "text/plain")
        pid = str(len(photos) + 1)
        path = os.path.join(args.root, pid + ".jpg")
        with open(path, "wb") as f:
            f.write(self.body)
        photos[pid] = {"title": self.headers.get("Slug") or "Photo " + pid, "album": aid, "file": path, "published": now()}
        albums[aid]["photos"].append(pid)
        self.reply(201, self.photo_entry(pid))


if __name__ == "__main__":
    ap = argparse.ArgumentParser()
    ap.add_argument("--port", type=int, required=True)
    ap.add_argument("--root", default=".", help="folder for the uploaded files")
    ap.add_argument("--albums", type=int, default=0)
    args = ap.parse_args()
    for i in range(1, args.albums + 1):
        add_album("Album %d" % i, parent=str(i // 3) if i // 3 else None)
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()

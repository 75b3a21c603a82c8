"""Stand-in for the own photo host's JSON API that MyFotkiAPI.MyHost calls (the real host can't be had).

Sign-in grants a token at once; every other call needs a granted token. Albums are the sub-folders of
--root (IDs are given as folders are first seen, the root is 0), photos are stored in their album's
folder and served back at their link. Replies: {"status": "ok", "response": ...} or
{"status": "error", "error": "..."}.
Run: python3 stubs/myhost/server.py --port P --root FOLDER  (APIUrl is http://127.0.0.1:P/api)
"""
import argparse, email.parser, email.policy, itertools, json, os, re, secrets
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, unquote, urlsplit

tokens, ids, photo_ids = set(), {"": 0}, itertools.count(1)


class ApiError(Exception):
    def __init__(self, code, message):
        super().__init__(message)
        self.code = code


def album_id(rel):
    return ids.setdefault(rel, len(ids))


def folder(rel):
    return os.path.join(ROOT, *rel.split("/")) if rel else ROOT


def album(rel, tree=True):
    """The album at rel as MyAlbum's JSON shape, with its sub-albums when tree is true."""
    full = folder(rel)
    subs = sorted(n for n in os.listdir(full) if os.path.isdir(os.path.join(full, n))) if tree else []
    parent = rel.rpartition("/")[0]
    return {"ID": album_id(rel), "P_ID": album_id(parent) if rel else -1, "UserID": 1,
            "Name": rel.rpartition("/")[2], "Path": rel, "Desc": "",
            "Childern": [album((rel + "/" + n).lstrip("/")) for n in subs]}


def by_id(value):
    for rel, i in list(ids.items()):
        if str(i) == value and os.path.isdir(folder(rel)):
            return rel
    raise ApiError(404, "no album with ID " + str(value))


def checked(name):
    if not name or name.startswith(".") or re.search(r"[/\\\x00]", name):
        raise ApiError(400, "bad name: " + repr(name))
    return name


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def reply(self, code, body, ctype="application/json"):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def form(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        head = ("Content-Type: %s\r\n\r\n" % self.headers.get("Content-Type", "")).encode()
        msg = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(head + body)
        if not msg.is_multipart():
            return {}
        return {p.get_param("name", header="content-disposition"):
                (p.get_filename(), p.get_payload(decode=True)) for p in msg.iter_parts()}

    def do_GET(self):
        self.handle_call()

    def do_POST(self):
        self.handle_call()

    def handle_call(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        try:
            if self.command == "GET" and url.path.startswith("/photos/"):
                rel = unquote(url.path[len("/photos/"):])
                path = os.path.realpath(os.path.join(ROOT, rel))
                if not path.startswith(os.path.realpath(ROOT) + os.sep) or not os.path.isfile(path):
                    raise ApiError(404, "no photo " + rel)
                with open(path, "rb") as f:
                    return self.reply(200, f.read(), "application/octet-stream")
            method = url.path.rstrip("/")
            form = self.form() if self.command == "POST" else {}
            if method == "/api/auth":
                token = secrets.token_hex(16)
                tokens.add(token)
                return self.send_ok({"token": token})
            if query.get("token") not in tokens:
                raise ApiError(401, "not signed in")
            if method == "/api/auth/check":
                return self.send_ok({"token": query["token"]})
            if method == "/api/album":
                parts = [checked(p) for p in re.split(r"[/\\]", query.get("path", "")) if p]
                rel = "/".join(parts)
                return self.send_ok(album(rel) if os.path.isdir(folder(rel)) else None)
            if method == "/api/album/create" and self.command == "POST":
                parent = by_id(form.get("parent", (None, b""))[1].decode())
                rel = (parent + "/" + checked(form.get("name", (None, b""))[1].decode())).lstrip("/")
                if os.path.exists(folder(rel)):
                    raise ApiError(409, "album exists: " + rel)
                os.mkdir(folder(rel))
                return self.send_ok(album(rel, False))
            if method == "/api/photo/upload" and self.command == "POST":
                rel = by_id(form.get("album", (None, b""))[1].decode())
                name, data = form.get("file", (None, None))
                if data is None:
                    raise ApiError(400, "no file")
                name = checked(os.path.basename(name or ""))
                with open(os.path.join(folder(rel), name), "wb") as f:
                    f.write(data)
                path = (rel + "/" + name).lstrip("/")
                return self.send_ok({"id": next(photo_ids), "albumid": album_id(rel), "userid": 1, "name": name,
                                     "path": path, "link": "http://%s/photos/%s" % (self.headers["Host"], quote(path))})
            raise ApiError(404, "unknown call " + self.command + " " + url.path)
        except ApiError as e:
            self.reply(e.code, json.dumps({"status": "error", "error": str(e)}).encode())

    def send_ok(self, response):
        self.reply(200, json.dumps({"status": "ok", "response": response}).encode())


if __name__ == "__main__":
    ap = argparse.ArgumentParser()
    ap.add_argument("--port", type=int, required=True)
    ap.add_argument("--root", required=True)
    args = ap.parse_args()
    ROOT = args.root
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()

#!/usr/bin/env python3
"""Stand-in for Photobucket's servers (api.photobucket.com, its sign-in page and the
iN.photobucket.com picture hosts), which can't be had here. Run it as the http_proxy target.

It checks every API call's OAuth 1.0 HMAC-SHA1 signature with the consumer secret it is started
with, grants each login token at once (a plain sign-in stand-in: no accounts, no passwords),
lists the pictures of --folder (sub-folders are albums; the user is named after the folder) and
serves them at http://i1.photobucket.com/albums/aa1/<user>/<album path>/<file>[~original].

    python3 stubs/photobucket/server.py --port 8765 --key KEY --secret SECRET --folder stubs/photobucket/sample
"""
import argparse, base64, hashlib, hmac, mimetypes, os, re, secrets
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, quote, unquote, urlsplit

SERVER = "aa1"
tokens = {}  # token -> [secret, kind] where kind is "login" or "user"


def enc(s):
    return quote(s, safe="-._~")


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        host = url.netloc or self.headers.get("Host", "")
        self.url = "http://" + host + url.path
        self.query = parse_qsl(url.query, keep_blank_values=True)
        path = unquote(url.path)
        if host == "api.photobucket.com":
            if path == "/login/request":
                return self.login_request()
            if path == "/login/access":
                return self.login_access()
            if path.startswith("/album/"):
                return self.album(path[len("/album/"):])
        elif host == "photobucket.com" and path == "/apilogin/login":
            return self.reply(200, "text/html", b"<html><body>Signed in. Go back to the program and press OK.</body></html>")
        elif re.fullmatch(r"i\d+\.photobucket\.com", host):
            return self.picture(path)
        self.error(404, 404, "Not found: " + self.url)

    def check(self, kind):
        """Returns the oauth parameters when the signature holds, else sends an error and None."""
        auth = self.headers.get("Authorization", "")
        oauth = {k: unquote(v) for k, v in re.findall(r'(\w+)="([^"]*)"', auth)}
        if oauth.get("oauth_consumer_key") != args.key:
            return self.error(401, 5, "Invalid consumer key")
        token = oauth.get("oauth_token")
        if kind and (token not in tokens or tokens[token][1] != kind):
            return self.error(401, 6, "Invalid or expired token")
        params = [(k, v) for k, v in oauth.items() if k != "oauth_signature"] + self.query
        normalized = "&".join(k + "=" + v for k, v in sorted((enc(k), enc(v)) for k, v in params))
        base = "GET&" + enc(self.url) + "&" + enc(normalized)
        key = enc(args.secret) + "&" + enc(tokens[token][0] if kind else "")
        expected = base64.b64encode(hmac.new(key.encode(), base.encode(), hashlib.sha1).digest()).decode()
        if not hmac.compare_digest(expected, oauth.get("oauth_signature", "")):
            return self.error(401, 7, "Authentication failed signature check")
        return oauth

    def login_request(self):
        if self.check(None) is not None:
            self.form(self.issue("login"))

    def login_access(self):
        oauth = self.check("login")
        if oauth is not None:
            del tokens[oauth["oauth_token"]]
            self.form(self.issue("user") + [("username", user)])

    def issue(self, kind):
        token, secret = secrets.token_hex(8), secrets.token_hex(16)
        tokens[token] = [secret, kind]
        return [("oauth_token", token), ("oauth_token_secret", secret)]

    def album(self, identifier):
        if self.check("user") is None:
            return
        parts = identifier.strip("/").split("/")
        folder = os.path.join(args.folder, *parts[1:])
        if parts[0] != user or not os.path.isdir(folder):
            return self.error(404, 145, "Album not found")
        recurse = dict(self.query).get("recurse") == "true"
        root = ET.Element("response")
        ET.SubElement(root, "status").text = "OK"
        content = ET.SubElement(root, "content")
        self.add_album(content, parts[0], "/".join(parts[1:]), recurse)
        self.reply(200, "text/xml", ET.tostring(root, encoding="utf-8", xml_declaration=True))

    def add_album(self, parent, name, rel, recurse):
        node = ET.SubElement(parent, "album", name=name)
        folder = os.path.join(args.folder, rel)
        for entry in sorted(os.listdir(folder)):
            sub = (rel + "/" + entry).strip("/")
            if os.path.isdir(os.path.join(folder, entry)):
                if recurse:
                    self.add_album(node, entry, sub, recurse)
                continue
            media = ET.SubElement(node, "media", type="image", name=entry)
            ET.SubElement(media, "browseurl").text = "http://s1.photobucket.com/user/%s/media/%s.html" % (user, quote(sub))
            ET.SubElement(media, "url").text = "http://i1.photobucket.com/albums/%s/%s/%s" % (SERVER, user, quote(sub))

    def picture(self, path):
        m = re.fullmatch(r"/albums/%s/%s/(.+?)(~original)?" % (SERVER, re.escape(user)), path)
        file = m and os.path.join(args.folder, *m.group(1).split("/"))
        if not file or ".." in m.group(1).split("/") or not os.path.isfile(file):
            return self.error(404, 404, "No such picture")
        with open(file, "rb") as f:
            self.reply(200, mimetypes.guess_type(file)[0] or "image/jpeg", f.read())

    def error(self, status, code, message):
        root = ET.Element("response")
        for tag, text in (("status", "Exception"), ("message", message), ("code", str(code))):
            ET.SubElement(root, tag).text = text
        self.reply(status, "text/xml", ET.tostring(root, encoding="utf-8", xml_declaration=True))

    def form(self, pairs):
        self.reply(200, "text/plain", "&".join(k + "=" + enc(v) for k, v in pairs).encode())

    def reply(self, status, ctype, body):
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


p = argparse.ArgumentParser()
p.add_argument("--port", type=int, required=True)
p.add_argument("--key", required=True)
p.add_argument("--secret", required=True)
p.add_argument("--folder", required=True)
args = p.parse_args()
user = os.path.basename(os.path.normpath(args.folder))
ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()

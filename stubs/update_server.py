#!/usr/bin/env python3
"""Stand-in for the update server that CheckUpdate asks (getactversion.php4). Listens on 127.0.0.1 only.
Usage: update_server.py PORT PROG=NEWEST_VERSION ... [NAME:VALUE ...]
For a program it serves it answers RegVal pairs: NewestVersion, UpdateAvailable (1 where V is older), and each NAME:VALUE.
For any other program it answers a ShowMsgBox text. Prints "listening" once it accepts requests."""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlparse
from xml.sax.saxutils import escape

SERVED = dict(arg.split("=", 1) for arg in sys.argv[2:] if "=" in arg)
OTHERS = dict(arg.split(":", 1) for arg in sys.argv[2:] if "=" not in arg)


def version(text):
    return [int(part) for part in text.split(".") if part.isdigit()]


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        query = parse_qs(url.query)
        prog = query.get("prog", [""])[0]
        if url.path != "/getactversion.php4":
            self.send_error(404)
            return
        if prog in SERVED:
            newest = SERVED[prog]
            older = version(query.get("V", [""])[0]) < version(newest)
            values = dict(OTHERS, NewestVersion=newest, UpdateAvailable="1" if older else "0")
            body = "".join("<RegVal><Name>%s</Name><Val>%s</Val></RegVal>" % (name, escape(val)) for name, val in values.items())
        else:
            body = "<ShowMsgBox>%s</ShowMsgBox>" % escape("No updates are served for " + prog + ".")
        data = ('<?xml version="1.0"?><Update>%s</Update>' % body).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/xml")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


server = HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
print("listening", flush=True)
server.serve_forever()

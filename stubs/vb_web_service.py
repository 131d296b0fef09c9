#!/usr/bin/env python3
"""Stand-in for the VB web service that HIM.exe calls (WebServiceClient); not the real service.

Keeps its facilities and messages in memory and prints one line a call. Only the calls that
WebServiceClient makes are served; sign-in is not rebuilt beyond refusing a call without USERKEY.

    python3 vb_web_service.py --port 5080 --namespace urn:VbWebService --facility A0A001-A \
        [--app-folder DIR --app-version 1.0.0.1] [--log-folder DIR]
"""
import argparse
import base64
import itertools
import os
import threading
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

lock = threading.Lock()
online = {}      # facility id -> True/False
messages = {}    # dbKey -> {recipient, fileName, text, collected}
keys = itertools.count(1)


def document(root, item, rows):
    body = "".join("<%s>%s</%s>" % (item, "".join("<%s>%s</%s>" % (k, escape(str(v)), k) for k, v in row), item)
                   for row in rows)
    return '<?xml version="1.0" encoding="utf-8"?><%s xmlns="%s">%s</%s>' % (root, args.namespace, body, root)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, fmt, *values):
        pass

    def answer(self, status, text, said):
        data = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)
        print("%s %s (%s): %s" % (self.command, self.path, self.headers.get("FACILITYID"), said), flush=True)

    def call(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if not self.headers.get("USERKEY"):
            return self.answer(401, "", "refused, no USERKEY")
        caller = self.headers.get("FACILITYID", "")
        name, _, arg = self.path.strip("/").partition("/")
        with lock:
            if caller:
                online[caller] = True
            route = (self.command, name)
            if route == ("GET", "HimDirectory"):
                rows = [[("HpiFacilityId", f), ("HimOnLine", "true" if on else "false")] for f, on in online.items()]
                return self.answer(200, document("ArrayOfHimDirectory", "HimDirectory", rows), "%d facilities" % len(rows))
            if route == ("PUT", "FacilityOffLine"):
                online[arg] = False
                return self.answer(200, "<string>%s OFFLINE</string>" % escape(arg), arg + " offline")
            if route == ("POST", "HiMessage"):
                request = {e.tag: e.text or "" for e in ET.fromstring(body)}
                recipient = request["messageHeader"].split("|")[5].split("^")[0]
                key = next(keys)
                messages[key] = dict(recipient=recipient, fileName=request["fileName"],
                                     text=request["encryptedMessage"], collected=False)
                return self.answer(200, "<boolean>true</boolean>", "stored %s for %s as %d" % (request["fileName"], recipient, key))
            if route == ("GET", "HiMessages"):
                waiting = [(k, m) for k, m in messages.items() if m["recipient"] == arg and not m["collected"]]
                rows = [[("messageFileName", m["fileName"]), ("fileText", m["text"]), ("dbKey", k)] for k, m in waiting]
                return self.answer(200, document("ArrayOfHiMessageFile", "HiMessageFile", rows), "%d messages" % len(rows))
            if route == ("PUT", "HiMessageCollected") and arg.isdigit() and int(arg) in messages:
                messages[int(arg)]["collected"] = True
                return self.answer(200, "<boolean>true</boolean>", "message %s collected" % arg)
            if route == ("GET", "HimAppUpdate"):
                files = []
                if args.app_folder and args.app_version and arg != args.app_version:
                    for f in sorted(os.listdir(args.app_folder)):
                        with open(os.path.join(args.app_folder, f), "rb") as content:
                            files.append([("fileName", f), ("fileText", base64.b64encode(content.read()).decode())])
                return self.answer(200, document("ArrayOfHimAppFile", "HimAppFile", files), "%d application files" % len(files))
            if route == ("POST", "HimLog") and args.log_folder:
                request = {e.tag: e.text or "" for e in ET.fromstring(body)}
                with open(os.path.join(args.log_folder, request["hpiFacilityId"] + ".log"), "a") as log:
                    log.write(request["himLogData"])
                return self.answer(200, "<boolean>true</boolean>", "log of %s saved" % request["hpiFacilityId"])
        self.answer(404, "", "not served")

    do_GET = do_PUT = do_POST = call


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--namespace", required=True)
    parser.add_argument("--facility", action="append", default=[])
    parser.add_argument("--app-folder")
    parser.add_argument("--app-version")
    parser.add_argument("--log-folder")
    args = parser.parse_args()
    online.update((f, True) for f in args.facility)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("VB web service stand-in on http://localhost:%d" % args.port, flush=True)
    server.serve_forever()

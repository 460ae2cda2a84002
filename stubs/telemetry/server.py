#!/usr/bin/env python3
"""Stand-in for the publisher's telemetry endpoint (usage statistics and diagnostics).

Listens on 127.0.0.1 only. Every POST body (JSON) is appended as one line to a file,
prefixed with the path it was posted to: {"path": "/usage", "body": {...}}.
GET /received returns that file.

Usage: server.py [PORT] [RECEIVED_FILE]   (defaults: 8765, $RECEIVED_FILE or ./received.jsonl)
"""
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
RECEIVED = sys.argv[2] if len(sys.argv) > 2 else os.environ.get("RECEIVED_FILE", "received.jsonl")


class Handler(BaseHTTPRequestHandler):
    def read_body(self):
        if self.headers.get("Transfer-Encoding", "").lower() != "chunked":
            return self.rfile.read(int(self.headers.get("Content-Length") or 0))
        raw = b""  # .NET's JsonContent is sent chunked
        while True:
            size = int(self.rfile.readline().split(b";")[0], 16)
            if size == 0:
                self.rfile.readline()
                return raw
            raw += self.rfile.read(size)
            self.rfile.readline()

    def do_POST(self):
        raw = self.read_body()
        try:
            body = json.loads(raw)
        except ValueError:
            self.send_response(400)
            self.end_headers()
            return
        with open(RECEIVED, "a", encoding="utf-8") as f:
            f.write(json.dumps({"path": self.path, "body": body}, ensure_ascii=False) + "\n")
        self.send_response(204)
        self.end_headers()

    def do_GET(self):
        if self.path != "/received":
            self.send_response(404)
            self.end_headers()
            return
        data = open(RECEIVED, "rb").read() if os.path.exists(RECEIVED) else b""
        self.send_response(200)
        self.send_header("Content-Type", "application/x-ndjson")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    print(f"telemetry stand-in on http://127.0.0.1:{PORT}, writing {RECEIVED}", flush=True)
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()

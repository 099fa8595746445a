#!/usr/bin/env python3
"""Stand-in servers for GamingOptimizer's speed and DNS tests, on this machine only.

HTTP on 127.0.0.1 at a free port, printed on the first line of output: GET and HEAD
/__down?bytes=N answer N bytes, POST /__up reads the whole body and answers 200. DNS on UDP
127.0.0.1:53: every query is answered with its ID, the response flags, its question and one
A record 127.0.0.1. stubs/run starts it and ends it when its command ends."""
import http.server
import socket
import struct
import sys
import threading
import urllib.parse


class Speed(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def down(self, body):
        url = urllib.parse.urlparse(self.path)
        if url.path != "/__down":
            self.send_error(404)
            return
        size = int(urllib.parse.parse_qs(url.query).get("bytes", ["0"])[0])
        self.send_response(200)
        self.send_header("Content-Type", "application/octet-stream")
        self.send_header("Content-Length", str(size))
        self.end_headers()
        block = bytes(65536)
        while body and size > 0:
            self.wfile.write(block[:min(size, len(block))])
            size -= len(block)

    def do_GET(self):
        self.down(True)

    def do_HEAD(self):
        self.down(False)

    def do_POST(self):
        left = int(self.headers.get("Content-Length", "0"))
        while left > 0:
            chunk = self.rfile.read(min(left, 65536))
            if not chunk:
                break
            left -= len(chunk)
        self.send_response(200 if self.path == "/__up" else 404)
        self.send_header("Content-Length", "0")
        self.end_headers()

    def log_message(self, *args):
        pass


def answer(query):
    end = 12
    while query[end] != 0:
        end += query[end] + 1
    question = query[12:end + 5]
    header = query[:2] + struct.pack(">HHHHH", 0x8080 | (query[2] & 1) << 8, 1, 1, 0, 0)
    record = struct.pack(">HHHIH", 0xC00C, 1, 1, 60, 4) + socket.inet_aton("127.0.0.1")
    return header + question + record


def dns():
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    try:
        sock.bind(("127.0.0.1", 53))
    except OSError as e:
        print(f"DNS stand-in: 127.0.0.1:53 not free ({e})", file=sys.stderr)
        return
    while True:
        query, peer = sock.recvfrom(512)
        try:
            sock.sendto(answer(query), peer)
        except (IndexError, struct.error):
            pass


threading.Thread(target=dns, daemon=True).start()
server = http.server.ThreadingHTTPServer(("127.0.0.1", 0), Speed)
print(server.server_address[1], flush=True)
server.serve_forever()

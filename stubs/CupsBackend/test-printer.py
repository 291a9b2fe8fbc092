#!/usr/bin/env python3
# Test printer for the CupsBackend stand-in (the stand-in for the product's CUPS backend, the program CUPS
# runs for torrelio:// device URIs, which is not in this repo): a raw "JetDirect" TCP listener for a test
# queue with DeviceURI socket://127.0.0.1:9100. Each connection's data is appended to the output file. Port 9100 is the one the agent tests a printer on.
# Usage: test-printer.py [port=9100] [output=/var/spool/test-printer/testq.out]
import os, socketserver, sys, time

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 9100
OUT = sys.argv[2] if len(sys.argv) > 2 else "/var/spool/test-printer/testq.out"

class Job(socketserver.BaseRequestHandler):
    def handle(self):
        data = bytearray()
        while chunk := self.request.recv(65536):   # the socket backend shuts its side down when done
            data += chunk
        with open(OUT, "ab") as f:
            f.write(data)
        print(f"{time.strftime('%F %T')} {self.client_address[0]}: {len(data)} bytes -> {OUT}", flush=True)

os.makedirs(os.path.dirname(OUT), exist_ok=True)
socketserver.ThreadingTCPServer.allow_reuse_address = True
with socketserver.ThreadingTCPServer(("127.0.0.1", PORT), Job) as server:
    print(f"test printer on 127.0.0.1:{PORT} -> {OUT}", flush=True)
    server.serve_forever()

# Stand-in for the university's certificate server, certs.university.example:
# python3 stubs/certserver.py PORT FILE serves FILE at /files/rootca.crt on
# 127.0.0.1:PORT, also as an HTTP proxy would get it (the whole URL).
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        path = self.path.removeprefix('http://certs.university.example')
        if path != '/files/rootca.crt':
            self.send_error(404)
            return
        with open(sys.argv[2], 'rb') as f:
            data = f.read()
        self.send_response(200)
        self.send_header('Content-Type', 'application/octet-stream')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


HTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()

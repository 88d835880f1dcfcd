#!/usr/bin/env python3
"""Stand-in for Lemon Squeezy's licence API (POST .../v1/licenses/activate, validate, deactivate)
on 127.0.0.1. It always refuses: no key is valid here. Usage: licence-server.py PORT"""
import json
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        fields = urllib.parse.parse_qs(self.rfile.read(int(self.headers.get('Content-Length', 0))).decode())
        key = fields.get('license_key', [''])[0]
        action = self.path.rstrip('/').rsplit('/', 1)[-1]
        status, answer = {
            'activate': (400, {'activated': False, 'error': f'license_key not found: {key}'}),
            'validate': (404, {'valid': False, 'error': 'license_key not found.'}),
            'deactivate': (404, {'deactivated': False, 'error': 'license_key not found.'}),
        }.get(action, (404, {'error': 'Not found.'}))
        body = json.dumps(answer).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()

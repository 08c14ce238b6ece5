#!/usr/bin/env python3
# Stand-in for the map server maps.example, which can't be had here: it serves the map modules
# (.dat map data sets) of one folder to GeoQuiz's "Find Map Modules" dialog.
# GeoQuiz reaches it as its HTTP proxy (http_proxy=http://127.0.0.1:8765), so the request line
# carries the whole URL. GET /GeoQuiz/ answers an HTML listing of the modules, GET
# /GeoQuiz/NAME.dat that module's bytes, and anything else 404.
# Usage: python3 stubs/mapserver.py [PORT] [FOLDER]   (defaults 8765 and stubs/maps)
import http.server, os, sys, urllib.parse

port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
folder = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), 'maps')

class Handler(http.server.BaseHTTPRequestHandler):
	def do_GET(self):
		path = urllib.parse.urlsplit(self.path).path
		names = sorted(f for f in os.listdir(folder) if f.endswith('.dat'))
		if path in ('/GeoQuiz/', '/GeoQuiz/.'):
			body = ''.join('<A HREF="%s">%s</A><BR>\n' % (n, n) for n in names).encode()
			kind = 'text/html'
		elif path.startswith('/GeoQuiz/') and path[9:] in names:
			with open(os.path.join(folder, path[9:]), 'rb') as f:
				body = f.read()
			kind = 'application/octet-stream'
		else:
			self.send_error(404)
			return
		self.send_response(200)
		self.send_header('Content-Type', kind)
		self.send_header('Content-Length', str(len(body)))
		self.end_headers()
		self.wfile.write(body)

http.server.ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()

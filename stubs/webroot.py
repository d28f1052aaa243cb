#!/usr/bin/env python3
"""Stand-in for the launcher's web root, on 127.0.0.1 only.
Usage: webroot.py FOLDER PORT (0 takes a free port). Prints the port it listens on, then serves
data.php (the packages/ and launches/ of FOLDER, each file with its modification time in Unix seconds)
and any other path as that file of FOLDER. It stops by itself when the process that started it ends."""
import http.server, json, os, sys, threading, time

folder, port = sys.argv[1], int(sys.argv[2])


def listing(name):
    path = os.path.join(folder, name)
    files = sorted(os.listdir(path)) if os.path.isdir(path) else []
    return [{"file": f, "date": int(os.path.getmtime(os.path.join(path, f)))} for f in files]


class Handler(http.server.SimpleHTTPRequestHandler):
    def __init__(self, *args, **kwargs):
        super().__init__(*args, directory=folder, **kwargs)

    def do_GET(self):
        if self.path.split("?")[0] != "/data.php":
            return super().do_GET()
        body = json.dumps({"packages": listing("packages"), "launches": listing("launches")}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


def watch(parent):
    while os.getppid() == parent:
        time.sleep(1)
    os._exit(0)


server = http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler)
threading.Thread(target=watch, args=(os.getppid(),), daemon=True).start()
print(server.server_address[1], flush=True)
server.serve_forever()

"""PageSense server stand-in: a small HTTPS server for running and testing the SDK on this machine.

The PageSense server is the product's hosted backend and can't be had here. This stand-in answers the
three calls the SDK makes (ProjectSettingApiRequest, VisitorTrackingApiRequest, GoalTrackingApiRequest),
each a GET with the query parameters `type` and `raw` (the request's JSON):
  /psfullstacksdk/updateprojectsettings  type 24: the settings of the project named in raw.fpqd
  /psfullstacksdk/trackvisitor           type 22: a visit (raw.furd + raw.fvrd)
  /psfullstacksdk/trackgoal              type 23: a goal (raw.furd + raw.fgrd)
It reads the projects from its data file on every request and writes each request it answers as one JSON
line to its events file. Started by the `serve` wrapper beside it.
"""
import argparse
import json
import os
import ssl
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

SETTINGS_PATH = "/psfullstacksdk/updateprojectsettings"
VISIT_PATH = "/psfullstacksdk/trackvisitor"
GOAL_PATH = "/psfullstacksdk/trackgoal"
TRACKING_FIELDS = {VISIT_PATH: ("fvrd", ("a", "b", "c", "p")), GOAL_PATH: ("fgrd", ("a", "b", "c", "p", "gln"))}
REQUEST_TYPES = {SETTINGS_PATH: "24", VISIT_PATH: "22", GOAL_PATH: "23"}


def find_project(data_file, query):
    """The settings document whose project matches the account id, SDK key and project name of the query."""
    with open(data_file, encoding="utf-8") as handle:
        documents = json.load(handle)
    for document in documents:
        project = document["projectsettings"][0]
        if (project.get("sdk_account_id"), project.get("sdk_key"), project.get("project_name")) == (
                query.get("ai"), query.get("sk"), query.get("pn")):
            return document
    return None


def is_tracking_complete(path, raw):
    """True when a tracking payload names the visitor and every key its request needs."""
    list_name, keys = TRACKING_FIELDS[path]
    entries = raw.get(list_name)
    if not raw.get("furd", {}).get("f") or not isinstance(entries, list) or not entries:
        return False
    return all(isinstance(entry, dict) and all(entry.get(key) for key in keys) for entry in entries)


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        params = {name: values[0] for name, values in parse_qs(url.query).items()}
        try:
            raw = json.loads(params.get("raw", ""))
        except ValueError:
            raw = None
        status, body = self.answer(url.path, params.get("type"), raw)
        with open(self.server.events_file, "a", encoding="utf-8") as events:
            events.write(json.dumps({"path": url.path, "type": params.get("type"), "raw": raw, "status": status}) + "\n")
        payload = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    def answer(self, path, request_type, raw):
        if path not in REQUEST_TYPES:
            return 404, json.dumps({"status": "failure", "message": "unknown path"})
        if request_type != REQUEST_TYPES[path] or not isinstance(raw, dict):
            return 400, json.dumps({"status": "failure", "message": "bad type or raw"})
        if path == SETTINGS_PATH:
            document = find_project(self.server.data_file, raw.get("fpqd") or {})
            if document is None:
                return 404, json.dumps({"status": "failure", "message": "no such project"})
            return 200, json.dumps(document)
        if not is_tracking_complete(path, raw):
            return 400, json.dumps({"status": "failure", "message": "missing keys"})
        return 200, json.dumps({"status": "success"})

    def log_message(self, format, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    for name in ("--cert", "--key", "--data", "--events", "--port-file"):
        parser.add_argument(name, required=True)
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", 0), Handler)
    server.data_file, server.events_file = args.data, args.events
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(args.cert, args.key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    with open(args.port_file + ".tmp", "w", encoding="utf-8") as port_file:
        port_file.write(str(server.server_address[1]))
    os.replace(args.port_file + ".tmp", args.port_file)
    server.serve_forever()


if __name__ == "__main__":
    main()

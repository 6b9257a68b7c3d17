#!/usr/bin/env python3
# Stand-in for the game's accounts service (a sign-in service, not rebuilt here): the routes that
# LauncherWindow calls, over HTTPS on localhost:8443 with a self-signed certificate for localhost
# that Mono is told to trust. Accounts live in memory while it runs. Usage: accounts.py WORK_DIR
import json, os, secrets, ssl, subprocess, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

accounts = {}  # e-mail -> {"nickname", "email", "password"}
sessions = {}  # token -> e-mail
codes = {}     # one-time recovery code -> e-mail
google = {}    # state -> {"proof", "email", "polls"}


def refuse(message):
    return {"ok": False, "message": message}


def session(email):
    token = secrets.token_hex(32)
    sessions[token] = email
    return {"ok": True, "token": token, "profile": {"nickname": accounts[email]["nickname"], "email": email}}


def create(data, bearer):
    fields = [str(data.get(name) or "").strip() for name in ("email", "nickname")]
    password = str(data.get("password") or "")
    if not all(fields) or not password:
        return refuse("Preencha e-mail, apelido e senha.")
    if len(password) < 12:
        return refuse("Use pelo menos 12 caracteres na senha.")
    if fields[0].lower() in accounts:
        return refuse("Este e-mail já tem uma conta.")
    accounts[fields[0].lower()] = {"email": fields[0], "nickname": fields[1], "password": password}
    return session(fields[0].lower())


def sign_in(data, bearer):
    email = str(data.get("email") or "").strip().lower()
    if email not in accounts or accounts[email]["password"] != data.get("password"):
        return refuse("E-mail ou senha incorretos.")
    return session(email)


def sign_out(data, bearer):
    if sessions.pop(bearer, None) is None:
        return refuse("Sessão desconhecida.")
    return {"ok": True}


def recovery(data, bearer):
    email = str(data.get("email") or "").strip().lower()
    if email in accounts:
        code = "%06d" % secrets.randbelow(1000000)
        codes[code] = email
        # No e-mail can be sent from here, so the code goes to this console.
        print("Código de recuperação para %s: %s" % (email, code), flush=True)
    return {"ok": True, "message": "Se o e-mail tiver conta, o código foi enviado."}


def complete(data, bearer):
    code, password = str(data.get("code") or ""), str(data.get("password") or "")
    if code not in codes:
        return refuse("Código inválido ou já usado.")
    if len(password) < 12:
        return refuse("Use pelo menos 12 caracteres na senha.")
    accounts[codes.pop(code)]["password"] = password
    return {"ok": True, "message": "Senha alterada. Entre com a nova senha."}


def google_start(data, bearer):
    if data.get("link") and bearer not in sessions:
        return refuse("Sessão desconhecida.")
    state, proof = secrets.token_hex(16), secrets.token_hex(16)
    google[state] = {"proof": proof, "email": sessions.get(bearer) if data.get("link") else None, "polls": 0}
    return {"ok": True, "url": "https://accounts.google.com/o/oauth2/v2/auth?state=" + state, "state": state, "proof": proof}


def google_poll(data, bearer):
    flow = google.get(str(data.get("state") or ""))
    if flow is None or flow["proof"] != data.get("proof"):
        return refuse("Login Google desconhecido.")
    flow["polls"] += 1
    if flow["polls"] == 1:
        return {"ok": True, "pending": True}
    del google[data["state"]]
    # No consent screen can answer here, so a plain Google sign-in gets one Google account.
    email = flow["email"] or "google@localhost"
    accounts.setdefault(email, {"email": email, "nickname": "Jogador Google", "password": None})
    return session(email)


def ticket(data, bearer):
    if bearer not in sessions:
        return refuse("Sessão expirada. Entre novamente.")
    return {"ok": True, "ticket": secrets.token_hex(32)}


ROUTES = {
    ("POST", "/v1/accounts"): create, ("POST", "/v1/sessions"): sign_in,
    ("DELETE", "/v1/sessions/current"): sign_out, ("POST", "/v1/recovery"): recovery,
    ("POST", "/v1/recovery/complete"): complete, ("POST", "/v1/google/start"): google_start,
    ("POST", "/v1/google/poll"): google_poll, ("POST", "/v1/launcher/ticket"): ticket,
}


class Handler(BaseHTTPRequestHandler):
    def answer(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        try:
            data = json.loads(body or b"{}")
        except ValueError:
            data = None
        authorization = self.headers.get("Authorization") or ""
        bearer = authorization[7:] if authorization.startswith("Bearer ") else ""
        route = ROUTES.get((self.command, self.path))
        if route is None:
            reply = refuse("Rota desconhecida.")
        elif not isinstance(data, dict):
            reply = refuse("Pedido inválido.")
        else:
            reply = route(data, bearer)
        payload = json.dumps(reply, ensure_ascii=False).encode()
        self.send_response(200 if reply["ok"] else 400)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    do_POST = do_DELETE = answer


if __name__ == "__main__":
    work = sys.argv[1]
    os.makedirs(work, exist_ok=True)
    cert, key = os.path.join(work, "localhost.pem"), os.path.join(work, "localhost.key")
    if not os.path.exists(cert):
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "365",
                        "-subj", "/CN=localhost/O=" + secrets.token_hex(8), "-addext", "subjectAltName=DNS:localhost",
                        "-keyout", key, "-out", cert], check=True, capture_output=True)
    # Mono checks certificates against its own store, so the certificate is added to the user's.
    # Mono finds a trusted certificate by its subject, so each one gets its own O= and an older
    # certificate from another stubs/run can't stand in for this one.
    subprocess.run(["cert-sync", "--user", cert], check=True, capture_output=True)
    server = ThreadingHTTPServer(("127.0.0.1", 8443), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("Serviço de contas (stand-in) em https://localhost:8443", flush=True)
    server.serve_forever()
